/*
 * Drives the communicators made by CommunicatorFactory through connect, write, read, batch read
 * and disconnect. Modbus runs over TCP and RTU against a Python device process, and S7 runs
 * against the in-process S7.Net library under stubs, whose memory is shared per IP address.
 * Separate tests cover ModbusTagAddress parsing and conversion of two-word values, and the
 * factory's rejection of bad configurations.
 */
using JalriTo.Core.Communication;
using JalriTo.Core.Models;
using Xunit;

namespace JalriTo.Tests;

public class ModbusCommunicationTests
{
    [Fact]
    public void ModbusTcp_WritesAndReadsThroughTheFactory()
    {
        int port = TestEnvironment.FreePort();
        using var device = TestEnvironment.StubProcess.Python("modbus_device.py", "tcp", port.ToString());
        device.WaitForPort(port);

        RunModbusJob(new PlcDeviceConfig { Protocol = PlcProtocol.ModbusTcp, ModbusIpAddress = "127.0.0.1", ModbusPort = port, ModbusUnitId = 1 });
    }

    [Fact]
    public void ModbusRtu_WritesAndReadsOverASerialPtyPair()
    {
        // socat links two ptys into this fresh directory. The communicator opens the master side
        // and the device opens the slave side.
        string dir = Directory.CreateTempSubdirectory("jalrito-pty").FullName;
        string master = Path.Combine(dir, "master"), slave = Path.Combine(dir, "slave");
        using var pty = new TestEnvironment.StubProcess("socat", $"pty,raw,echo=0,link={master}", $"pty,raw,echo=0,link={slave}");
        pty.WaitUntil(() => File.Exists(master) && File.Exists(slave));
        using var device = TestEnvironment.StubProcess.Python("modbus_device.py", "rtu", slave, "9600");
        // The device is ready once it holds the slave side of the pty open.
        string slavePts = new FileInfo(slave).LinkTarget!;
        // Reading /proc/{pid}/fd ties this test to Linux.
        device.WaitUntil(() => Directory.GetFiles($"/proc/{device.Id}/fd").Any(fd => new FileInfo(fd).LinkTarget == slavePts));

        RunModbusJob(new PlcDeviceConfig { Protocol = PlcProtocol.ModbusRtu, SerialPortName = master, BaudRate = 9600, ModbusUnitId = 1 });
    }

    private static void RunModbusJob(PlcDeviceConfig config)
    {
        var comm = CommunicatorFactory.Create(config);
        Assert.IsType<ModbusCommunicator>(comm);
        comm.Connect();
        try
        {
            Assert.True(comm.IsConnected);

            // With no type suffix, the register is read back as a signed 16-bit short.
            comm.Write("HR10", -1234);
            Assert.Equal((short)-1234, comm.Read("HR10"));
            // Addresses and type suffixes are case-insensitive: the value is written as
            // "hr20:float32" and read as "HR20:FLOAT32".
            comm.Write("hr20:float32", 12.5);
            Assert.Equal(12.5f, comm.Read("HR20:FLOAT32"));
            // The two words are stored high word first.
            Assert.Equal((ushort)0x4148, comm.Read("HR20:UINT16"));
            comm.Write("COIL3", true);
            Assert.Equal(true, comm.Read("COIL3"));
            comm.Write("COIL3", false);
            Assert.Equal(false, comm.Read("COIL3"));

            // HR60000 is past the device's memory: its exception reply leaves the address out.
            var values = comm.ReadMultiple(new List<string> { "HR10", "HR60000", "IR4", "DI0", "" });
            // The failed address and the empty string are missing from the result, and the
            // remaining keys keep their request order.
            Assert.Equal(new[] { "HR10", "IR4", "DI0" }, values.Keys.ToArray());
            Assert.Equal((short)5, values["IR4"]);
            Assert.Equal(true, values["DI0"]);
            Assert.ThrowsAny<Exception>(() => comm.Read("HR60000"));

            // Input registers and discrete inputs are read-only, so writing to them throws
            // InvalidOperationException rather than reaching the device.
            Assert.Throws<InvalidOperationException>(() => comm.Write("IR1", 5));
            Assert.Throws<InvalidOperationException>(() => comm.Write("DI1", true));
        }
        finally
        {
            comm.Disconnect();
        }
        // Disconnect runs even when an assertion fails, and any use after it throws
        // InvalidOperationException.
        Assert.False(comm.IsConnected);
        Assert.Throws<InvalidOperationException>(() => comm.Read("HR10"));
    }

    /// <summary>
    /// HR65535 with INT32 needs a second word past 65535. A coil cannot hold FLOAT32, XR is not a
    /// known prefix, INT64 is not a supported type, and the address is negative.
    /// </summary>
    [Theory]
    [InlineData("HR65535:INT32")]
    [InlineData("COIL5:FLOAT32")]
    [InlineData("XR10")]
    [InlineData("HR10:INT64")]
    [InlineData("HR-1")]
    public void ModbusTagAddress_RejectsInvalidAddresses(string address)
    {
        Assert.Throws<FormatException>(() => ModbusTagAddress.Parse(address));
    }

    [Fact]
    public void ModbusTagAddress_ConvertsTwoWordValuesHighWordFirst()
    {
        // Surrounding spaces and lower case are accepted. 65534 plus two words ends exactly at
        // 65535.
        var parsed = ModbusTagAddress.Parse(" hr65534:int32 ");
        Assert.Equal(ModbusRegisterType.HoldingRegister, parsed.RegisterType);
        Assert.Equal(2, parsed.WordCount);
        // -2 as Int32 is 0xFFFFFFFE, split high word first into 0xFFFF and 0xFFFE. Likewise,
        // 0xFFFF and 0xFFFF join into -1.
        Assert.Equal(new ushort[] { 0xFFFF, 0xFFFE }, ModbusTagAddress.ValueToRegisters(-2, ModbusDataType.Int32));
        Assert.Equal(-1, ModbusTagAddress.RegistersToValue(new ushort[] { 0xFFFF, 0xFFFF }, ModbusDataType.Int32));
        // 70000 is larger than 65535, so it does not fit in a UInt16 and throws instead of
        // wrapping.
        Assert.Throws<OverflowException>(() => ModbusTagAddress.ValueToRegisters(70000, ModbusDataType.UInt16));
    }
}

public class S7CommunicationTests
{
    private static PlcDeviceConfig Config() => new() { Protocol = PlcProtocol.S7, S7IpAddress = "127.0.0.1", S7Rack = 0, S7Slot = 1 };

    [Fact]
    public void S7_WritesAndReadsThroughTheFactory()
    {
        // Both communicators open the same IP address, so the reader sees the writer's values
        // through the shared memory of the S7.Net library under stubs.
        var writer = CommunicatorFactory.Create(Config());
        var reader = CommunicatorFactory.Create(Config());
        Assert.IsType<S7Communicator>(writer);
        writer.Connect();
        reader.Connect();

        writer.Write("DB1.DBW10", (ushort)4321);
        writer.Write("M0.7", true);
        writer.Write("MD20", 123456u);

        Assert.Equal((ushort)4321, reader.Read("DB1.DBW10"));
        Assert.Equal(true, reader.Read("M0.7"));
        // Writing M0.7 sets only bit 7 of MB0, so bit 6 stays false.
        Assert.Equal(false, reader.Read("M0.6"));
        Assert.Equal(123456u, reader.Read("MD20"));

        // The duplicate MD20 and the empty address add no entries, which leaves three.
        var values = reader.ReadMultiple(new List<string> { "DB1.DBW10", "M0.7", "MD20", "MD20", "" });
        Assert.Equal(3, values.Count);
        Assert.Equal((ushort)4321, values["DB1.DBW10"]);
        Assert.Equal(true, values["M0.7"]);

        writer.Disconnect();
        reader.Disconnect();
        Assert.False(reader.IsConnected);
        // Unlike Read, ReadMultiple returns an empty result when not connected instead of
        // throwing.
        Assert.Empty(reader.ReadMultiple(new List<string> { "MD20" }));
    }

    [Fact]
    public void S7_RefusesBadAddressesAndUseBeforeConnect()
    {
        var comm = CommunicatorFactory.Create(Config());
        Assert.Throws<InvalidOperationException>(() => comm.Read("MW0"));
        Assert.Throws<InvalidOperationException>(() => comm.Write("MW0", (ushort)1));

        comm.Connect();
        // The communicator reports malformed or blank addresses as FormatException, whatever the
        // library throws.
        Assert.Throws<FormatException>(() => comm.Read("DB1.DBQ0"));
        Assert.Throws<FormatException>(() => comm.Write("X10", (ushort)1));
        Assert.Throws<FormatException>(() => comm.Read(" "));
        // A batch with an address the library rejects still reads the others one by one.
        var values = comm.ReadMultiple(new List<string> { "MB1", "M0.9" });
        Assert.Equal(new[] { "MB1" }, values.Keys.ToArray());
        comm.Disconnect();

        // The name is not an IP address, so Open fails and the communicator stays disconnected.
        var unreachable = CommunicatorFactory.Create(new PlcDeviceConfig { Protocol = PlcProtocol.S7, S7IpAddress = "plc-sem-endereco" });
        Assert.ThrowsAny<Exception>(() => unreachable.Connect());
        Assert.False(unreachable.IsConnected);
    }

    [Fact]
    public void Factory_RefusesNullConfigAndUnknownProtocol()
    {
        Assert.Throws<ArgumentNullException>(() => CommunicatorFactory.Create(null!));
        // 42 is not a named PlcProtocol value.
        Assert.Throws<NotSupportedException>(() => CommunicatorFactory.Create(new PlcDeviceConfig { Protocol = (PlcProtocol)42 }));
    }
}

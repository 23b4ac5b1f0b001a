// Stand-in for the NModbus and NModbus.Serial packages (not served here): a working Modbus master
// with only the members JalriTo calls — Modbus TCP (MBAP header) over a TcpClient and Modbus RTU
// (CRC-16) over a serial port, function codes 01, 02, 03, 04, 05, 06 and 16.
using System.IO.Ports;
using System.Net.Sockets;
using NModbus.Serial;

namespace NModbus
{
    public interface IModbusMaster : IDisposable
    {
        bool[] ReadCoils(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
        bool[] ReadInputs(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
        ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
        ushort[] ReadInputRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
        void WriteSingleCoil(byte slaveAddress, ushort coilAddress, bool value);
        void WriteSingleRegister(byte slaveAddress, ushort registerAddress, ushort value);
        void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data);
    }

    public class ModbusFactory
    {
        public IModbusMaster CreateMaster(TcpClient client) => new TcpModbusMaster(client);

        public IModbusMaster CreateRtuMaster(SerialPortAdapter adapter) => new RtuModbusMaster(adapter);
    }

    /// <summary>Builds the request PDUs and checks the replies; the transports frame them.</summary>
    internal abstract class ModbusMasterBase : IModbusMaster
    {
        /// <summary>Sends a PDU (function code + data) and returns the reply PDU.</summary>
        protected abstract byte[] Transact(byte slaveAddress, byte[] pdu);

        public abstract void Dispose();

        /// <summary>
        /// NModbus rejects a numberOfPoints outside 1 to 2000 for coils and inputs, or 1 to 125 for
        /// registers, with an ArgumentException before anything is sent. This stub sends any count.
        /// A count whose reply cannot fit the one-byte byte count then fails as a malformed reply.
        /// </summary>
        public bool[] ReadCoils(byte slaveAddress, ushort startAddress, ushort numberOfPoints) =>
            ReadBits(slaveAddress, 1, startAddress, numberOfPoints);

        public bool[] ReadInputs(byte slaveAddress, ushort startAddress, ushort numberOfPoints) =>
            ReadBits(slaveAddress, 2, startAddress, numberOfPoints);

        public ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints) =>
            ReadRegisters(slaveAddress, 3, startAddress, numberOfPoints);

        public ushort[] ReadInputRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints) =>
            ReadRegisters(slaveAddress, 4, startAddress, numberOfPoints);

        public void WriteSingleCoil(byte slaveAddress, ushort coilAddress, bool value) =>
            WriteEcho(slaveAddress, Request(5, coilAddress, value ? (ushort)0xFF00 : (ushort)0x0000));

        public void WriteSingleRegister(byte slaveAddress, ushort registerAddress, ushort value) =>
            WriteEcho(slaveAddress, Request(6, registerAddress, value));

        /// <summary>
        /// NModbus throws ArgumentNullException for null data and ArgumentException for more than
        /// 123 registers. Here, null data fails on data.Length, and any length is sent.
        /// </summary>
        public void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data)
        {
            var pdu = new List<byte>(Request(16, startAddress, (ushort)data.Length)) { (byte)(data.Length * 2) };
            foreach (var word in data)
            {
                pdu.Add((byte)(word >> 8));
                pdu.Add((byte)word);
            }
            var reply = Check(Transact(slaveAddress, pdu.ToArray()), 16, 5);
            if (reply[1] != pdu[1] || reply[2] != pdu[2] || reply[3] != pdu[3] || reply[4] != pdu[4])
                throw new IOException("Malformed Modbus reply: the written range does not match the request.");
        }

        private static byte[] Request(byte function, ushort address, ushort value) =>
            new[] { function, (byte)(address >> 8), (byte)address, (byte)(value >> 8), (byte)value };

        private bool[] ReadBits(byte slaveAddress, byte function, ushort start, ushort count)
        {
            var reply = Check(Transact(slaveAddress, Request(function, start, count)), function, 2);
            int byteCount = (count + 7) / 8;
            if (reply[1] != byteCount || reply.Length != 2 + byteCount)
                throw new IOException("Malformed Modbus reply: unexpected byte count.");
            var bits = new bool[count];
            for (int i = 0; i < count; i++)
                bits[i] = (reply[2 + i / 8] & (1 << (i % 8))) != 0;
            return bits;
        }

        private ushort[] ReadRegisters(byte slaveAddress, byte function, ushort start, ushort count)
        {
            var reply = Check(Transact(slaveAddress, Request(function, start, count)), function, 2);
            if (reply[1] != count * 2 || reply.Length != 2 + count * 2)
                throw new IOException("Malformed Modbus reply: unexpected byte count.");
            var words = new ushort[count];
            for (int i = 0; i < count; i++)
                words[i] = (ushort)(reply[2 + 2 * i] << 8 | reply[3 + 2 * i]);
            return words;
        }

        /// <summary>Single writes are answered with an echo of the request.</summary>
        private void WriteEcho(byte slaveAddress, byte[] pdu)
        {
            var reply = Check(Transact(slaveAddress, pdu), pdu[0], pdu.Length);
            if (!reply.AsSpan().SequenceEqual(pdu))
                throw new IOException("Malformed Modbus reply: the echo does not match the request.");
        }

        private static byte[] Check(byte[] reply, byte function, int minLength)
        {
            // An exception reply throws IOException here. NModbus throws its SlaveException
            // instead, which carries the slave's exception code.
            if (reply.Length >= 2 && reply[0] == (function | 0x80))
                throw new IOException($"Modbus exception reply: code {reply[1]} to function code {function}.");
            if (reply.Length < minLength || reply[0] != function)
                throw new IOException($"Malformed Modbus reply to function code {function}.");
            return reply;
        }

        /// <summary>Reply PDU length after its first two bytes (function code, then byte count or data).</summary>
        protected static int RemainingPduLength(byte function, byte second) =>
            (function & 0x80) != 0 ? 0
            : function is 1 or 2 or 3 or 4 ? second
            : 3;

        protected static void ReadExactly(Func<byte[], int, int, int> read, byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                int n = read(buffer, offset, count);
                if (n <= 0) throw new IOException("Connection closed while reading the Modbus reply.");
                offset += n;
                count -= n;
            }
        }
    }

    internal sealed class TcpModbusMaster : ModbusMasterBase
    {
        private readonly TcpClient _client;
        private ushort _transactionId;

        public TcpModbusMaster(TcpClient client)
        {
            _client = client;
        }

        protected override byte[] Transact(byte slaveAddress, byte[] pdu)
        {
            var stream = _client.GetStream();
            ushort id = ++_transactionId;
            var frame = new byte[7 + pdu.Length];
            frame[0] = (byte)(id >> 8);
            frame[1] = (byte)id;
            frame[4] = (byte)((pdu.Length + 1) >> 8);
            frame[5] = (byte)(pdu.Length + 1);
            frame[6] = slaveAddress;
            pdu.CopyTo(frame, 7);
            stream.Write(frame, 0, frame.Length);

            var header = new byte[7];
            ReadExactly(stream.Read, header, 0, 7);
            int length = header[4] << 8 | header[5];
            if ((header[0] << 8 | header[1]) != id || header[2] != 0 || header[3] != 0 || length < 2 || header[6] != slaveAddress)
                throw new IOException("Malformed Modbus TCP reply header.");
            var reply = new byte[length - 1];
            ReadExactly(stream.Read, reply, 0, reply.Length);
            return reply;
        }

        public override void Dispose() => _client.Dispose();
    }

    internal sealed class RtuModbusMaster : ModbusMasterBase
    {
        private readonly SerialPortAdapter _port;

        public RtuModbusMaster(SerialPortAdapter port)
        {
            _port = port;
        }

        protected override byte[] Transact(byte slaveAddress, byte[] pdu)
        {
            var frame = new byte[pdu.Length + 3];
            frame[0] = slaveAddress;
            pdu.CopyTo(frame, 1);
            AppendCrc(frame);
            _port.DiscardInBuffer();
            _port.Write(frame, 0, frame.Length);

            var head = new byte[3];
            ReadExactly(_port.Read, head, 0, 3);
            int rest = RemainingPduLength(head[1], head[2]);
            var whole = new byte[3 + rest + 2];
            head.CopyTo(whole, 0);
            ReadExactly(_port.Read, whole, 3, rest + 2);
            var expected = (byte[])whole.Clone();
            AppendCrc(expected);
            if (whole[^2] != expected[^2] || whole[^1] != expected[^1])
                throw new IOException("Modbus RTU reply failed its CRC check.");
            if (whole[0] != slaveAddress)
                throw new IOException("Modbus RTU reply came from another slave address.");
            return whole[1..^2];
        }

        /// <summary>Writes the CRC-16 (polynomial 0xA001, low byte first) of all but the last two bytes into them.</summary>
        private static void AppendCrc(byte[] frame)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < frame.Length - 2; i++)
            {
                crc ^= frame[i];
                for (int b = 0; b < 8; b++)
                    crc = (crc & 1) != 0 ? (ushort)(crc >> 1 ^ 0xA001) : (ushort)(crc >> 1);
            }
            frame[^2] = (byte)crc;
            frame[^1] = (byte)(crc >> 8);
        }

        public override void Dispose() => _port.Dispose();
    }
}

namespace NModbus.Serial
{
    /// <summary>Hands an open SerialPort to the RTU master.</summary>
    public class SerialPortAdapter : IDisposable
    {
        private readonly SerialPort _port;

        public SerialPortAdapter(SerialPort port)
        {
            _port = port;
        }

        internal void DiscardInBuffer() => _port.DiscardInBuffer();
        internal int Read(byte[] buffer, int offset, int count) => _port.Read(buffer, offset, count);
        internal void Write(byte[] buffer, int offset, int count) => _port.Write(buffer, offset, count);

        public void Dispose() => _port.Dispose();
    }
}

/*
 * Talks Modbus to one device, over TCP or an RTU serial line, as the config's protocol chooses.
 * Connect builds the NModbus master and sets IsConnected. Read and Write need that master, parse
 * each address string through ModbusTagAddress, and send requests to the config's unit id.
 * ReadMultiple loops over Read, so it follows the same connection rule and parsing. Disconnect
 * releases and clears the master, socket and port, after which Connect can run again.
 */
using System.IO.Ports;
using System.Net.Sockets;
using NModbus;
using NModbus.Serial;
using JalriTo.Core.Models;

namespace JalriTo.Core.Communication;

public class ModbusCommunicator : IPlcCommunicator
{
    private readonly PlcDeviceConfig _config;
    private IModbusMaster? _master;
    private TcpClient? _tcpClient;
    private SerialPort? _serialPort;

    public ModbusCommunicator(PlcDeviceConfig config)
    {
        _config = config;
    }

    public bool IsConnected { get; private set; }

    /// <summary>
    /// IsConnected is set only at the very end, so an exception from the socket connect or the port
    /// open leaves it false.
    /// </summary>
    public void Connect()
    {
        var factory = new ModbusFactory();

        if (_config.Protocol == PlcProtocol.ModbusTcp)
        {
            _tcpClient = new TcpClient();
            _tcpClient.Connect(_config.ModbusIpAddress, _config.ModbusPort);
            _master = factory.CreateMaster(_tcpClient);
        }
        else if (_config.Protocol == PlcProtocol.ModbusRtu)
        {
            // Serial framing is fixed at 8 data bits, no parity and one stop bit; only the port
            // name and baud rate come from the config. A read or write that waits more than 2000
            // ms throws a timeout.
            _serialPort = new SerialPort(_config.SerialPortName, _config.BaudRate)
            {
                Parity = Parity.None,
                StopBits = StopBits.One,
                DataBits = 8,
                ReadTimeout = 2000,
                WriteTimeout = 2000
            };
            _serialPort.Open();
            var adapter = new SerialPortAdapter(_serialPort);

            _master = factory.CreateRtuMaster(adapter);
        }
        else
        {
            throw new NotSupportedException($"ModbusCommunicator não suporta o protocolo {_config.Protocol}.");
        }

        IsConnected = true;
    }

    public void Disconnect()
    {
        // The flag drops first, and each release has its own try, so a failure disposing the
        // master still lets the socket and the port close.
        IsConnected = false;
        try { _master?.Dispose(); } catch { }
        try { _tcpClient?.Close(); } catch { }
        try { if (_serialPort != null && _serialPort.IsOpen) _serialPort.Close(); } catch { }
        _master = null;
        _tcpClient = null;
        _serialPort = null;
    }

    public object? Read(string address)
    {
        if (_master is null) throw new InvalidOperationException("Dispositivo Modbus não conectado.");

        var parsed = ModbusTagAddress.Parse(address);
        byte unitId = _config.ModbusUnitId;

        switch (parsed.RegisterType)
        {
            case ModbusRegisterType.Coil:
                // Bit tables are read one item at a time, and the one-element result is indexed to
                // get the bool.
                return _master.ReadCoils(unitId, parsed.Address, 1)[0];
            case ModbusRegisterType.DiscreteInput:
                return _master.ReadInputs(unitId, parsed.Address, 1)[0];
            case ModbusRegisterType.HoldingRegister:
                // WordCount sets how many registers are fetched: one for INT16/UINT16, two for the
                // 32-bit types.
                return ModbusTagAddress.RegistersToValue(_master.ReadHoldingRegisters(unitId, parsed.Address, (ushort)parsed.WordCount), parsed.DataType);
            case ModbusRegisterType.InputRegister:
                return ModbusTagAddress.RegistersToValue(_master.ReadInputRegisters(unitId, parsed.Address, (ushort)parsed.WordCount), parsed.DataType);
            default:
                throw new NotSupportedException($"Tipo de registrador Modbus não suportado: {parsed.RegisterType}");
        }
    }

    public void Write(string address, object? value)
    {
        if (_master is null) throw new InvalidOperationException("Dispositivo Modbus não conectado.");

        var parsed = ModbusTagAddress.Parse(address);
        byte unitId = _config.ModbusUnitId;

        switch (parsed.RegisterType)
        {
            case ModbusRegisterType.Coil:
                _master.WriteSingleCoil(unitId, parsed.Address, Convert.ToBoolean(value));
                break;
            case ModbusRegisterType.HoldingRegister:
                var words = ModbusTagAddress.ValueToRegisters(value, parsed.DataType);
                // A one-word value uses the single-register function (06); a two-word value goes
                // through write-multiple (16), so both halves travel in one request.
                if (words.Length == 1)
                {
                    _master.WriteSingleRegister(unitId, parsed.Address, words[0]);
                }
                else
                {
                    _master.WriteMultipleRegisters(unitId, parsed.Address, words);
                }
                break;
            default:
                throw new InvalidOperationException("Só é possível escrever em Coil (COIL) ou Holding Register (HR) — Input Register (IR) e Discrete Input (DI) são somente leitura no protocolo Modbus.");
        }
    }

    /// <summary>
    /// Blank entries are skipped, and a repeated address is read again and overwrites the same key.
    /// Each address costs its own round trip to the device.
    /// </summary>
    public Dictionary<string, object?> ReadMultiple(List<string> addresses)
    {
        var results = new Dictionary<string, object?>();
        foreach (var addr in addresses)
        {
            if (string.IsNullOrWhiteSpace(addr)) continue;
            try
            {
                results[addr] = Read(addr);
            }
            catch
            {
                // Fica de fora de `results` — tag com erro de leitura nunca mostra zero enganoso.
            }
        }
        return results;
    }
}

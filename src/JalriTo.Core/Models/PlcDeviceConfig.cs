using S7.Net;

namespace JalriTo.Core.Models;

/// <summary>
/// Um dispositivo PLC do projeto: nome, protocolo e os parâmetros de conexão de cada protocolo.
/// Só os campos do protocolo escolhido são usados.
/// </summary>
public class PlcDeviceConfig
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string Name { get; set; } = "";
    public PlcProtocol Protocol { get; set; } = PlcProtocol.S7;

    // S7
    public CpuType S7CpuType { get; set; } = CpuType.S71200;
    public string S7IpAddress { get; set; } = "192.168.0.1";
    public short S7Rack { get; set; } = 0;
    public short S7Slot { get; set; } = 1;

    // Modbus TCP
    public string ModbusIpAddress { get; set; } = "192.168.0.1";
    public int ModbusPort { get; set; } = 502;
    public byte ModbusUnitId { get; set; } = 1;

    // Modbus RTU
    public string SerialPortName { get; set; } = "COM1";
    public int BaudRate { get; set; } = 9600;
}

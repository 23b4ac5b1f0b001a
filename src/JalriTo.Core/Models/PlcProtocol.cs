using S7.Net;

namespace JalriTo.Core.Models;

/// <summary>
/// S7 is the first member and therefore default(PlcProtocol); reordering the members changes the
/// meaning of values already stored.
/// </summary>
public enum PlcProtocol
{
    /// <summary>Siemens S7 (S7.Net). Mantido como valor padrão/primeiro por compatibilidade.</summary>
    S7,

    /// <summary>Modbus sobre TCP/IP (NModbus).</summary>
    ModbusTcp,

    /// <summary>Modbus sobre serial RS-232/RS-485 (NModbus, RTU).</summary>
    ModbusRtu
}

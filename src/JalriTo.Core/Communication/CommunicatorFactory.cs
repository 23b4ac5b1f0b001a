/*
 * Picks the IPlcCommunicator for a device config: S7 gets S7Communicator, both Modbus variants
 * share ModbusCommunicator, and a null config or any other protocol value throws.
 */
using JalriTo.Core.Models;

namespace JalriTo.Core.Communication;

public static class CommunicatorFactory
{
    public static IPlcCommunicator Create(PlcDeviceConfig config)
    {
        if (config == null) throw new ArgumentNullException(nameof(config));
        return config.Protocol switch
        {
            PlcProtocol.S7 => new S7Communicator(config),
            PlcProtocol.ModbusTcp or PlcProtocol.ModbusRtu => new ModbusCommunicator(config),
            _ => throw new NotSupportedException($"Protocolo não suportado: {config.Protocol}")
        };
    }
}

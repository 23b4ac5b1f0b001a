/*
 * Turns the tag text from the grid, such as "HR100:FLOAT32", into a register table, a 16-bit
 * register number and a data type. It also converts between register words and .NET values.
 * ModbusCommunicator calls Parse on every Read and Write, then passes the words through
 * RegistersToValue or ValueToRegisters. 32-bit values span two registers, with the high word first
 * in both directions.
 */
namespace JalriTo.Core.Communication;

/// <summary>Tipos de registrador padrão do protocolo Modbus.</summary>
public enum ModbusRegisterType
{
    /// <summary>Bobina (1 bit, leitura/escrita) — function code 01/05.</summary>
    Coil,

    /// <summary>Entrada discreta (1 bit, só leitura) — function code 02.</summary>
    DiscreteInput,

    /// <summary>Holding register (16 bits, leitura/escrita) — function code 03/06/16.</summary>
    HoldingRegister,

    /// <summary>Input register (16 bits, só leitura) — function code 04.</summary>
    InputRegister
}

/// <summary>
/// Tipo de dado de um holding/input register, indicado por sufixo no
/// endereço: "HR100:FLOAT32". Coil/discrete input são sempre bool, sem sufixo.
/// </summary>
public enum ModbusDataType
{
    Int16,
    UInt16,
    Int32,
    UInt32,
    Float32
}

/// <summary>
/// Endereço de um registrador Modbus parseado a partir do formato usado na grid de
/// tags do JalriTo: "HR100", "COIL5", "HR100:FLOAT32", etc.
/// </summary>
public class ModbusTagAddress
{
    public ModbusRegisterType RegisterType { get; set; }
    public ushort Address { get; set; }
    /// <summary>Só usado para HoldingRegister/InputRegister — bobinas/entradas discretas são bool.</summary>
    public ModbusDataType DataType { get; set; } = ModbusDataType.Int16;

    /// <summary>Quantos registradores de 16 bits esse tipo ocupa (INT32/UINT32/FLOAT32 = 2).</summary>
    public int WordCount => DataType switch
    {
        ModbusDataType.Int32 or ModbusDataType.UInt32 or ModbusDataType.Float32 => 2,
        _ => 1
    };

    /// <summary>
    /// Trace for "hr100:float32": it is uppercased to "HR100:FLOAT32", the prefix is HR, the rest
    /// "100:FLOAT32" splits at the colon into 100 and FLOAT32, and the result is HoldingRegister,
    /// address 100, Float32, two words. With no suffix the type stays Int16.
    /// </summary>
    public static ModbusTagAddress Parse(string address)
    {
        if (string.IsNullOrWhiteSpace(address))
            throw new FormatException("Endereço Modbus vazio.");

        // Trimming and uppercasing make both the prefix and the type suffix case-insensitive.
        string raw = address.Trim().ToUpperInvariant();

        string prefix, rest;
        // None of the four prefixes starts another, so the first StartsWith match decides the
        // table.
        if (raw.StartsWith("HR")) { prefix = "HR"; rest = raw[2..]; }
        else if (raw.StartsWith("IR")) { prefix = "IR"; rest = raw[2..]; }
        else if (raw.StartsWith("COIL")) { prefix = "COIL"; rest = raw[4..]; }
        else if (raw.StartsWith("DI")) { prefix = "DI"; rest = raw[2..]; }
        else throw new FormatException($"Endereço Modbus inválido: \"{address}\" — precisa começar com HR, IR, COIL ou DI (ex.: HR100, COIL5).");

        string addrPart = rest;
        string? typePart = null;
        int colon = rest.IndexOf(':');
        if (colon >= 0)
        {
            addrPart = rest[..colon];
            typePart = rest[(colon + 1)..];
        }

        // The number must fit 0–65535, so "HR70000" or a signed or empty number fails here.
        if (!ushort.TryParse(addrPart, out ushort addr))
            throw new FormatException($"Endereço Modbus inválido: \"{address}\" — número do registrador não reconhecido.");

        var parsed = new ModbusTagAddress { Address = addr };

        parsed.RegisterType = prefix switch
        {
            "HR" => ModbusRegisterType.HoldingRegister,
            "IR" => ModbusRegisterType.InputRegister,
            "COIL" => ModbusRegisterType.Coil,
            "DI" => ModbusRegisterType.DiscreteInput,
            _ => throw new FormatException($"Endereço Modbus inválido: \"{address}\".")
        };

        if (typePart != null)
        {
            // A type suffix is only accepted on register tables.
            if (parsed.RegisterType == ModbusRegisterType.Coil || parsed.RegisterType == ModbusRegisterType.DiscreteInput)
                throw new FormatException($"Endereço Modbus inválido: \"{address}\" — Coil/DI não aceitam sufixo de tipo de dado (são sempre bool).");

            parsed.DataType = typePart switch
            {
                "INT16" => ModbusDataType.Int16,
                "UINT16" => ModbusDataType.UInt16,
                "INT32" => ModbusDataType.Int32,
                "UINT32" => ModbusDataType.UInt32,
                "FLOAT32" => ModbusDataType.Float32,
                _ => throw new FormatException($"Endereço Modbus inválido: \"{address}\" — tipo de dado \"{typePart}\" não reconhecido (use INT16, UINT16, INT32, UINT32 ou FLOAT32).")
            };
        }

        // A two-word type also needs address+1. HR65535:INT32 would run past 65535 and is
        // rejected, while HR65534:INT32 passes.
        if (parsed.WordCount > 1 && addr > ushort.MaxValue - (parsed.WordCount - 1))
            throw new FormatException($"Endereço Modbus inválido: \"{address}\" — o tipo {parsed.DataType} ocupa {parsed.WordCount} registradores a partir de {addr}, e isso ultrapassa o limite de endereço (65535).");

        return parsed;
    }

    /// <summary>
    /// regs must hold at least WordCount words. For example, {0x0001, 0x0002} as Int32 gives
    /// 0x00010002 = 65538, and {0x3F80, 0x0000} as Float32 gives 1.0.
    /// </summary>
    public static object? RegistersToValue(ushort[] regs, ModbusDataType dataType)
    {
        switch (dataType)
        {
            // The word is reinterpreted as signed, so 0xFFFF reads as -1.
            case ModbusDataType.Int16: return (short)regs[0];
            case ModbusDataType.UInt16: return regs[0];
            // Casting the combined uint to int keeps the bits, so a set top bit yields a negative
            // value.
            case ModbusDataType.Int32: return (int)((uint)regs[0] << 16 | regs[1]);
            case ModbusDataType.UInt32: return (uint)regs[0] << 16 | regs[1];
            case ModbusDataType.Float32:
                uint f32Bits = (uint)regs[0] << 16 | regs[1];
                return BitConverter.UInt32BitsToSingle(f32Bits);
            default: return regs[0];
        }
    }

    /// <summary>
    /// Convert throws when the value is outside the type's range (such as 40000 for INT16) or is
    /// text that isn't a number. A null value converts to zero.
    /// </summary>
    public static ushort[] ValueToRegisters(object? value, ModbusDataType dataType)
    {
        switch (dataType)
        {
            // The value is converted as signed first and its bits are then kept as an unsigned
            // word, so -1 is written as 0xFFFF.
            case ModbusDataType.Int16: return new[] { (ushort)Convert.ToInt16(value) };
            case ModbusDataType.UInt16: return new[] { Convert.ToUInt16(value) };
            case ModbusDataType.Int32:
            {
                uint b = (uint)Convert.ToInt32(value);
                // Splits the high word first, to match RegistersToValue: 65538 becomes {0x0001,
                // 0x0002}.
                return new[] { (ushort)(b >> 16), (ushort)(b & 0xFFFF) };
            }
            case ModbusDataType.UInt32:
            {
                uint b = Convert.ToUInt32(value);
                return new[] { (ushort)(b >> 16), (ushort)(b & 0xFFFF) };
            }
            case ModbusDataType.Float32:
            {
                uint b = BitConverter.SingleToUInt32Bits(Convert.ToSingle(value));
                return new[] { (ushort)(b >> 16), (ushort)(b & 0xFFFF) };
            }
            default: return new[] { (ushort)Convert.ToInt16(value) };
        }
    }
}

// Stand-in for the S7netplus library together with the Siemens PLC it talks to (the package is not
// served here and a device is not rebuilt). Only what JalriTo calls is here. The PLC's memory is
// held in this process and shared by every Plc opened on the same IP address, so a value written
// through one connection is read through another. Values are stored big-endian, as on an S7.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using S7.Net.Types;

namespace S7.Net
{
    public enum CpuType
    {
        S7200,
        S7300,
        S7400,
        S71200,
        S71500
    }

    public class Plc
    {
        private static readonly Dictionary<string, Dictionary<string, byte[]>> MemoryByIp = new();

        private readonly string _ip;
        private Dictionary<string, byte[]>? _memory;

        /// <summary>
        /// cpu, rack and slot are ignored here, whereas S7netplus uses them to reach the CPU over
        /// TCP port 102.
        /// </summary>
        public Plc(CpuType cpu, string ip, short rack, short slot)
        {
            _ip = ip;
        }

        public bool IsConnected => _memory != null;

        /// <summary>Fails as an unreachable PLC would when the address is not an IP address.</summary>
        public void Open()
        {
            // No connection is made: Open only checks that the text parses as an IP address and
            // attaches the in-process memory. S7netplus opens a TCP connection to the PLC instead.
            if (!IPAddress.TryParse(_ip, out _))
                throw new SocketException((int)SocketError.HostNotFound);
            lock (MemoryByIp)
            {
                if (!MemoryByIp.TryGetValue(_ip, out var memory))
                    MemoryByIp[_ip] = memory = new Dictionary<string, byte[]>();
                _memory = memory;
            }
        }

        public void Close() => _memory = null;

        public object Read(string address) => ReadItem(DataItem.FromAddress(address));

        public void Write(string address, object value)
        {
            var item = DataItem.FromAddress(address);
            lock (MemoryByIp)
            {
                var area = Area(item);
                switch (item.Size)
                {
                    case 0:
                        bool on = Convert.ToBoolean(value, CultureInfo.InvariantCulture);
                        if (on) area[item.StartByte] |= (byte)(1 << item.Bit);
                        else area[item.StartByte] &= (byte)~(1 << item.Bit);
                        break;
                    default:
                        ulong raw = value switch
                        {
                            float f => BitConverter.SingleToUInt32Bits(f),
                            double d => BitConverter.SingleToUInt32Bits((float)d),
                            bool b => b ? 1UL : 0UL,
                            _ => unchecked((ulong)Convert.ToInt64(value, CultureInfo.InvariantCulture))
                        };
                        for (int i = 0; i < item.Size; i++)
                            area[item.StartByte + i] = (byte)(raw >> (8 * (item.Size - 1 - i)));
                        break;
                }
            }
        }

        public void ReadMultipleVars(List<DataItem> dataItems)
        {
            foreach (var item in dataItems)
                item.Value = ReadItem(item);
        }

        private object ReadItem(DataItem item)
        {
            lock (MemoryByIp)
            {
                var area = Area(item);
                if (item.Size == 0) return (area[item.StartByte] & (1 << item.Bit)) != 0;
                uint raw = 0;
                for (int i = 0; i < item.Size; i++)
                    raw = raw << 8 | area[item.StartByte + i];
                return item.Size switch
                {
                    1 => (byte)raw,
                    2 => (ushort)raw,
                    _ => (object)raw
                };
            }
        }

        private byte[] Area(DataItem item)
        {
            var memory = _memory ?? throw new InvalidOperationException("Not connected to the PLC.");
            string key = item.Area + item.DB.ToString(CultureInfo.InvariantCulture);
            if (!memory.TryGetValue(key, out var bytes))
                memory[key] = bytes = new byte[65536 + 4];
            return bytes;
        }
    }
}

namespace S7.Net.Types
{
    /// <summary>One variable of a ReadMultipleVars request, parsed from an S7 address.</summary>
    public class DataItem
    {
        private static readonly Regex AddressPattern = new(
            @"^(?:(?<area>[IQM])(?<size>[BWD]?)(?<byte>\d+)(?:\.(?<bit>[0-7]))?|DB(?<db>\d+)\.DB(?<dbsize>[XBWD])(?<dbbyte>\d+)(?:\.(?<dbbit>[0-7]))?|(?<area>[TC])(?<byte>\d+))$",
            RegexOptions.IgnoreCase);

        public string Area { get; private set; } = "";
        public int DB { get; private set; }
        public int StartByte { get; private set; }
        public int Bit { get; private set; }
        /// <summary>Bytes read: 0 for a bit, 1, 2 or 4.</summary>
        public int Size { get; private set; }
        public object? Value { get; set; }

        public static DataItem FromAddress(string address)
        {
            var m = AddressPattern.Match(address?.Trim() ?? "");
            if (!m.Success) throw new ArgumentException($"Invalid S7 address: {address}", nameof(address));
            var item = new DataItem();
            bool hasBit;
            string size;
            if (m.Groups["db"].Success)
            {
                item.Area = "DB";
                item.DB = int.Parse(m.Groups["db"].Value, CultureInfo.InvariantCulture);
                item.StartByte = int.Parse(m.Groups["dbbyte"].Value, CultureInfo.InvariantCulture);
                hasBit = m.Groups["dbbit"].Success;
                size = m.Groups["dbsize"].Value.ToUpperInvariant();
                if (hasBit) item.Bit = int.Parse(m.Groups["dbbit"].Value, CultureInfo.InvariantCulture);
                if ((size == "X") != hasBit) throw new ArgumentException($"Invalid S7 address: {address}", nameof(address));
            }
            else
            {
                item.Area = m.Groups["area"].Value.ToUpperInvariant();
                item.StartByte = int.Parse(m.Groups["byte"].Value, CultureInfo.InvariantCulture);
                hasBit = m.Groups["bit"].Success;
                size = item.Area is "T" or "C" ? "W" : m.Groups["size"].Value.ToUpperInvariant();
                if (hasBit) item.Bit = int.Parse(m.Groups["bit"].Value, CultureInfo.InvariantCulture);
                if (hasBit && size != "") throw new ArgumentException($"Invalid S7 address: {address}", nameof(address));
                if (!hasBit && size == "") size = "B";
            }
            if (item.Area is "T" or "C") item.StartByte *= 2;
            item.Size = hasBit ? 0 : size switch { "B" => 1, "W" => 2, _ => 4 };
            if (item.StartByte > 65535) throw new ArgumentException($"Invalid S7 address: {address}", nameof(address));
            return item;
        }
    }
}

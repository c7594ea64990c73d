using System.Collections.ObjectModel;

namespace SelraNia
{
    /// <summary>
    /// Text forms of device codes, IP addresses and firmware versions.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// A code with no entry gives "Unknown (0x..)" rather than an exception.
        /// </summary>
        public static string GetCodeDescription<T>(ReadOnlyDictionary<T, string> descriptions, T code)
        {
            return descriptions.TryGetValue(code, out string text) ? text : string.Format("Unknown (0x{0:X2})", System.Convert.ToUInt64(code));
        }

        /// <summary>
        /// The low byte comes first: 1677830336 is 192.168.1.100.
        /// </summary>
        public static string DottedNotation(uint address)
        {
            return string.Format("{0}.{1}.{2}.{3}", address & 0xFF, (address >> 8) & 0xFF, (address >> 16) & 0xFF, address >> 24);
        }

        /// <summary>
        /// The high byte is the major version and the low byte the minor: 0x0102 is "1.02".
        /// </summary>
        public static string VersionToString(ushort version)
        {
            return string.Format("{0}.{1:D2}", version >> 8, version & 0xFF);
        }
    }
}

/*
 * Shows a bit offset as "byte.bit" text and parses that text back, so 19 shows as "2.3" and "2.3"
 * gives 19.
 */
using System;
using System.Windows.Data;
using System.Text.RegularExpressions;
using System.Globalization;

namespace SelraNia.Converters
{
    internal class OffsetToPosition : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int nOffset = (int)value;
            // Negative offsets display as position "0.0".
            if (nOffset < 0)
                nOffset = 0;
            return String.Format("{0}.{1}", nOffset / 8, nOffset % 8);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            const string strPattern = "^(?<Byte>\\d+)\\.(?<Bit>\\d+)";
            Match matchBytesAndBits = Regex.Match(value as string, strPattern);
            int nByte;
            int nBit;
            // Only the "byte.bit" form is accepted, with trailing text ignored; a bare byte number
            // or text that fails to parse gives offset 0.
            if (matchBytesAndBits.Success &&
                Int32.TryParse(matchBytesAndBits.Groups["Byte"].Value, out nByte) &&
                Int32.TryParse(matchBytesAndBits.Groups["Bit"].Value, out nBit) &&
                nByte >= 0 && nBit >= 0)
            {
                return nByte * 8 + nBit;
            }
            return 0;
        }
    }
}

/*
 * Shows a length in bits as "bytes.bits" text and parses such text, or a bare byte count, back to
 * bits; unusable text becomes the minimum length of 1.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Text.RegularExpressions;

namespace SelraNia.Converters
{
    internal class BitLengthToByteBit : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int n = (int)value;
            if (n < 1)
                n = 0;
            // For example, 13 bits gives "1.5"; a zero or negative length shows as "0.0".
            return String.Format("{0}.{1}", n / 8, n % 8);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int nBitLength = 0;     // Default to invalid return below if can't interpret value
            int nByte;
            int nBit;
            // Only the start is anchored, so text after the bit digits is ignored, and the bit
            // part may exceed 7: "1.9" gives 17.
            Match matchBytesAndBits = Regex.Match(value as string, "^(?<Byte>\\d+)\\.(?<Bit>\\d+)");
            if (matchBytesAndBits.Success)
            {
                if (Int32.TryParse(matchBytesAndBits.Groups["Byte"].Value, out nByte) &&
                    Int32.TryParse(matchBytesAndBits.Groups["Bit"].Value, out nBit) &&
                    nByte >= 0 && nBit >= 0)
                {
                    nBitLength = nByte * 8 + nBit;
                }
            }
            else
            {
                // A bare byte count is accepted too: "2" gives 16 bits, while "0" is refused and
                // so falls to the minimum of 1.
                Match matchBytes = Regex.Match(value as string, "^(?<Byte>\\d+)$");
                if (matchBytes.Success && Int32.TryParse(matchBytes.Groups["Byte"].Value, out nByte) && nByte > 0)
                {
                    nBitLength = nByte * 8;
                }
            }

            // Valid bit length
            if (nBitLength > 0)
                return nBitLength;

            // Minimum bit length when invalid
            return 1;
        }
    }
}

/*
 * Maps a bit length to a count of 32-bit entries that follow a fixed 16 bits, and maps a count
 * back to a length, clamping the count to 1 through 128 both ways.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SelraNia.Converters
{
    public class BitLengthToDTCEntries : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int? nBitLength = value as int?;
            if (nBitLength != null)
            {
                // Integer division truncates: 100 bits gives (100 - 16) / 32 = 2 entries, and the
                // 20 spare bits are dropped.
                int nEntries = (nBitLength.Value - 16)/32;
                if (nEntries < 1)
                    nEntries = 1;       // min
                else if (nEntries > 128)    // max
                    nEntries = 128;
                return nEntries;
            }
            return 1;       // default
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string strEntries = value as string;
            int nEntries;

            if (strEntries is string && Int32.TryParse(strEntries, out nEntries))
            {
                // For example, 3 entries gives 112 bits; results are clamped to 48 bits (1 entry)
                // through 4112 bits (128 entries).
                int nBitLength = nEntries * 32 + 16;
                if (nBitLength < 48)
                    nBitLength = 48;
                else if (nBitLength > 32 * 128 + 16)
                    nBitLength = 32 * 128 + 16;
                return nBitLength;
            }
            return 48;  // default (1 entry)
        }
    }
}

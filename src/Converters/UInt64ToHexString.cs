using System;
using System.Globalization;
using System.Windows.Data;


namespace SelraNia.Converters
{
    internal class UInt64ToHexString : IValueConverter
    {
        
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Want to return a string here
            return string.Format("{0:X16}", (ulong)value);

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Expect a hex string as input and want to return the value type here
            ulong output;
            // HexNumber does not allow a "0x" prefix, so "0xFF" fails and gives 0.
            if (ulong.TryParse((string)value, System.Globalization.NumberStyles.HexNumber, CultureInfo.InvariantCulture,out output))
            {
                return output;
            }
            return 0;
        }
    }
}

using System;
using System.Globalization;
using System.Net;
using System.Windows.Data;

namespace SelraNia.Converters
{
    /// <summary>
    /// Shows a uint IP address (low byte first, as Utility.DottedNotation) as dotted text and
    /// parses it back.
    /// </summary>
    internal class IpAddressToString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Utility.DottedNotation((uint)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (IPAddress.TryParse(value as string, out IPAddress address) && address.GetAddressBytes().Length == 4)
                return BitConverter.ToUInt32(address.GetAddressBytes(), 0);
            return Binding.DoNothing;
        }
    }
}

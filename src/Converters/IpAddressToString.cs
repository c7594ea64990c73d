using System;
using System.Globalization;
using System.Linq;
using System.Windows;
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
            // Only four dotted numbers 0-255; other text marks the box invalid and the model keeps
            // its value.
            string[] parts = (value as string ?? string.Empty).Split('.');
            byte[] bytes = new byte[4];
            if (parts.Length == 4 && Enumerable.Range(0, 4).All(i => byte.TryParse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture, out bytes[i])))
                return BitConverter.ToUInt32(bytes, 0);
            return DependencyProperty.UnsetValue;
        }
    }
}

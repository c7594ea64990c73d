using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace SelraNia.Converters
{
    internal class BytesToModbusRegisters : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Each register is two bytes, so an odd byte count rounds down, and 7 bytes show as 3
            // registers.
            return (ushort)value / 2;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ushort nRegisters;

            if (value is string && ushort.TryParse((string)value, out nRegisters))
            {
                // 10 registers give 20 bytes, as the UInt16 the sizes are. A count whose bytes do not
                // fit a UInt16, like unparsable text, is refused.
                if (nRegisters <= ushort.MaxValue / 2)
                    return (ushort)(nRegisters * 2);
            }
            return DependencyProperty.UnsetValue;
        }
    }
}

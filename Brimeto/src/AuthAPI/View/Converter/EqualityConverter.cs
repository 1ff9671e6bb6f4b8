/*
 * A multi-binding converter that works one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Brimeto.AuthAPI.View.Converter
{
    /// <summary>
    /// True when the two bound values are equal.
    /// </summary>
    public class EqualityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Equals here is object.Equals, so two nulls count as equal, and any count of values
            // other than two gives false.
            return values.Length == 2 && Equals(values[0], values[1]);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

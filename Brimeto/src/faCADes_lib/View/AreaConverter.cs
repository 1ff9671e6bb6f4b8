using System;
using System.Globalization;
using System.Windows.Data;

namespace Brimeto.faCADes_lib.View;

/// <summary>
/// A polygon's area in m² (Polygon.GetArea is in mm²), for the façade list.
/// </summary>
public class AreaConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return (value as Polygon)?.GetArea() / 1e6;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace AlbeMex.Converters.Pages.Record;

/// <summary>
/// Mirror mode: the text in the top row (index 0) is turned 180° for the person facing the screen from the other side.
/// </summary>
public class RowIndexToRotationAngleConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Only an int 0 rotates. Other indexes, null, or a non-int such as a long 0 stay upright.
        return value is 0 ? 180d : 0d;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

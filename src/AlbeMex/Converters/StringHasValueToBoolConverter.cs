/*
 * Reports whether a bound value has non-empty text.
 */
using Avalonia.Data.Converters;
using System;
using System.Globalization;

namespace AlbeMex.Converters;

public class StringHasValueToBoolConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Any object goes through ToString, so int 0 gives "0" and true; null gives false.
        return !string.IsNullOrEmpty(value?.ToString());
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

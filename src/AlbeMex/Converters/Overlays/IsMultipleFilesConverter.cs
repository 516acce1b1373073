/*
 * One-way converter that is true only for a bound int above one: 2 gives true, while 1, 0,
 * negatives and non-int values give false.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace AlbeMex.Converters.Overlays
{
    public class IsMultipleFilesConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            return value is int count && count > 1;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

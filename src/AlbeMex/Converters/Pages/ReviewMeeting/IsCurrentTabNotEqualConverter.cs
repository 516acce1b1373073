using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace AlbeMex.Converters.Pages.ReviewMeeting;

/// <summary>
/// True when the current tab (an enum value) differs from the parameter.
/// </summary>
public class IsCurrentTabNotEqualConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Exact negation of IsCurrentTabEqualConverter, so a string parameter makes this true for
        // every tab.
        return !Equals(value, parameter);
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

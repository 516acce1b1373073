using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace AlbeMex.Converters.Pages.ReviewMeeting;

/// <summary>
/// True (item disabled: selected version, summary generating) → faded opacity, else fully opaque.
/// </summary>
public class DisabledOpacityConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Disabled items are drawn at 40% opacity. Both branches return double, the type Opacity
        // expects.
        return value is true ? 0.4 : 1d;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

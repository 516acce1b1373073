using System;
using System.Globalization;
using Avalonia;
using Avalonia.Data.Converters;

namespace AlbeMex.Converters.Pages.ReviewMeeting;

/// <summary>
/// Focused sentence → moves its speaker tag down by the 18 px top padding of the focused sentence box.
/// </summary>
public class SpeakerMarginConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // The 18 must track the focused box's top padding so the tag lines up with its text.
        // Unfocused tags get no margin.
        return value is true ? new Thickness(0, 18, 0, 0) : new Thickness(0);
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

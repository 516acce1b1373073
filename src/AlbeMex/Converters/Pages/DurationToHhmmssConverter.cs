/*
 * One-way converter that formats a numeric count of seconds for display as a clock-style duration.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace AlbeMex.Converters.Pages;

/// <summary>
/// Seconds (recorded / remaining time, meeting duration, playback position) → "HH:mm:ss".
/// </summary>
public class DurationToHhmmssConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Only int, long, float and double are accepted; decimal, string and null give empty text.
        if (value is not (int or long or float or double)) return string.Empty;
        var time = TimeSpan.FromSeconds(System.Convert.ToDouble(value));
        // Hours come from TotalHours and do not wrap at a day, and fractions of a second are
        // dropped: 90061.7 seconds gives "25:01:01".
        return $"{(int)time.TotalHours:00}:{time.Minutes:00}:{time.Seconds:00}";
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

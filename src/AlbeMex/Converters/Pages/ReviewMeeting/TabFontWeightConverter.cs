using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace AlbeMex.Converters.Pages.ReviewMeeting;

/// <summary>
/// The current tab's label (current tab equals the parameter) is bold, the others normal.
/// </summary>
public class TabFontWeightConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Uses the same equality test as TabFontGroundConverter, so the bold label and the dark
        // colour always move together.
        return Equals(value, parameter) ? FontWeight.Bold : FontWeight.Normal;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace AlbeMex.Converters.Pages.ReviewMeeting;

/// <summary>
/// Foreground of a tab's label: dark for the current tab (current tab equals the parameter), grey for the others.
/// </summary>
public class TabFontGroundConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Same boxed equality as IsCurrentTabEqualConverter: the parameter must be the tab enum
        // value, or every tab renders grey.
        return Equals(value, parameter) ? App.AppSettings.ThemeColor.GrayDarkTwo : App.AppSettings.ThemeColor.GrayDarkEight;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

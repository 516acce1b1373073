using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace AlbeMex.Converters.Pages.Record;

/// <summary>
/// Whether the sentence is the latest one → background of its language tag.
/// </summary>
public class LanguageTagBackgroundConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // The latest sentence gets the primary background. Earlier sentences and any non-true
        // value get the grey tag.
        return value is true ? App.AppSettings.ThemeColor.PrimaryMain : App.AppSettings.ThemeColor.GrayDarkEight;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

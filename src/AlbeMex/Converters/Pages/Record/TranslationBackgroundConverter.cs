using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace AlbeMex.Converters.Pages.Record;

/// <summary>
/// Whether the sentence is the latest one → background of its translation box.
/// </summary>
public class TranslationBackgroundConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // The latest sentence gets the light primary tint. Earlier sentences and any non-true
        // value get the normal background.
        return value is true ? App.AppSettings.ThemeColor.PrimaryTen : App.AppSettings.ThemeColor.BackgroundTwo;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

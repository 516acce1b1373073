using System;
using System.Globalization;
using Avalonia.Data.Converters;
using AlbeMex.Models;

namespace AlbeMex.Converters.Pages.Record;

/// <summary>
/// A sentence → colour of its translation text: highlighted for the latest sentence.
/// </summary>
public class TranslationForegroundConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Takes the whole SentenceModel. A null value or any other type gets the normal grey text.
        return value is SentenceModel { IsLatestSentence: true }
            ? App.AppSettings.ThemeColor.PrimaryOne
            : App.AppSettings.ThemeColor.GrayDarkTwo;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

/*
 * One-way converter that shortens a language code to an upper-case tag for display.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace AlbeMex.Converters.Pages.Record;

/// <summary>
/// Language code ("en-US") → short tag ("EN").
/// </summary>
public class LanguageToTagConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Only the text before the first hyphen is kept, so "zh-TW" gives "ZH" and "ja" gives
        // "JA"; null or empty gives empty text.
        return value is string { Length: > 0 } language ? language.Split('-')[0].ToUpperInvariant() : string.Empty;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

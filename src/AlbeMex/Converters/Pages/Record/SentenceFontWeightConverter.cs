using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace AlbeMex.Converters.Pages.Record;

/// <summary>
/// Whether the sentence is the latest one → bold, else normal.
/// </summary>
public class SentenceFontWeightConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Only a boxed true gives bold. Null or other types render normal, as in the other
        // latest-sentence converters.
        return value is true ? FontWeight.Bold : FontWeight.Normal;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

/*
 * Turns a speaker index into display text from the app's resource strings, with a separate text
 * for negative indexes.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using AlbeMex.Assets;

namespace AlbeMex.Converters.Pages.Record;

/// <summary>
/// SpeakerIndex → "Speaker n" (n = index + 1); -1 (unknown speaker) → the unknown-speaker text.
/// </summary>
public class SpeakerIndexToTextConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Null or a non-int value, such as a boxed long, yields an empty string.
        if (value is not int index) return string.Empty;
        return index < 0 ? Resources.PageRecordSpeakerUnknown : string.Format(Resources.PageRecordSpeakerCommon, index + 1);
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

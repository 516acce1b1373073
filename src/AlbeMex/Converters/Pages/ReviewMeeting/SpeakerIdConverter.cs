using System;
using System.Globalization;
using Avalonia.Data.Converters;
using AlbeMex.Assets;

namespace AlbeMex.Converters.Pages.ReviewMeeting;

/// <summary>
/// Speaker id → the name shown; no id or "Unknown" (the id the live transcript gives an unknown speaker) → the unknown-speaker text.
/// </summary>
public class SpeakerIdConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var speakerId = value as string;
        // Ids are compared case-sensitively, so only the exact "Unknown" is replaced. Non-string
        // values count as no id.
        return string.IsNullOrEmpty(speakerId) || speakerId == "Unknown" ? Resources.PageRecordSpeakerUnknown : speakerId;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

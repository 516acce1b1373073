/*
 * Chooses one of two resource strings for the participants flyout title.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using AlbeMex.Assets;

namespace AlbeMex.Converters.Pages.ReviewMeeting;

/// <summary>
/// IsMergingParticipants → title of the participants flyout.
/// </summary>
public class ParticipantsTitleConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Only a boxed true picks the merge title; false, null or any other value falls back to
        // the edit title.
        return value is true ? Resources.PageReviewMeetingMergeParticipants : Resources.PageReviewMeetingEditParticipants;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

/*
 * Decides whether a summary's purpose text should be shown.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using AlbeMex.Models.ResponseModels;

namespace AlbeMex.Converters.Pages.ReviewMeeting;

/// <summary>
/// True when the summary has a meeting purpose to show.
/// </summary>
public class SummaryPurposeVisibilityConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // False for null, any non-summary value, and a null or empty purpose; GetPurpose runs
        // again here, apart from the call in SummaryPurposeConverter.
        return value is SummaryModel summary && !string.IsNullOrEmpty(summary.GetPurpose());
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

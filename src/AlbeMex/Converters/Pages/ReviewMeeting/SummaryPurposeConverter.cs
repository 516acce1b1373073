/*
 * Gives a binding the text returned by the summary's GetPurpose.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using AlbeMex.Models.ResponseModels;

namespace AlbeMex.Converters.Pages.ReviewMeeting;

/// <summary>
/// A summary → the short name of its meeting purpose.
/// </summary>
public class SummaryPurposeConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Null, a non-summary value or a null purpose becomes an empty string, which
        // SummaryPurposeVisibilityConverter treats as nothing to show.
        return (value as SummaryModel)?.GetPurpose() ?? string.Empty;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

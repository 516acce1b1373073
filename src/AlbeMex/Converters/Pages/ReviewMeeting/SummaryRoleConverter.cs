using System;
using System.Globalization;
using Avalonia.Data.Converters;
using AlbeMex.Models.ResponseModels;

namespace AlbeMex.Converters.Pages.ReviewMeeting;

/// <summary>
/// A summary → the short name of the role it was generated for.
/// </summary>
public class SummaryRoleConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Null or non-summary input, and a null role, become an empty string, so null is never
        // displayed.
        return (value as SummaryModel)?.GetRole() ?? string.Empty;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

using System;
using System.Globalization;
using Avalonia.Data.Converters;
using AlbeMex.Assets;

namespace AlbeMex.Converters.Pages.ReviewMeeting;

/// <summary>
/// A summary's version number → its version text, as TabSummaryViewModel writes CurrentVersion.
/// </summary>
public class VersionTextConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Only an int is put into the resource pattern. Null or other types show nothing instead
        // of a half-filled pattern.
        return value is int version ? string.Format(Resources.CommonVersionWithNumber, version) : string.Empty;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

/*
 * One-way converter that shows a meeting's creation time as local "yyyy-MM-dd HH:mm", treating an
 * Unspecified kind as UTC; non-DateTime values give an empty string.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace AlbeMex.Converters.Pages.Lobby {
    public class MeetingCreatedAtConverter : IValueConverter {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) {
            return value is DateTime createdAt ? createdAt.ToLocalTime().ToString("yyyy-MM-dd HH:mm") : string.Empty;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}

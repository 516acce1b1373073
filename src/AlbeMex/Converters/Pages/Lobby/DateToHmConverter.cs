/*
 * One-way converter that shows a DateTime as local "HH:mm"; ToLocalTime treats an Unspecified kind
 * as UTC, and non-DateTime values give empty text.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace AlbeMex.Converters.Pages.Lobby {
    public class DateToHmConverter : IValueConverter {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) {
            return value is DateTime date ? date.ToLocalTime().ToString("HH:mm") : string.Empty;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}

using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace AlbeMex.Converters.Pages.Lobby {
    /// <summary>
    /// The start card sits after the meeting cards: column 4 when a second meeting is shown, else column 2.
    /// </summary>
    public class SecondMeetingToColumnIndexConverter : IValueConverter {
        /// <summary>
        /// Any non-null value counts as a second meeting, whatever it holds. The returned int is a
        /// Grid column index.
        /// </summary>
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) {
            return value != null ? 4 : 2;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}

using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace AlbeMex.Converters.Pages.Lobby {
    /// <summary>
    /// Cuts the text to the number of characters given as parameter and marks the cut with "...".
    /// </summary>
    public class TruncateTextConverter : IValueConverter {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) {
            // Null or non-string input shows nothing.
            if (value is not string text) {
                return string.Empty;
            }

            // A missing or non-numeric parameter turns truncation off. With 5, "Hello world" →
            // "Hello..." because the dots come on top of the limit.
            if (!int.TryParse(parameter?.ToString(), out int maxLength) || text.Length <= maxLength) {
                return text;
            }

            return text.Substring(0, maxLength) + "...";
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}

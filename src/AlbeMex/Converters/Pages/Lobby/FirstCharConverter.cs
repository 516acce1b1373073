/*
 * One-way converter that yields the upper-cased first character of a name, used as an initial;
 * null, empty or whitespace-only names give empty text.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace AlbeMex.Converters.Pages.Lobby {
    public class FirstCharConverter : IValueConverter {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) {
            if (value is string name && !string.IsNullOrWhiteSpace(name)) {
                // Trim skips leading spaces, and GetNextTextElement keeps a surrogate pair or
                // combining sequence whole; "  ana" gives "A".
                return StringInfo.GetNextTextElement(name.Trim()).ToUpperInvariant();
            }
            return string.Empty;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}

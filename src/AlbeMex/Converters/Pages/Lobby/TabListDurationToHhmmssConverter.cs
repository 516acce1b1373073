/*
 * One-way converter that formats an int count of seconds as "hh:mm:ss"; hh is the hour within a
 * day, so 90061 seconds shows "01:01:01". Non-int values give empty text.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace AlbeMex.Converters.Pages.Lobby {
    public class TabListDurationToHhmmssConverter : IValueConverter {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) {
            return value is int seconds ? TimeSpan.FromSeconds(seconds).ToString(@"hh\:mm\:ss") : string.Empty;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}

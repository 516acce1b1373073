using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace AlbeMex.Converters.Pages.Lobby {
    /// <summary>
    /// User level below 2 is shown as the free plan (as PageLobbyViewModel does) → dark text; paid plans → primary colour.
    /// </summary>
    public class TabSettingsUserLevelToTextColorConverter : IValueConverter {
        /// <summary>
        /// Level 2 and above get the primary colour. Non-int values, including null, count as the
        /// free plan and get dark text.
        /// </summary>
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) {
            return value is int level && level >= 2
                ? App.AppSettings.ThemeColor.PrimaryMain
                : App.AppSettings.ThemeColor.GrayDarkTwo;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}

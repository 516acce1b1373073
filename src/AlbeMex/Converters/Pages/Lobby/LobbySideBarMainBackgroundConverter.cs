using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace AlbeMex.Converters.Pages.Lobby {
    /// <summary>
    /// True (signed in to a workspace) → enterprise side bar colour, else the personal one.
    /// </summary>
    public class LobbySideBarMainBackgroundConverter : IValueConverter {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) {
            // Only a boxed true picks the enterprise colour; false, null or any other value gives
            // the personal main colour.
            return value is true
                ? App.AppSettings.ThemeColor.BackgroundEnterpriseDefault
                : App.AppSettings.ThemeColor.PrimaryMain;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}

using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace AlbeMex.Converters.Pages.Lobby {
    /// <summary>
    /// Divider above the user info area: a lighter line on the enterprise or the personal side bar.
    /// </summary>
    public class LobbySideBarDividerBackgroundConverter : IValueConverter {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) {
            // Only a boxed true picks the enterprise colour; false, null or any other value falls
            // back to the personal one.
            return value is true
                ? App.AppSettings.ThemeColor.BackgroundEnterpriseDefault
                : App.AppSettings.ThemeColor.PrimaryThree;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}

using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace AlbeMex.Converters.Pages.Lobby {
    /// <summary>
    /// True (signed in to a workspace) → darker enterprise colour for the user info area, else the darker personal one.
    /// </summary>
    public class LobbySideBarInfoBackgroundConverter : IValueConverter {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) {
            // Only a boxed true picks the dark enterprise colour; false, null or any other value
            // gives the personal one.
            return value is true
                ? App.AppSettings.ThemeColor.BackgroundEnterpriseDark
                : App.AppSettings.ThemeColor.PrimaryOne;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}

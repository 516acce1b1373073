using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace AlbeMex.Converters.Pages.Lobby {
    /// <summary>
    /// Selected tab → opaque, other tabs → faded. Selected means the current tab equals the parameter,
    /// or, without a parameter, a bound bool that is true.
    /// </summary>
    public class LobbyTabOpacityConverter : IValueConverter {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) {
            // Equals compares boxed values, so the parameter must have the tab value's type. A
            // string parameter never equals an enum value.
            var isSelected = parameter == null ? value is true : Equals(value, parameter);
            return isSelected ? 1d : 0.6;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}

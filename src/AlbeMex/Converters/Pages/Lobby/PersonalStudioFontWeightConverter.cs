using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace AlbeMex.Converters.Pages.Lobby {
    /// <summary>
    /// The personal studio entry is emphasised like the current workspace (see WorkspaceFontWeightConverter).
    /// </summary>
    public class PersonalStudioFontWeightConverter : IValueConverter {
        /// <summary>
        /// Only a boxed bool true gets SemiBold. Null and other types render Normal, so an unset
        /// binding never looks selected.
        /// </summary>
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) {
            return value is true ? FontWeight.SemiBold : FontWeight.Normal;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}

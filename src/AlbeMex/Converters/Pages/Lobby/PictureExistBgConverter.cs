using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace AlbeMex.Converters.Pages.Lobby {
    /// <summary>
    /// No profile picture → coloured circle behind the white initial; with a picture → transparent.
    /// </summary>
    public class PictureExistBgConverter : IValueConverter {
        /// <summary>
        /// Null, empty or a value whose ToString is empty counts as no picture. The theme colour is
        /// read on each conversion.
        /// </summary>
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) {
            return string.IsNullOrEmpty(value?.ToString()) ? App.AppSettings.ThemeColor.PrimaryMain : Brushes.Transparent;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}

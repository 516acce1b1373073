/*
 * One-way converter that tints a list card box PrimaryTen when the bound value is true, and leaves
 * it transparent for false, null or any non-bool value.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace AlbeMex.Converters.Pages.Lobby {
    public class TabListCardBoxColorConverter : IValueConverter {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) {
            return value is true ? App.AppSettings.ThemeColor.PrimaryTen : Brushes.Transparent;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}

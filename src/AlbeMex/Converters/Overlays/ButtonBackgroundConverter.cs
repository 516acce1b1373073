/*
 * One-way converter that picks a button background from the app theme: PrimaryTen for a bound
 * true, and White for false, null or any non-bool value.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace AlbeMex.Converters.Overlays
{
    public class ButtonBackgroundConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            return value is true ? App.AppSettings.ThemeColor.PrimaryTen : App.AppSettings.ThemeColor.White;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

/*
 * Maps a running flag to an opacity for overlay elements; both levels are settable properties, so
 * markup can override the defaults.
 */
using System;
using System.Globalization;
using Avalonia;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace AlbeMex.Converters.Overlays
{
    public class RunningToOpacityConverter : IValueConverter
    {
        public double RunningOpacity { get; set; } = 0.8;
        public double StoppedOpacity { get; set; } = 0.6;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or non-bool values count as stopped and get StoppedOpacity, 0.6 by default.
            var isRunning = value is bool b && b;
            var opacity = isRunning ? RunningOpacity : StoppedOpacity;

            // Only double or object targets get the number; any other target receives UnsetValue.
            if (targetType == typeof(double) || targetType == typeof(object))
            {
                return opacity;
            }

            return AvaloniaProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Writes back from the target are ignored by returning UnsetValue.
            return AvaloniaProperty.UnsetValue;
        }
    }
}

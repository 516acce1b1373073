/*
 * Maps each listed DisplayMode to its localized label from the Resources strings. Only the forward
 * direction is supported.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using AlbeMex.ViewModels.Pages.Record;
using AlbeMex.Assets;

namespace AlbeMex.Converters.Pages.Record;

public class DisplayModeToStringConverter : IValueConverter {
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) {
        if (value is DisplayMode mode)
        {
            // An unlisted or undefined mode shows its enum name or number through ToString.
            return mode switch
            {
                DisplayMode.Normal => Resources.DisplayModeNormal,
                DisplayMode.FullScreen => Resources.DisplayModeFullScreen,
                DisplayMode.Minimize => Resources.DisplayModeMinimize,
                DisplayMode.Mirror => Resources.DisplayModeMirror,
                _ => mode.ToString() // 兜底
            };
        }
        // Values that are not a DisplayMode fall back to their own text, and null yields null.
        return value?.ToString();
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) {
        throw new NotImplementedException();
    }
}

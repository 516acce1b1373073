/*
 * One-way converter that colours a meeting status: GrayDarkTwo for finished, ErrorMain for failed,
 * and DisabledMain for every other value, so pending, processing, null and non-Status values all
 * look disabled.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using AlbeMex.Models;

namespace AlbeMex.Converters.Pages.Lobby {
    public class MeetingStatusToColorConverter : IValueConverter {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) {
            return value switch {
                Status.Finished => App.AppSettings.ThemeColor.GrayDarkTwo,
                Status.Failed => App.AppSettings.ThemeColor.ErrorMain,
                _ => App.AppSettings.ThemeColor.DisabledMain
            };
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}

/*
 * One-way converter that shows the required-field hint when the bound nickname is null, empty or
 * whitespace only; a non-string value also counts as missing.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using AlbeMex.Assets;

namespace AlbeMex.Converters.Pages.Lobby {
    public class NicknameErrorHintConverter : IValueConverter {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) {
            return string.IsNullOrWhiteSpace(value as string) ? Resources.CommonFiledIsRequired : string.Empty;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}

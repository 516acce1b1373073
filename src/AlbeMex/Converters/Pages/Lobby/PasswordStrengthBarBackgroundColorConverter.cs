using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace AlbeMex.Converters.Pages.Lobby {
    /// <summary>
    /// Password strength (0-4, TabChangePasswordViewModel) against the bar's threshold given as parameter:
    /// a reached bar takes the colour of the strength (weak, medium, strong), the others stay grey.
    /// </summary>
    public class PasswordStrengthBarBackgroundColorConverter : IValueConverter {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) {
            var theme = App.AppSettings.ThemeColor;
            // The parameter is parsed from its text, so XAML may pass "2". A missing or unparsable
            // parameter, a value not boxed as uint, or a strength below the threshold keeps the
            // bar grey.
            if (value is not uint strength || !uint.TryParse(parameter?.ToString(), out uint threshold) || strength < threshold) {
                return theme.DisabledMain;
            }

            // With threshold 2 and strength 3 the bar takes the medium colour. Strengths 1 and 2
            // get the weak colour.
            return strength switch {
                >= 4 => theme.SuccessMain,
                3 => theme.SecondaryMain,
                _ => theme.ErrorMain
            };
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}

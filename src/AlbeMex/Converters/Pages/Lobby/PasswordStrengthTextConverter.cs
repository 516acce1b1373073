/*
 * One-way converter that turns a numeric password strength into a labelled strength sentence.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using AlbeMex.Assets;

namespace AlbeMex.Converters.Pages.Lobby {
    /// <summary>
    /// Password strength (0-4, TabChangePasswordViewModel) → "strength: weak / medium / strong" (bars at 1, 3 and 4).
    /// </summary>
    public class PasswordStrengthTextConverter : IValueConverter {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) {
            // Only a boxed uint is accepted, so an int strength or null gives no text, and a
            // strength of zero shows no label.
            if (value is not uint strength || strength == 0) {
                return string.Empty;
            }

            // Arms are checked from the top: 1 and 2 read weak, 3 reads medium, and 4 or more
            // reads strong, so a value of 2 picks the weak text.
            var level = strength switch {
                >= 4 => Resources.TabChangePasswordStrengthStrong,
                3 => Resources.TabChangePasswordStrengthMedium,
                _ => Resources.TabChangePasswordStrengthWeak
            };
            // The chosen level text is inserted into the strength sentence resource through
            // string.Format.
            return string.Format(Resources.TabChangePasswordStrengthText, level);
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}

using System;
using System.Globalization;
using Avalonia.Data.Converters;
using AlbeMex.Assets;

namespace AlbeMex.Converters.Pages.Lobby {
    /// <summary>
    /// True (signed in to a workspace) → the workspace wording of the personal-detail hint.
    /// </summary>
    public class PersonalDetailConverter : IValueConverter {
        /// <summary>
        /// Only a boxed true picks the workspace wording. False, null or any non-bool value falls
        /// back to the personal text.
        /// </summary>
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) {
            return value is true ? Resources.TabSettingsPersonalDetailForUsingWorkspace : Resources.TabSettingsPersonalDetail;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}

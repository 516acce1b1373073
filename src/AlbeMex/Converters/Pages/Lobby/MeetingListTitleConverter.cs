using System;
using System.Globalization;
using Avalonia.Data.Converters;
using AlbeMex.Assets;

namespace AlbeMex.Converters.Pages.Lobby {
    /// <summary>
    /// True (signed in to a workspace) → "my meetings", else the list tab's title (beside the home tab).
    /// </summary>
    public class MeetingListTitleConverter : IValueConverter {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) {
            // Any value other than a boxed true, including null, shows the list tab title.
            return value is true ? Resources.CommonMyMeetings : Resources.TabListTitle;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}

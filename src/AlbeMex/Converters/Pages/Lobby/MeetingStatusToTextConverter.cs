/*
 * One-way converter that gives a meeting's status text: the OK text for finished, the common error
 * text for failed, and one shared processing text for pending and processing.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using AlbeMex.Assets;
using AlbeMex.Models;

namespace AlbeMex.Converters.Pages.Lobby {
    public class MeetingStatusToTextConverter : IValueConverter {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) {
            // Any other value, null or an unlisted Status, shows no text.
            return value switch {
                Status.Finished => Resources.TabHomeMeetingStatusOk,
                Status.Failed => Resources.CommonError,
                Status.Pending or Status.Processing => Resources.CommonProcessing,
                _ => string.Empty
            };
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}

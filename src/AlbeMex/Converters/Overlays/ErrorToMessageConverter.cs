using System;
using System.Globalization;
using Avalonia.Data.Converters;
using AlbeMex.Assets;
using AlbeMex.Models;

namespace AlbeMex.Converters.Overlays
{
    /// <summary>
    /// AppException → text of the error view, chosen by its code as ErrorToTitleConverter does
    /// (the delete-meetings error already carries its text, naming the meetings).
    /// </summary>
    public class ErrorToMessageConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // Null, or any value that is not an AppException, gives an empty message.
            if (value is not AppException error) return string.Empty;
            // Unknown and the delete-meetings code are checked before the file-code test, in the
            // same order as ErrorToTitleConverter.
            return error.Code switch
            {
                ErrorCode.Unknown => Resources.ErrorSubtitleUnknown,
                ErrorCode.PageLobbyDeleteMeetingsFail => error.Message,
                _ when ErrorToTitleConverter.IsFileError(error.Code) => Resources.ErrorSubtitleFile,
                _ => Resources.ErrorSubtitleServer
            };
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

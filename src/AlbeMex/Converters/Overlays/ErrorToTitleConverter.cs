/*
 * Maps the AppException shown in the error view to a title resource by its error code;
 * ErrorToMessageConverter also calls IsFileError, so title and message treat the same codes as
 * file errors.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using AlbeMex.Assets;
using AlbeMex.Models;

namespace AlbeMex.Converters.Overlays
{
    /// <summary>
    /// AppException → title of the error view, chosen by its code: unknown, deleting meetings, file, else server.
    /// </summary>
    public class ErrorToTitleConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // Anything but an AppException, null included, gives an empty title.
            if (value is not AppException error) return string.Empty;
            return error.Code switch
            {
                ErrorCode.Unknown => Resources.ErrorTitleUnknown,
                ErrorCode.PageLobbyDeleteMeetingsFail => Resources.ErrorTitleDeleteMeeting,
                _ when IsFileError(error.Code) => Resources.ErrorTitleFile,
                _ => Resources.ErrorTitleServer
            };
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// True for exactly four codes: selecting audio files, downloading a meeting's audio file,
        /// and the two document downloads; every other code is not a file error.
        /// </summary>
        public static bool IsFileError(ErrorCode code)
        {
            return code is ErrorCode.PageLobbySelectAudioFilesFail
                or ErrorCode.PageReviewMeetingDownloadAudioFileFail
                or ErrorCode.PopupDownloadDocumentRequestDownloadDocumentFail
                or ErrorCode.PopupDownloadInstallerDownloadDocumentFail;
        }
    }
}

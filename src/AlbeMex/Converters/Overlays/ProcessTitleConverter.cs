/*
 * Builds the upload overlay title from the bound list, filling localized format strings with the
 * file count. The checks run in a fixed order: all uploading, all finished, all failed, then
 * partial success, so the first uniform state that holds wins. Any value other than the list gives
 * an empty string.
 */
using System;
using System.Globalization;
using System.Linq;
using Avalonia.Collections;
using Avalonia.Data.Converters;
using AlbeMex.Assets;
using AlbeMex.Models;

namespace AlbeMex.Converters.Overlays
{
    public class ProcessTitleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is AvaloniaList<UploadAudioFileModel> data)
            {
                var count = data.Count;
                // An empty list satisfies All, so it gets the uploading title with a count of 0.
                var isAllUploading = data.All(x => x.UploadStatus == UploadStatus.Uploading);
                if (isAllUploading) return string.Format(Resources.PopupUploadAudioFilesUploadingTitle, count);
                var isAllSuccess = data.All(x => x.UploadStatus == UploadStatus.Finished);
                if (isAllSuccess) return string.Format(Resources.PopupUploadAudioFilesAllSuccessTitle, count);
                var isAllFailed = data.All(x => x.UploadStatus == UploadStatus.Failed);
                if (isAllFailed) return string.Format(Resources.PopupUploadAudioFilesAllFailedTitle, count);
                // Mixed states end here. For example, Finished, Failed and Uploading pass
                // successCount 1 and count 3 to the partial title.
                var successCount = data.Count(x => x.UploadStatus == UploadStatus.Finished);
                return string.Format(Resources.PopupUploadAudioFilesPartialSuccessTitle, successCount, count);
            }
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

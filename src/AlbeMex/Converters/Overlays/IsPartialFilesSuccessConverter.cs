/*
 * Reports whether a batch of uploads ended only partly finished; any bound value other than the
 * upload list yields false.
 */
using System;
using System.Globalization;
using System.Linq;
using Avalonia.Collections;
using Avalonia.Data.Converters;
using AlbeMex.Models;

namespace AlbeMex.Converters.Overlays
{
    public class IsPartialFilesSuccessConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is AvaloniaList<UploadAudioFileModel> data)
            {
                var anyElement = data.Any(x => x.UploadStatus == UploadStatus.Finished);
                // Any status other than Finished counts here, Uploading as well as Failed. For
                // example, Finished plus Uploading gives true, while an empty or all-Finished list
                // gives false.
                var anyFailed = data.Any(x => x.UploadStatus != UploadStatus.Finished);
                return anyElement && anyFailed;
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

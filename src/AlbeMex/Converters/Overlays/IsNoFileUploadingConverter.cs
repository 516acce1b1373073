/*
 * Picks the caption for the upload overlay's dismiss button from the bound upload list. It returns
 * a close label once no file is uploading, a cancel label while any file still is, and an empty
 * string for any other bound value.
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
    public class IsNoFileUploadingConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is AvaloniaList<UploadAudioFileModel> data)
            {
                // All is true on an empty list, so with no files at all the close label is shown.
                var isNoUploading = data.All(x => x.UploadStatus != UploadStatus.Uploading);
                return isNoUploading ? Resources.CommonClose : Resources.CommonCancel;
            }
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

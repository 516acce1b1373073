/*
 * One-way converter that labels the cancel button by file count: a count above one gives the
 * cancel-all text, while one, zero or a non-int value gives plain cancel.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using AlbeMex.Assets;

namespace AlbeMex.Converters.Overlays
{
    public class ContentOfCancelButtonConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            return value is int count && count > 1 ? Resources.PopupUploadAudioFilesCancelAll : Resources.CommonCancel;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

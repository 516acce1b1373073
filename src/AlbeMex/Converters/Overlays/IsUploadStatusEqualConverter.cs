/*
 * One-way converter that is true when the bound UploadStatus equals the UploadStatus passed as
 * parameter; a parameter of any other type, such as a plain string, gives false.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using AlbeMex.Models;

namespace AlbeMex.Converters.Overlays
{
    public class IsUploadStatusEqualConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            return value is UploadStatus status && parameter is UploadStatus target && status == target;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

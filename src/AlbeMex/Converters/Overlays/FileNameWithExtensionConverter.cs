/*
 * One-way converter that keeps only the file name and extension of a bound path through
 * Path.GetFileName, so "/rec/a.mp3" gives "a.mp3"; a non-string or null gives empty text.
 */
using System;
using System.Globalization;
using System.IO;
using Avalonia.Data.Converters;

namespace AlbeMex.Converters.Overlays
{
    public class FileNameWithExtensionConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            return value is string filePath ? Path.GetFileName(filePath) : string.Empty;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

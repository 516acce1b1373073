/*
 * One-way converter that flattens text to a single line for display; non-string values give an
 * empty string.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace AlbeMex.Converters.Overlays.PopupTemplateEditorView
{
    public class NewlineToSpaceConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // CRLF is replaced first, so "a\r\nb" becomes "a b" instead of "a  b" with two spaces.
            return value is string text ? text.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ') : string.Empty;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

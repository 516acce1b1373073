using System;
using System.Globalization;
using Avalonia.Data.Converters;
using AlbeMex.Assets;

namespace AlbeMex.Converters.Overlays.PopupTemplateEditorView
{
    /// <summary>
    /// Section key → watermark of its content box: the meeting concept and the custom sections have their own hint.
    /// </summary>
    public class SectionWatermarkConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // Keys are matched as exact, case-sensitive strings. Any other key, null, or a value
            // that is not a string gets no watermark.
            return value switch
            {
                "meeting_concept" => Resources.PopupTemplateEditorMeetingConceptWatermark,
                "custom_sections" => Resources.PopupTemplateEditorCustomSectionWatermark,
                _ => string.Empty
            };
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

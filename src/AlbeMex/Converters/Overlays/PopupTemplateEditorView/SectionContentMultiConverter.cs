/*
 * Returns whether a section's content area stays visible. It is hidden only when the show flag is
 * true and the key is the meeting concept or custom sections key; short or mistyped input keeps it
 * visible.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Data.Converters;

namespace AlbeMex.Converters.Overlays.PopupTemplateEditorView
{
   public class SectionContentMultiConverter : IMultiValueConverter
    {
        public object Convert(IList<object?> values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Count < 2)
            {
                return true; 
            }

            if (values[0] is string key && values[1] is bool show)
            {
                // For example, key "custom_sections" with show false still returns true.
                if (!show)
                {
                    return true;
                }

                if (key == "meeting_concept")
                {
                    return false;
                }

                if (key == "custom_sections")
                {
                    return false;
                }
            }

            return true;
        }
    }
}

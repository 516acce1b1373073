/*
 * Decides whether a section row offers its drag handle. With key, show and processing values, it
 * hides during processing, when not shown, or for the meeting concept key. A two-value binding
 * applies the same rules without the processing check, and any other shape hides it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace AlbeMex.Converters.Overlays.PopupTemplateEditorView
{
    public class SectionDragVisibilityConverter : IMultiValueConverter
    {
        public object Convert(IList<object?> values, Type targetType, object parameter, CultureInfo culture)
        {
            // Expected: [Key, Show, IsProcessing]
            if (values.Count >= 3 && values[0] is string key && values[1] is bool show && values[2] is bool proc)
            {
                if (proc) return false;
                if (!show) return false;
                // For example, ["outline", true, false] gives true and ["meeting_concept", true,
                // false] gives false.
                return key != "meeting_concept";
            }

            // Fallback for when IsProcessing isn't included
            if (values.Count == 2 && values[0] is string k && values[1] is bool s)
            {
                if (!s)
                {
                    return false;
                }
                
                return k != "meeting_concept";
            }

            return false;
        }
    }
}

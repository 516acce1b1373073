/*
 * Decides whether a section row in the template editor shows one action button. The binding
 * supplies the section key, a hover flag and an optional processing flag, and the converter
 * parameter names the action. Switch appears for the four fixed section keys and Delete only for
 * the custom sections key. Nothing shows while processing, without hover, or for any other action
 * name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace AlbeMex.Converters.Overlays.PopupTemplateEditorView
{
    public class SectionActionVisibilityConverter : IMultiValueConverter
    {
        public object Convert(IList<object?> values, Type targetType, object parameter, CultureInfo culture)
        {
            // Short or mistyped input hides the button instead of throwing.
            if (values.Count < 2 || values[0] is not string sectionKey || values[1] is not bool hover)
            {
                return false;
            }

            var isProcessing = false;
            // The third value is optional; when it is absent or not a bool, processing counts as
            // false.
            if (values.Count >= 3 && values[2] is bool proc)
            {
                isProcessing = proc;
            }

            if (isProcessing) return false;
            
            if (!hover) return false;

            // A null or non-string parameter becomes empty, which matches no action and so gives
            // false.
            var act = parameter as string ?? string.Empty;

            if (act.Equals("Switch", StringComparison.OrdinalIgnoreCase))
            {
                return SwitchSections.Contains(sectionKey);
            }

            if (act.Equals("Delete", StringComparison.OrdinalIgnoreCase))
            {
                return sectionKey == "custom_sections";
            }
            return false;
        }

        /// <summary>
        /// Uses the default string comparer, so keys must match exactly, with case; "Overview"
        /// would not match.
        /// </summary>
        private static readonly HashSet<string> SwitchSections = new()
        {
            "overview",
            "outline",
            "insights",
            "action_items"
        };
    }
}

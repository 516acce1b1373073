/*
 * Keeps a section title visible unless the show flag is true and the key is the custom sections
 * key; short or mistyped input also leaves the title visible.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Data.Converters;

namespace AlbeMex.Converters.Overlays.PopupTemplateEditorView
{
    public class SectionTitleMultiConverter : IMultiValueConverter
    {
        public object Convert(IList<object?> values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Count < 2)
            {
                return true;
            }

            if (values[0] is string key && values[1] is bool show)
            {
                return !show || key != "custom_sections";
            }

            return true;
        }
    }
}

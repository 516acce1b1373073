/*
 * Colors a template entry with the theme's primary color when it is the selected one, and with a
 * dark gray otherwise, reading both colors from the app-wide settings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Data.Converters;
using AlbeMex.Models;

namespace AlbeMex.Converters.Overlays.PopupTemplateEditorView
{
    public class TemplateSelectedToColorConverter : IMultiValueConverter
    {
        public object Convert(IList<object?> values, Type targetType, object parameter, CultureInfo culture)
        {
            var type = values[0] as TemplateType?;
            var idL = values[1] as int?;
            var idR = values[2] as int?;
            var selType = values[3] as TemplateType?;
        
            // Selection needs both the type and the id to match. The as casts turn values of any
            // other type into null, and two nulls compare equal. For example, type A with ids 5
            // and 5 and selected type A gives the primary color.
            return type == selType && idL == idR
                ? App.AppSettings.ThemeColor?.PrimaryMain
                : App.AppSettings.ThemeColor?.GrayDarkTwo;
        }

        public object? ConvertBack(IList<object?> values, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

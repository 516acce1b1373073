/*
 * Chooses which favorite or delete action a template row shows from its hover and favorite flags.
 * The converter parameter names the action being asked about, and missing or non-bool inputs hide
 * every action.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace AlbeMex.Converters.Overlays.PopupTemplateEditorView
{
    public class TemplateActionVisibilityConverter : IMultiValueConverter
    {
        public object Convert(IList<object?> values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Count < 2 || values[0] is not bool hover || values[1] is not bool isFav)
            {
                return false;
            }

            var action = parameter as string ?? string.Empty;

            // While hovered, a non-favorite offers Delete and a favorite offers RemoveFavorite, so
            // only one of the two is visible at a time.
            if (hover)
            {
                if (action.Equals("Delete", StringComparison.OrdinalIgnoreCase))
                {
                    return !isFav;
                }

                if (action.Equals("RemoveFavorite", StringComparison.OrdinalIgnoreCase))
                {
                    return isFav;
                }

                return false;
            }

            // Without hover only AddFavorite shows, whatever the favorite flag holds.
            if (action.Equals("AddFavorite", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }
    }
}

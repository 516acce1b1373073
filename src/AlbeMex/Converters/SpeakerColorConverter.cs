/*
 * Picks the brush for a speaker from two bound values, a name and a colour index. A null or
 * "Unknown" name gets the theme's disabled colour, and a parseable in-range index picks from the
 * shared palette.
 */
using Avalonia.Data.Converters;
using Avalonia.Media;
using AlbeMex.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace AlbeMex.Converters;

internal class SpeakerColorConverter : IMultiValueConverter
{
    public object Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
    {
        var brushes = ColorPaletteCreator.UniqueBrushes;
        if (values.Count == 2)
        {
            var speakerName = values[0];
            if (speakerName == null || speakerName.ToString() == "Unknown") return App.AppSettings.ThemeColor.DisabledMain; // display unknown speaker as grey
            else if (int.TryParse(values[1]?.ToString(), out var colorIndex) && colorIndex >= 0 && colorIndex < brushes.Count) return brushes[colorIndex];
        }
        // Used for an out-of-range or unparseable index and for any value count other than two;
        // for example, an index of -1 or "abc" gets the palette's last brush.
        return brushes[brushes.Count - 1];
    }
}

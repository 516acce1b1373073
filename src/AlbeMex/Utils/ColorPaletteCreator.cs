using System.Collections.Generic;
using System.Linq;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace AlbeMex.Utils;

/// <summary>
/// The speakers' colours; the last one is for a speaker without a colour index.
/// </summary>
public static class ColorPaletteCreator
{
    /// <summary>
    /// Built once and shared, since the brushes are immutable.
    /// </summary>
    public static IReadOnlyList<IBrush> UniqueBrushes { get; } = new[]
    {
        "#2F6FED", "#E5484D", "#30A46C", "#F76808", "#8E4EC6", "#0091FF", "#D6409F", "#AD7F58",
        "#12A594", "#FFB224", "#5B5BD6", "#978365", "#8D8D8D",
    }.Select(color => (IBrush)new ImmutableSolidColorBrush(Color.Parse(color))).ToList();
}

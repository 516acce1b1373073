/*
 * Pairs display text with an optional link target.
 */
using System;

namespace AlbeMex.ViewModels.Overlays;

public class LinkText
{
    public string Text { get; set; } = string.Empty;
    public Uri? Link { get; set; }
}

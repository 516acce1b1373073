/*
 * Avalonia user control whose constructor only loads its markup-defined content.
 */
using Avalonia.Controls;

namespace AlbeMex.Views.Overlays;

public partial class PopupView : UserControl
{
    public PopupView()
    {
        // Must run before any named child controls are accessed.
        InitializeComponent();
    }
}

/*
 * Avalonia user control whose constructor loads its XAML-defined layout.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace AlbeMex.Views.Overlays;

public partial class PopupErrorView : UserControl
{
    public PopupErrorView()
    {
        // Named child controls from the markup exist only after this call.
        InitializeComponent();
    }
}

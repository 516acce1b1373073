/*
 * Avalonia user control code-behind; the constructor only loads its markup.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace AlbeMex.Views.Overlays;

public partial class PopupCommonWarningView : UserControl
{
    public PopupCommonWarningView()
    {
        // Builds the visual tree declared in the matching AXAML file.
        InitializeComponent();
    }
}

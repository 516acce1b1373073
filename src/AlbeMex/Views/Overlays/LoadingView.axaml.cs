/*
 * Code-behind for an Avalonia user control that only loads its markup.
 */
using Avalonia.Controls;

namespace AlbeMex.Views.Overlays;

public partial class LoadingView : UserControl
{
    public LoadingView()
    {
        // Builds the content from the paired markup; without it the control stays empty.
        InitializeComponent();
    }
}

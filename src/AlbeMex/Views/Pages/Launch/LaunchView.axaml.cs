/*
 * Code-behind for the launch view; its constructor only loads the layout.
 */
using Avalonia.Controls;

namespace AlbeMex.Views.Pages.Launch;

public partial class LaunchView : UserControl
{
    public LaunchView()
    {
        InitializeComponent();
    }
}

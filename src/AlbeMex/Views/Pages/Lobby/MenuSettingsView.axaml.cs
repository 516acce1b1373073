/*
 * Code-behind for an Avalonia user control whose layout comes from XAML.
 */
using Avalonia.Controls;
using Avalonia.Input;

namespace AlbeMex.Views.Pages.Lobby;

public partial class MenuSettingsView : UserControl
{
    public MenuSettingsView()
    {
        // Builds the control tree from markup before anything accesses its children.
        InitializeComponent();
    }
}

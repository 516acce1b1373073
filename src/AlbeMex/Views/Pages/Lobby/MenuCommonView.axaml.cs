/*
 * Avalonia user control code-behind with no logic beyond loading its markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using AlbeMex.ViewModels.Pages.Lobby;

namespace AlbeMex.Views.Pages.Lobby;

public partial class MenuCommonView : UserControl
{
    public MenuCommonView()
    {
        // Builds the controls declared in the paired AXAML file for this instance.
        this.InitializeComponent();
    }
}

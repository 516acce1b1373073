/*
 * Backs an Avalonia user control that builds its XAML-defined content when constructed.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace AlbeMex.Views.Pages.Lobby;

public partial class TabHomeView : UserControl
{
    public TabHomeView()
    {
        InitializeComponent();
    }
}

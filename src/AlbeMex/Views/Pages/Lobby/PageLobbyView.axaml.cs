using Avalonia.Controls;

namespace AlbeMex.Views.Pages.Lobby;

public partial class PageLobbyView : UserControl
{
    public PageLobbyView()
    {
        // Loads the XAML markup paired with this class.
        InitializeComponent();
    }
}

using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using AlbeMex.ViewModels.Pages.Lobby;

namespace AlbeMex.Views.Pages.Lobby;

public class MenuCommonView : UserControl
{
    public MenuCommonView()
    {
        this.InitializeComponent();
    }

    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
            AvaloniaXamlLoader.Load(this);
    }
}

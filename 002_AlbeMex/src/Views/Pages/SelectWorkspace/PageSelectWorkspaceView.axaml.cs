using Avalonia;
using Avalonia.Controls;
using AlbeMex.Stores;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using AlbeMex.ViewModels.Pages.SelectWorkspace;
using AlbeMex.Views.Dialog;

namespace AlbeMex.Views.Pages.SelectWorkspace;

public partial class PageSelectWorkspaceView : UserControl
{
    public PageSelectWorkspaceView()
    {
        InitializeComponent();
    }
}

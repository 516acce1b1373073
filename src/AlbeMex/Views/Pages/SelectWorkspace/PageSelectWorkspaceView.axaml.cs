/*
 * Code-behind for an Avalonia user control whose constructor loads the layout declared in its
 * markup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using AlbeMex.ViewModels.Pages.SelectWorkspace;

namespace AlbeMex.Views.Pages.SelectWorkspace;

public partial class PageSelectWorkspaceView : UserControl
{
    public PageSelectWorkspaceView()
    {
        // Must run first so the controls declared in markup exist before any code uses them.
        InitializeComponent();
    }
}

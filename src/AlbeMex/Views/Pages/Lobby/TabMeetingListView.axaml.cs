/*
 * Avalonia user control whose constructor only loads its XAML layout through InitializeComponent.
 */
using Avalonia.Controls;
using ReactiveUI;
using AlbeMex.ViewModels.Pages.Lobby;

namespace AlbeMex.Views.Pages.Lobby;

public partial class TabMeetingListView : UserControl
{
    public TabMeetingListView()
    {
        InitializeComponent();
    }
}

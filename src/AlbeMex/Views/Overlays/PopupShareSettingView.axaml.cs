/*
 * Code-behind for a share-settings popup: the two permission handlers hide the permission button's
 * flyout and set IsPublic on the bound view model, while the copy handler shows the clicked
 * button's flyout anchored to ViewPageButton.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using AlbeMex.ViewModels.Overlays;

namespace AlbeMex.Views.Overlays;

public partial class PopupShareSettingView : UserControl
{
    public PopupShareSettingView()
    {
        InitializeComponent();
    }
    
    private void PublicPermissionClick(object sender, RoutedEventArgs e)
    {
        PermissionChangeButton.Flyout?.Hide();
        // The cast throws unless DataContext is a PopupShareSettingViewModel.
        var vm = (PopupShareSettingViewModel)DataContext!;
        vm.IsPublic = true;
    }

    private void PrivatePermissionClick(object sender, RoutedEventArgs e)
    {
        PermissionChangeButton.Flyout?.Hide();
        var vm = (PopupShareSettingViewModel)DataContext!;
        vm.IsPublic = false;
    }

    private void CopyButtonClick(object sender, RoutedEventArgs e)
    {
        var button = (Button)sender;
        // The flyout belongs to the clicked button but is placed at ViewPageButton.
        button.Flyout?.ShowAt(ViewPageButton);
    }
}

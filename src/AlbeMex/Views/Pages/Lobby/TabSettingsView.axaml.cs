/*
 * Code-behind for a settings tab: a delete-picture click runs the view model's delete command,
 * then closes the change-picture button's flyout.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Controls;
using AlbeMex.ViewModels.Pages.Lobby;

namespace AlbeMex.Views.Pages.Lobby;

public partial class TabSettingsView : UserControl
{
    public TabSettingsView()
    {
        InitializeComponent();
    }

    private void DeletePictureButtonClick(object sender, RoutedEventArgs e)
    {
        // Throws if DataContext holds another type.
        var viewModel = (TabSettingsViewModel)DataContext!;
        viewModel.DeleteProfilePictureCommand.Execute(null);
        ChangePictureButton.Flyout?.Hide();
    }
}

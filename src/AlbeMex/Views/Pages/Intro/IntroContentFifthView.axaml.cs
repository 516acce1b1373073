/*
 * Code-behind for an intro page whose start handler opens the login page, then writes a true flag
 * through the local storage service.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using AlbeMex.Services;
using AlbeMex.ViewModels.Pages;
using Microsoft.Extensions.DependencyInjection;

namespace AlbeMex.Views.Pages.Intro;

public partial class IntroContentFifthView : UserControl
{
    public IntroContentFifthView()
    {
        InitializeComponent();
    }

    private void OnClickStart(object? sender, RoutedEventArgs e)
    {
        App.ServiceProvider.GetRequiredService<INavigationManager>().Navigate(PageName.Login);
        // Runs after navigation is requested; only the last argument has a value, all six before
        // it are null.
        App.ServiceProvider.GetRequiredService<ILocalStorageService>().SetData(null, null, null, null, null, null, true);
    }
}

/*
 * Shows or hides the installer download popup. Show builds the view model from the given link and
 * services plus the ExceptionHandler taken from the app's service provider, and Dismiss drops it.
 */
using AlbeMex.Services;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;

namespace AlbeMex.ViewModels.Overlays;

public class PopupDownloadInstallerViewManager : ViewModelBase
{
    private PopupDownloadInstallerViewModel? _viewModel;

    public PopupDownloadInstallerViewModel? ViewModel
    {
        get => _viewModel;
        set => this.RaiseAndSetIfChanged(ref _viewModel, value);
    }

    internal void Show(string downloadLink, IDownloadFileService downloadFileService, Utils.IProcessHelper processHelper)
    {
        ViewModel = new(downloadLink, downloadFileService, processHelper, App.ServiceProvider.GetRequiredService<Utils.ExceptionHandler>());
    }

    internal void Dismiss()
    {
        ViewModel = null;
    }
}

/*
 * Exposes the app version for an overlay, read once from the registered AppConfigModel when the
 * view model is built and prefixed with "v".
 */
using AlbeMex.Models;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;

namespace AlbeMex.ViewModels.Overlays;

public class AppVersionViewManager : ViewModelBase
{
    public AppVersionViewModel ViewModel { get; } = new();
}

public class AppVersionViewModel : ViewModelBase
{
    private bool _isVisible = true;
    public bool IsVisible
    {
        get => _isVisible;
        set => this.RaiseAndSetIfChanged(ref _isVisible, value);
    }

    public string VersionDescription { get; } =
        "v" + App.ServiceProvider.GetRequiredService<AppConfigModel>().AppVersion;
}

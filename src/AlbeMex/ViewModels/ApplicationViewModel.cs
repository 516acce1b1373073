/*
 * Backs the commands that show the main window and exit the application. Showing the window starts
 * a version check. If the check passes and the current page is the launch page, that page's focus
 * handler runs again. A refresh-token failure forces a logout. Other failures are sent to Sentry,
 * logged and retried after a short delay. When the retries run out, an error overlay is shown, and
 * its retry handler starts the check again from round zero.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using AlbeMex.Models;
using AlbeMex.Services;
using AlbeMex.Utils;
using AlbeMex.ViewModels.Overlays;
using AlbeMex.ViewModels.Pages;
using ReactiveUI;
using Sentry;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace AlbeMex.ViewModels;

public class ApplicationViewModel : ViewModelBase
{
    /// <summary>
    /// Counts retries after the first attempt, so with rounds 0 to 3 the check runs at most four
    /// times before the error overlay appears.
    /// </summary>
    private const int MaxRetryRound = 3;
    private const int MillisecondsDelayForRetry = 300;
    private readonly OverlayModel _overlay;
    private readonly IVersionChecker _versionChecker;
    private readonly INavigationManager _navigationManager;

    public ApplicationViewModel(IVersionChecker versionChecker,
        INavigationManager navigationManager,
        OverlayModel overlay)
    {
        _versionChecker = versionChecker;
        _navigationManager = navigationManager;
        _overlay = overlay;
        OpenCommand = ReactiveCommand.CreateFromTask(OpenMainWindowAsync);
        ExitCommand = ReactiveCommand.Create(ExitApplication);
    }

    public ICommand OpenCommand { get; }

    public ICommand ExitCommand { get; }

    private async Task OpenMainWindowAsync()
    {
        var window = MainWindowHelper.GetCurrentMainWindow();
        window?.Show();
        // Runs after Show, so the window is already visible while the check is awaited.
        await CheckVersionAndOnFocusLaunchIfNeedAsync();
    }

    private async Task CheckVersionAndOnFocusLaunchIfNeedAsync(int retryRound = 0)
    {
        try
        {
            // The page name is only compared when CheckAppVersionAsync returns true, and OnFocus
            // is skipped when the page has no view model.
            if (await _versionChecker.CheckAppVersionAsync() && _navigationManager.CurrentPage.Name == PageName.Launch)
            {
                _navigationManager.CurrentPage.ViewModel?.OnFocus();
            }
        }
        catch (Services.ApiService.RefreshTokenException e)
        {
            // Token refresh failures are not retried: they are recorded at Info level and the user
            // is logged out.
            SentrySdk.CaptureMessage(e.Message, SentryLevel.Info);
            await _navigationManager.ForceLogoutAsync();
        }
        catch (Exception exception)
        {
            // Wraps the original so the report carries the attempt, e.g. "retry round / max retry
            // round: 2 / 3" on the third try.
            var e = new Exception($"retry round / max retry round: {retryRound} / {MaxRetryRound}", exception);
            SentrySdk.CaptureException(e);
            App.Logger.PrintExceptionDetails(e);

            if (retryRound < MaxRetryRound)
            {
                await Task.Delay(MillisecondsDelayForRetry);
                await CheckVersionAndOnFocusLaunchIfNeedAsync(retryRound + 1);
                // The recursive call handles its own failure, so returning here stops this level
                // from also showing the error overlay.
                return;
            }

            // A retry from the overlay restarts at round zero, which gives another full set of
            // attempts.
            _overlay.ErrorViewManager.OnRetry += async () =>
            {
                await Task.Delay(1);
                await CheckVersionAndOnFocusLaunchIfNeedAsync();
            };
            _overlay.ErrorViewManager.Show(new AppException(exception.Message, ErrorCode.CheckAppVersionFail, exception));
        }
    }

    private void ExitApplication()
    {
        // Desktop lifetimes shut down through Avalonia; any other lifetime, or no current
        // application, ends the process with exit code 0.
        if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            desktop.Shutdown();
        }
        else
        {
            Environment.Exit(0);
        }
    }
}

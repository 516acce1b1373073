/*
 * Runs on the launch page. When the page gets focus, it checks the app version or, once the
 * version is verified, fetches all startup info, and it resets the router on success. Each path
 * runs on the thread pool and shows loading meanwhile. A token refresh failure logs the user out.
 * Other failures are retried, then the error overlay offers a manual retry.
 */
using AlbeMex.Models;
using AlbeMex.Services;
using AlbeMex.Services.ApiService;
using AlbeMex.Utils;
using AlbeMex.ViewModels.Overlays;
using Sentry;
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace AlbeMex.ViewModels.Pages.Launch;

public class LaunchViewModel : PageViewModelBase
{
    /// <summary>
    /// Three retries follow the first attempt: rounds 0 to 3 give four tries with three 300 ms
    /// waits, about 900 ms of delay in all.
    /// </summary>
    private const int MaxRetryRound = 3;
    private const int MillisecondsDelayForRetry = 300;
    private readonly INavigationManager _navigationManager;
    private readonly OverlayModel _overlay;
    private readonly IAuthService _authService;
    private readonly IVersionChecker _versionChecker;
    private readonly GlobalStateModel _globalState;

    public LaunchViewModel(
        INavigationManager navigationManager,
        OverlayModel overlay,
        IAuthService authService,
        IVersionChecker versionChecker,
        GlobalStateModel globalState
    )
    {
        _navigationManager = navigationManager;
        _overlay = overlay;
        _authService = authService;
        _versionChecker = versionChecker;
        _globalState = globalState;
    }

    public override void OnFocus()
    {
        // A version already marked verified in the shared global state skips the check and goes
        // straight to fetching info.
        if (_globalState.IsVersionVerified)
        {
            _ = Task.Run(() => FetchAllInfoAndResetRouterAsync());
        }
        else
        {
            _ = Task.Run(() => CheckAppVersionAndResetRouterIfVerifiedAsync());
        }
    }

    private async Task FetchAllInfoAndResetRouterAsync(int retryRound = 0)
    {
        try
        {
            _overlay.LoadingViewManager.ToggleDisplay(true);

            // The name of the installed UI culture, such as "en-US", is passed along.
            await _authService.FetchAllInfoAsync(CultureInfo.InstalledUICulture.Name);
            Reset();

            _overlay.LoadingViewManager.ToggleDisplay(false);
        }
        catch (RefreshTokenException ex)
        {
            // Loading is hidden on every exit path, so the overlay never stays up after a failure.
            _overlay.LoadingViewManager.ToggleDisplay(false);
            SentrySdk.CaptureMessage(ex.Message);
            await _navigationManager.ForceLogoutAsync();
            return;
        }
        catch (Exception ex)
        {
            _overlay.LoadingViewManager.ToggleDisplay(false);
            // The round is recorded so logs show how far the retries had gone, e.g. "retry round /
            // max retry round: 2 / 3".
            var exp = new Exception($"retry round / max retry round: {retryRound} / {MaxRetryRound}", ex);
            SentrySdk.CaptureException(exp);
            App.Logger.PrintExceptionDetails(exp);

            // Retry task after delay
            if (retryRound < MaxRetryRound)
            {
                await Task.Delay(MillisecondsDelayForRetry);
                await FetchAllInfoAndResetRouterAsync(retryRound + 1);
            }
            else
            {
                // The manual retry starts from the default round 0, so it gets a fresh four
                // attempts. The 1 ms delay lets the error view dismiss before the retry begins.
                _overlay.ErrorViewManager.OnRetry += async () =>
                {
                    await Task.Delay(1);
                    await FetchAllInfoAndResetRouterAsync();
                };

                _overlay.ErrorViewManager.Show(new AppException(ex.Message, ErrorCode.FetchAllInfoFail, ex));
            }
        }
    }

    private async Task CheckAppVersionAndResetRouterIfVerifiedAsync(int retryRound = 0)
    {
        // Popups are closed first, so none stays over the launch page during the check or a retry.
        _overlay.PopupViewManager.ForceDismiss();

        try
        {
            _overlay.LoadingViewManager.ToggleDisplay(true);

            // Version checking
            var isAppVersionVerified = await _versionChecker.CheckAppVersionAsync();
            // The result is stored even when false, so the next focus repeats the check instead of
            // fetching info.
            _globalState.IsVersionVerified = isAppVersionVerified;
            if (isAppVersionVerified)
            {
                // When the check returns false, the router is left as it is and only the loading
                // overlay is hidden.
                Reset();
            }
            _overlay.LoadingViewManager.ToggleDisplay(false);
        }
        catch (RefreshTokenException ex)
        {
            _overlay.LoadingViewManager.ToggleDisplay(false);
            SentrySdk.CaptureMessage(ex.Message);
            await _navigationManager.ForceLogoutAsync();
            return;
        }
        catch (Exception ex)
        {
            _overlay.LoadingViewManager.ToggleDisplay(false);
            var exp = new Exception($"retry round / max retry round: {retryRound} / {MaxRetryRound}", ex);
            SentrySdk.CaptureException(exp);
            App.Logger.PrintExceptionDetails(exp);

            // Retry task after delay
            if (retryRound < MaxRetryRound)
            {
                await Task.Delay(MillisecondsDelayForRetry);
                await CheckAppVersionAndResetRouterIfVerifiedAsync(retryRound + 1);
            }
            else
            {
                _overlay.ErrorViewManager.OnRetry += async () =>
                {
                    await Task.Delay(1);
                    await CheckAppVersionAndResetRouterIfVerifiedAsync();
                };

                _overlay.ErrorViewManager.Show(new AppException(ex.Message, ErrorCode.CheckAppVersionFail, ex));
            }
        }
    }

    private void Reset()
    {
        // Both success paths pass through here.
        _navigationManager.ResetRouterAndOnFocus();
    }
}

/*
 * Finds and works with the desktop main window on the UI thread. Opening shows the window if
 * hidden, restores it if minimized, brings it to the front, then checks the app version and
 * refreshes the launch page when the check passes. A failed version check retries itself a bounded
 * number of times before giving the user an error view with a manual retry. Other members expose
 * the window's clipboard and storage provider and clamp a window's size to its screen.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input.Platform;
using Avalonia.Layout;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using AlbeMex.Models;
using AlbeMex.Services;
using AlbeMex.Services.ApiService;
using AlbeMex.ViewModels.Overlays;
using Microsoft.Extensions.DependencyInjection;
using Sentry;

namespace AlbeMex.Utils;

internal static class MainWindowHelper
{
    private const int MaxRetryRound = 3;
    private const int MillisecondsDelayForRetry = 300;

    /// <summary>
    /// Returns null when the app is not running with a classic desktop lifetime or has no main
    /// window yet.
    /// </summary>
    public static Window? GetCurrentMainWindow()
    {
        return (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)
            ?.MainWindow;
    }

    public static void OpenMainWindowInUIThread()
    {
        // Callers include the pipe listener and device timer threads, so all window work is posted
        // to the UI thread.
        Dispatcher.UIThread.InvokeAsync(async () =>
        {
            Window? mainWindow = GetCurrentMainWindow();
            if (mainWindow != null)
            {
                try
                {
                    if (!mainWindow.IsVisible)
                    {
                        mainWindow.Show();
                    }

                    if (mainWindow.WindowState == WindowState.Minimized)
                    {
                        mainWindow.WindowState = WindowState.Normal;
                    }
                }
                catch (InvalidOperationException e)
                {
                    SentrySdk.CaptureException(e);
                    App.Logger.PrintExceptionDetails(e);
                }

                // Making the window topmost only around Activate raises it above other windows
                // without leaving it pinned on top.
                mainWindow.Topmost = true;
                mainWindow.Activate();
                mainWindow.Topmost = false;

                await CheckVersionAndOnFocusLaunchIfNeedAsync();
            }
            else
            {
                SentrySdk.CaptureMessage("fail to open main window by another process", SentryLevel.Warning);
            }
        });
    }

    private static async Task CheckVersionAndOnFocusLaunchIfNeedAsync(int retryRound = 0)
    {
        INavigationManager navigationManager = App.ServiceProvider.GetRequiredService<INavigationManager>();
        try
        {
            var versionChecker = App.ServiceProvider.GetRequiredService<IVersionChecker>();
            if (await versionChecker.CheckAppVersionAsync() &&
                navigationManager.CurrentPage.Name == ViewModels.Pages.PageName.Launch)
            {
                navigationManager.CurrentPage.ViewModel?.OnFocus();
            }
        }
        catch (RefreshTokenException e)
        {
            SentrySdk.CaptureMessage(e.Message, SentryLevel.Warning);
            // A refresh-token failure is not retried; it ends the session instead.
            await navigationManager.ForceLogoutAsync();
        }
        catch (Exception e)
        {
            // Rounds 0 to 3 give up to four attempts 300 ms apart; after the last, the error
            // view's retry starts again at round 0.
            var exception = new Exception($"retry round / max retry round: {retryRound} / {MaxRetryRound}", e);
            SentrySdk.CaptureException(exception);
            App.Logger.PrintExceptionDetails(exception);

            if (retryRound < MaxRetryRound)
            {
                await Task.Delay(MillisecondsDelayForRetry);
                await CheckVersionAndOnFocusLaunchIfNeedAsync(retryRound + 1);
            }
            else
            {
                var errorViewManager = App.ServiceProvider.GetRequiredService<OverlayModel>().ErrorViewManager;
                errorViewManager.OnRetry += async () =>
                {
                    await Task.Delay(1);
                    await CheckVersionAndOnFocusLaunchIfNeedAsync();
                };
                errorViewManager.Show(new AppException(e.Message, ErrorCode.CheckAppVersionFail, e));
            }
        }
    }

    internal static void HideMainWindowInUIThread()
    {
        Dispatcher.UIThread.InvokeAsync(() =>
        {
            Window? mainWindow = GetCurrentMainWindow();
            if (mainWindow != null)
            {
                mainWindow.Hide();
            }
            else
            {
                SentrySdk.CaptureMessage("fail to hide main window", SentryLevel.Warning);
            }
        });
    }

    internal static IClipboard GetClipboard()
    {
        // Requires an existing main window, which GetCurrentMainWindow returns as null otherwise;
        // the same holds for GetStorageProvider.
        return GetCurrentMainWindow().Clipboard;
    }

    internal static IStorageProvider GetStorageProvider()
    {
        return GetCurrentMainWindow().StorageProvider;
    }

    public static void SetWindowSizeSafe(Window window, double targetWidth, double targetHeight)
    {
        // The working area is in physical pixels, so dividing by the screen's scaling gives
        // device-independent units: at 2560 px and scaling 2.0 the limit is 1280, so a 1440 target
        // width becomes 1280.
        var screen = window.Screens.ScreenFromVisual(window);

        if (screen != null)
        {
            PixelRect workingArea = screen.WorkingArea;

            double scaling = screen.Scaling;
            window.Width = Math.Min(targetWidth, workingArea.Width / scaling);
            window.Height = Math.Min(targetHeight, workingArea.Height / scaling);
        }
        else
        {
            // When no screen is found for the window, the targets are applied unclamped.
            window.Width = targetWidth;
            window.Height = targetHeight;
        }
    }
}

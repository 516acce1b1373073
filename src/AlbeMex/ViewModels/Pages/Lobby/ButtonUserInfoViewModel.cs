/*
 * Handles the lobby user-info button's actions: logging out, opening the configured
 * workspace-creation link, and switching between the personal studio (an empty alias) and a named
 * workspace. Both switch commands go through ResetWorkspaceAliasAndRouterAsync. It writes the new
 * alias to local storage, then refetches all user info, then resets the router. If that fails, the
 * earlier alias is put back and the error view offers a retry with the same alias. A refresh-token
 * failure instead forces a logout.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using AlbeMex.Models;
using AlbeMex.Services;
using AlbeMex.Services.ApiService;
using AlbeMex.Utils;
using AlbeMex.ViewModels.Overlays;
using Sentry;

namespace AlbeMex.ViewModels.Pages.Lobby;

public class ButtonUserInfoViewModel : PageViewModelBase
{
    private readonly ErrorViewManager _errorViewManager;
    private readonly IAuthService _authService;
    private readonly ILocalStorageService _localStorageService;
    private readonly INavigationManager _navigationManager;

    public ButtonUserInfoViewModel(
        PageLobbyViewModel parentModel,
        INavigationManager navigationManager,
        IProcessHelper processHelper,
        ILocalStorageService localStorageService,
        IAuthService authService,
        ErrorViewManager errorViewManager)
    {
        ParentModel = parentModel;
        _navigationManager = navigationManager;
        _localStorageService = localStorageService;
        _authService = authService;
        _errorViewManager = errorViewManager;

        ClickLogoutCommand = ReactiveUI.ReactiveCommand.CreateFromTask(navigationManager.LogoutAsync);
        CreateWorkspaceCommand = ReactiveUI.ReactiveCommand.Create(() =>
        {
            processHelper.OpenLink(App.AppSettings.CreateWorkspaceLink);
        });
        ClickPersonalStudioCommand = ReactiveUI.ReactiveCommand.CreateFromTask(async () =>
        {
            await ResetWorkspaceAliasAndRouterAsync(string.Empty);
        });
        ClickWorkspaceCommand = ReactiveUI.ReactiveCommand.CreateFromTask<string>(ResetWorkspaceAliasAndRouterAsync);
    }

    public PageLobbyViewModel ParentModel { get; }

    public System.Windows.Input.ICommand ClickLogoutCommand { get; }

    public System.Windows.Input.ICommand CreateWorkspaceCommand { get; }

    public System.Windows.Input.ICommand ClickPersonalStudioCommand { get; }

    public System.Windows.Input.ICommand ClickWorkspaceCommand { get; }

    private async Task ResetWorkspaceAliasAndRouterAsync(string workspaceAlias)
    {
        // Captured before the try so the general catch can roll storage back to it.
        var previousAlias = _localStorageService.Data.WorkspaceAlias;
        try
        {
            // Selecting the alias that is already stored does nothing: no storage write, no fetch
            // and no router reset.
            if (_localStorageService.Data.WorkspaceAlias != workspaceAlias)
            {
                _localStorageService.SetData(workspaceAlias: workspaceAlias);
                // Passes the installed UI culture's name, for example "en-US".
                await _authService.FetchAllInfoAsync(CultureInfo.InstalledUICulture.Name);
                // Runs only after the fetch succeeds, so a failed fetch leaves navigation
                // untouched.
                _navigationManager.ResetRouterAndOnFocus();
            }
        }
        catch (RefreshTokenException e)
        {
            // This catch must stay above the general one, which would otherwise swallow it. It
            // logs at Info level and ends the session without offering a retry, and it leaves the
            // new alias in storage.
            SentrySdk.CaptureMessage(e.Message, SentryLevel.Info);
            await _navigationManager.ForceLogoutAsync();
        }
        catch (Exception e)
        {
            _localStorageService.SetData(workspaceAlias: previousAlias);
            var extra = $"workspace alias: {workspaceAlias}";
            // The alias becomes the outer message and the original error is kept as the inner
            // exception.
            var fullException = new Exception(message: extra, e);
            SentrySdk.CaptureException(fullException);
            App.Logger.PrintExceptionDetails(fullException);
            // Because storage was rolled back at the catch's start, a retry sees a different alias
            // at the equality check and repeats the full switch. For example, with "a" stored, a
            // failed switch to "b" restores "a", and the retry tries "b" again.
            _errorViewManager.OnRetry += async () =>
            {
                await Task.Delay(1);
                await ResetWorkspaceAliasAndRouterAsync(workspaceAlias);
            };
            _errorViewManager.Show(new AppException(e.Message + ". " + extra, ErrorCode.FetchAllInfoFail));
        }
    }
}

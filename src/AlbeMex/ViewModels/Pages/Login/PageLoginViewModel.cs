/*
 * Drives the login page, where one command opens the configured login link and another signs in
 * with a fixed test account. LoginTestAccountAsync wraps LoginAsync with the loading overlay and
 * error handling. LoginAsync calls the login service, clears the stored workspace alias and passes
 * both tokens to the navigation manager. A refresh-token failure forces a logout. Any other
 * failure shows the error view with a retry that reruns the whole test login.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using AlbeMex.Models;
using AlbeMex.Models.RequestModels;
using AlbeMex.Services;
using AlbeMex.Services.ApiService;
using AlbeMex.Utils;
using AlbeMex.ViewModels.Overlays;
using ReactiveUI;
using Sentry;

namespace AlbeMex.ViewModels.Pages.Login;

public class PageLoginViewModel : PageViewModelBase
{
    private readonly OverlayModel _overlay;
    private readonly ILocalStorageService _localStorageService;
    private readonly IValvaTorpiService _valvaTorpiService;
    private readonly INavigationManager _navigationManager;

    private bool _isVisibleFastLogin;
    private string _errorHint = string.Empty;

    public PageLoginViewModel(
        INavigationManager navigationManager,
        OverlayModel overlay,
        IProcessHelper processHelper,
        ILocalStorageService localStorageService,
        IValvaTorpiService valvaTorpiService,
        GlobalStateModel globalState)
    {
        _navigationManager = navigationManager;
        _overlay = overlay;
        _localStorageService = localStorageService;
        _valvaTorpiService = valvaTorpiService;
        ClickHyperlinkCommand = ReactiveUI.ReactiveCommand.Create(() => processHelper.OpenLink(App.AppSettings.LoginLink));
        LoginTestAccountCommand = ReactiveUI.ReactiveCommand.CreateFromTask(LoginTestAccountAsync);
        // The hint starts from the shared global state's ForceLogoutMessage.
        ErrorHint = globalState.ForceLogoutMessage;
    }

    public System.Windows.Input.ICommand ClickHyperlinkCommand { get; }

    public System.Windows.Input.ICommand LoginTestAccountCommand { get; }

    public string ErrorHint
    {
        get => _errorHint;
        set => this.RaiseAndSetIfChanged(ref _errorHint, value);
    }

    public bool IsVisibleFastLogin
    {
        get => _isVisibleFastLogin;
        set => this.RaiseAndSetIfChanged(ref _isVisibleFastLogin, value);
    }

    private async Task LoginTestAccountAsync()
    {
        try
        {
            // The overlay is shown before the call and hidden on each of the three exit paths. It
            // is hidden before a logout or the error view appears.
            _overlay.LoadingViewManager.ToggleDisplay(true);
            await LoginAsync("iamatest", "iamatest");
            _overlay.LoadingViewManager.ToggleDisplay(false);
        }
        catch (RefreshTokenException e)
        {
            _overlay.LoadingViewManager.ToggleDisplay(false);
            SentrySdk.CaptureMessage(e.Message, SentryLevel.Info);
            await _navigationManager.ForceLogoutAsync();
        }
        catch (Exception e)
        {
            _overlay.LoadingViewManager.ToggleDisplay(false);
            SentrySdk.CaptureException(e);
            App.Logger.PrintExceptionDetails(e);
            // The retry reruns the entire test login, overlay included.
            _overlay.ErrorViewManager.OnRetry += async () =>
            {
                await Task.Delay(1);
                await LoginTestAccountAsync();
            };
            // Tagged PageLoginFail, with the original exception kept as the inner one.
            _overlay.ErrorViewManager.Show(new AppException(e.Message, ErrorCode.PageLoginFail, e));
        }
    }

    private async Task LoginAsync(string username, string password)
    {
        // If this call throws, nothing below runs, so the stored alias and the navigation state
        // stay unchanged.
        var userLoginModel = await _valvaTorpiService.UserLoginAsync(new UserLoginRequestModel
        {
            Account = username,
            Password = password
        });
        // Stores the same empty alias that the lobby's personal-studio command selects.
        _localStorageService.SetData(workspaceAlias: "");
        // Only the arrival of each token is logged, never its value.
        App.Logger.Info("accessToken received");
        App.Logger.Info("refreshToken received");
        _navigationManager.Login(userLoginModel.AccessToken, userLoginModel.RefreshToken);
    }
}

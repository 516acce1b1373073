/*
 * Drives the account settings tab: editing the nickname and profile picture, redeeming a coupon
 * code, opening the pricing link, and switching to the change-password tab through a callback from
 * the parent. The last saved nickname and picture live in the shared GlobalStateModel. Each edit
 * is compared with those values to decide whether Save shows, and a successful save writes the new
 * values back there and to the parent lobby view model. Service dependencies are captured by the
 * command lambdas instead of being stored as fields. Failures go to Sentry and the log with an
 * error popup for the user, and token refresh failures force a logout.
 */
using System;
using AlbeMex.ViewModels.Overlays;
using AlbeMex.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Avalonia.Platform.Storage;
using AlbeMex.Assets;
using AlbeMex.Models.RequestModels;
using AlbeMex.Models.ResponseModels;
using AlbeMex.Services;
using AlbeMex.Services.ApiService;
using AlbeMex.Utils;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using ReactiveUI;
using Sentry;

namespace AlbeMex.ViewModels.Pages.Lobby;

public class TabSettingsViewModel : PageViewModelBase
{
    private readonly AppConfigModel _appConfig;
    private readonly ErrorViewManager _errorViewManager;
    private readonly GlobalStateModel _globalState;
    private readonly PopupViewManager _popupViewManager;
    private readonly ILocalStorageService _localStorageService;
    /// <summary>
    /// Extensions offered by the image picker; SelectImageAsync turns each one into a pattern such
    /// as "*.png".
    /// </summary>
    private readonly IEnumerable<string> _supportedExtensions = new[]
    {
        ".jpeg", ".png", ".jpg", ".tif", ".tiff"
    };

    private string _code = string.Empty;
    private string _languageText = string.Empty;
    private string _nickname = "nickname";
    private string? _profilePicture;
    /// <summary>
    /// Set while a redemption request is in flight, so repeated clicks are ignored until the
    /// finally block clears it.
    /// </summary>
    private bool _isExchanging;
    private bool _isVisibleSave;

    public TabSettingsViewModel(PageLobbyViewModel parentModel, PopupViewManager popupViewManager,
        IProcessHelper processHelper,
        ILocalStorageService localStorageService, IValvaTorpiService valvaTorpiService,
        GlobalStateModel globalState, ErrorViewManager errorViewManager, INavigationManager navigationManager,
        IFilesService filesService,
        PopupEditPictureViewManager popupEditPictureViewManager, AppConfigModel appConfig,
        Action setCurrentTabAsChangePassword)
    {
        _popupViewManager = popupViewManager;
        _localStorageService = localStorageService;
        _globalState = globalState;
        _errorViewManager = errorViewManager;
        _appConfig = appConfig;
        ParentModel = parentModel;
        
        ClickRedeemCommand = ReactiveCommand.CreateFromTask(() => CreateCouponReceiveAsync(valvaTorpiService, navigationManager));
        ClickSaveCommand = ReactiveCommand.CreateFromTask(() => ModifyUserInfoAsync(valvaTorpiService, navigationManager));
        ClickUpgradeCommand = ReactiveCommand.Create(()=>processHelper.OpenLink(App.AppSettings.PricingLink));
        DeleteProfilePictureCommand = ReactiveCommand.Create(ClearProfilePicture);
        SelectImageCommand = ReactiveCommand.Create(() => SelectImageAsync(filesService, popupEditPictureViewManager));
        ChangePasswordCommand = ReactiveCommand.Create(setCurrentTabAsChangePassword);
    }

    public PageLobbyViewModel ParentModel { get; }

    /// <summary>
    /// Setting the picture, including setting it to null, recomputes IsVisibleSave from the picture
    /// comparison alone.
    /// </summary>
    public string? ProfilePicture
    {
        get => _profilePicture;
        set
        {
            this.RaiseAndSetIfChanged(ref _profilePicture, value);
            IsVisibleSave = CanUpdateProfilePicture();
        }
    }

    public ICommand ClickRedeemCommand { get; }
    public ICommand ClickSaveCommand { get; }
    public ICommand ClickUpgradeCommand { get; }
    public ICommand DeleteProfilePictureCommand { get; }
    public ICommand SelectImageCommand { get; }
    public ICommand ChangePasswordCommand { get; }

    /// <summary>
    /// Setting the nickname recomputes IsVisibleSave from the nickname rule alone, so a blank or
    /// unchanged name hides Save.
    /// </summary>
    public string Nickname
    {
        get => _nickname;
        set
        {
            this.RaiseAndSetIfChanged(ref _nickname, value);
            IsVisibleSave = CanUpdateNickname();
        }
    }

    public string Code
    {
        get => _code;
        set => this.RaiseAndSetIfChanged(ref _code, value);
    }

    public bool IsVisibleSave
    {
        get => _isVisibleSave;
        set => this.RaiseAndSetIfChanged(ref _isVisibleSave, value);
    }

    public string LanguageText
    {
        get => _languageText;
        set => this.RaiseAndSetIfChanged(ref _languageText, value);
    }

    /// <summary>
    /// True only when Account is exactly an empty string; a null Account gives false.
    /// </summary>
    public bool LoginWithSSO => _globalState.Account == string.Empty;

    /// <summary>
    /// Saves the nickname first and then the picture, each only if it differs from global state, so
    /// a save with both changed makes up to two requests and a failure in the first stops the
    /// second. Successful parts update global state, which makes their CanUpdate check false
    /// afterwards.
    /// </summary>
    private async Task ModifyUserInfoAsync(IValvaTorpiService valvaTorpiService, INavigationManager navigationManager)
    {
        var language = _localStorageService.Data.Language;
        try
        {
            if (CanUpdateNickname())
            {
                await valvaTorpiService.ModifyUserInfoAsync(new UserInfoRequestModel
                {
                    Language = language,
                    Name = Nickname
                }, "me");

                _globalState.Nickname = Nickname;
                ParentModel.Nickname = Nickname;
            }

            if (CanUpdateProfilePicture())
            {
                // A null picture means the user cleared it, so the server image is deleted instead
                // of uploaded.
                if (ProfilePicture == null)
                {
                    await valvaTorpiService.DeleteUserInfoImageAsync("me");
                    ParentModel.ProfilePicture = null;
                }
                else
                {
                    await valvaTorpiService.ModifyUserInfoImageAsync(ProfilePicture, "me");
                    _globalState.ProfilePicture = ProfilePicture;
                    ParentModel.ProfilePicture = ProfilePicture;
                }
            }

            IsVisibleSave = false;
        }
        catch (RefreshTokenException exception)
        {
            SentrySdk.CaptureMessage(exception.Message);
            await navigationManager.ForceLogoutAsync();
        }
        catch (Exception exception)
        {
            // The wrapper carries the language and nickname, so the Sentry report and the error
            // view show what was being saved.
            var extra = $"language: {language}, name: {Nickname}";
            var ex = new Exception(extra, exception);
            SentrySdk.CaptureException(ex);
            App.Logger.PrintExceptionDetails(ex);
            // The retry handler runs the whole save again after a 1 ms delay; a nickname that was
            // already saved is skipped because it now matches global state.
            _errorViewManager.OnRetry += async () =>
            {
                await Task.Delay(1);
                await ModifyUserInfoAsync(valvaTorpiService, navigationManager);
            };
            _errorViewManager.Show(new AppException($"{exception.Message}. {extra}",
                ErrorCode.ModifyUserInfoFail, exception));
        }
    }

    /// <summary>
    /// Ignored while another redemption is running or when Code is empty.
    /// </summary>
    private async Task CreateCouponReceiveAsync(IValvaTorpiService valvaTorpiService, INavigationManager navigationManager)
    {
        App.Logger.Info($"OnClickRedeem isExchanging = {_isExchanging} | Code = {Code}");
        if (_isExchanging || string.IsNullOrEmpty(Code)) return;
        _isExchanging = true;

        try
        {
            PopupProperty popupProperty = new PopupProperty();
            popupProperty.Title = Resources.PopupCouponRedemptionSuccessTitle;

            // On success the popup shows the returned subscription days, the parent refreshes its
            // tabs and the code box is cleared. On failure Code is kept as entered.
            var couponReceiveModel = await valvaTorpiService.CreateCouponReceiveAsync(Code);
            
            popupProperty.Description = string.Format(Resources.PopupCouponRedemptionSuccessDescription, couponReceiveModel.SubscriptionDays);
            popupProperty.IsVisibleCancelButton = false;
            _popupViewManager.Show(popupProperty);
            
            // 刷新資料
            ParentModel.RefreshTabData();
            Code = "";
        }
        catch (RefreshTokenException ex)
        {
            SentrySdk.CaptureMessage(ex.Message);
            await navigationManager.ForceLogoutAsync();
        }
        catch (Exception ex)
        {
            var exception = new Exception($"coupon no: {Code}", ex);
            SentrySdk.CaptureException(exception);
            App.Logger.PrintExceptionDetails(exception);
            
            ResponseModel? responseModel = null;
            try
            {
                // The exception message is parsed as a JSON ResponseModel. If parsing throws,
                // responseModel stays null and the generic popup shows empty status, code and
                // message fields.
                responseModel = JsonConvert.DeserializeObject<ResponseModel>(ex.Message);
            }
            catch (JsonException)
            {
            }
            var errorCode = responseModel?.Error?.Code;
            
            var fullErrorDescription = $"[StatusCode = {responseModel?.Error?.StatusCode} | ErrorCode = {errorCode} | Message = {responseModel?.Error?.Message}]";
            var popup = new PopupProperty {
                Title = Resources.ErrorCouponRedemptionFailedTitle,
                Description = string.Format(Resources.ErrorUnknownWithCode, fullErrorDescription),
                IsVisibleCancelButton = false,
            };
            // Two error codes get their own resource text; any other code, or no code, keeps the
            // generic description built above.
            switch (errorCode)
            {
                case 824:
                    popup.Description = Resources.ErrorCouponRedemptionFailedReceiptLimit;
                    break;
                case 825:
                    popup.Description = Resources.ErrorCouponRedemptionFailedNotFound;
                    break;
            }
            _popupViewManager.Show(popup);
        }
        finally
        {
            _isExchanging = false;
        }
    }

    public void UpdateLanguageText()
    {
        // The language key from local storage is mapped to a display name by the app config and
        // inserted into the resource format.
        LanguageText = string.Format(Resources.TabSettingsSystemLanguage, _appConfig.ParseLanguageKeyToName(_localStorageService.Data.Language));
    }

    private bool CanUpdateNickname()
    {
        // Whitespace-only names are never sent: "  " gives false, and a name equal to the saved
        // one also gives false.
        return !string.IsNullOrWhiteSpace(Nickname) && Nickname != _globalState.Nickname;
    }

    private void ClearProfilePicture()
    {
        ProfilePicture = null;
    }

    private bool CanUpdateProfilePicture()
    {
        // Plain string comparison, so clearing a saved picture (null against a path) counts as a
        // change, while picking the same path again does not.
        return ProfilePicture != _globalState.ProfilePicture;
    }

    private async Task SelectImageAsync(IFilesService filesService, PopupEditPictureViewManager popupEditPictureViewManager)
    {
        // A null result ends the flow. Otherwise only the first selected file's path goes to the
        // edit popup, which receives SetProfilePicture as its callback.
        var results = await filesService.OpenFilesAsync(_supportedExtensions.Select(x => "*" + x).ToList(), false);
        if (results == null) return;
        popupEditPictureViewManager.Show(results[0].Path, filesService, SetProfilePicture);
    }

    private void SetProfilePicture(string path)
    {
        ProfilePicture = path;
    }
}

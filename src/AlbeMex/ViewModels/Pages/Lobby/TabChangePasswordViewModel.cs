/*
 * Backs the lobby tab where a signed-in user changes their password. Property setters validate
 * each field as it is typed, set a per-field error message and a 0 to 4 strength score, and those
 * messages decide whether the save command can run. Saving sends the old and new password to the
 * service. Success shows a popup whose only action logs out and opens the login link. A failure
 * forces a logout, shows an incorrect-password popup, or shows a retryable error view.
 */
using AlbeMex.Assets;
using AlbeMex.Models;
using AlbeMex.Models.RequestModels;
using AlbeMex.Models.ResponseModels;
using AlbeMex.Services;
using AlbeMex.Services.ApiService;
using AlbeMex.Utils;
using AlbeMex.ViewModels.Overlays;
using Newtonsoft.Json;
using ReactiveUI;
using Sentry;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using static AlbeMex.ViewModels.Overlays.ErrorViewManager;


namespace AlbeMex.ViewModels.Pages.Lobby;

public partial class TabChangePasswordViewModel : PageViewModelBase
{
    private readonly ErrorViewManager _errorViewManager;
    private readonly ExceptionHandler _exceptionHandler;
    private readonly PopupErrorViewManager _popupErrorViewManager;
    private readonly PopupViewManager _popupViewManager;
    private readonly IValvaTorpiService _valvaTorpiService;
    private readonly INavigationManager _navigationManager;
    private readonly IProcessHelper _processHelper;

    private bool _isNewPasswordValid = false;
    /// <summary>
    /// Stays 0 while the new password fails validation; otherwise CalculatePasswordStrength sets it
    /// to a value from 1 to 4.
    /// </summary>
    private uint _passwordStrength = 0;
    private string _confirmationOfNewPassword = string.Empty;
    private string _confirmationOfNewPasswordErrorMessage = string.Empty;
    private string _currentPassword = string.Empty;
    private string _currentPasswordErrorMessage = string.Empty;
    private string _newPassword = string.Empty;
    private string _newPasswordErrorMessage = string.Empty;

    public TabChangePasswordViewModel(
        Action setCurrentTabAsSettings,
        PopupViewManager popupViewManager,
        ExceptionHandler exceptionHandler,
        INavigationManager navigationManager,
        IProcessHelper processHelper,
        IValvaTorpiService valvaTorpiService,
        ErrorViewManager errorViewManager,
        PopupErrorViewManager popupErrorViewManager)
    {
        _popupViewManager = popupViewManager;
        _exceptionHandler = exceptionHandler;
        _navigationManager = navigationManager;
        _processHelper = processHelper;
        _valvaTorpiService = valvaTorpiService;
        _errorViewManager = errorViewManager;
        _popupErrorViewManager = popupErrorViewManager;

        // Back only invokes the callback supplied by the owner, so actually switching tabs is the
        // owner's job.
        BackToSettingsCommand = ReactiveCommand.Create(setCurrentTabAsSettings);
        // Save is enabled only while all three fields hold non-whitespace text and all three error
        // messages are empty. Because the setters fill those messages, a field that fails the
        // regex or a confirmation that differs keeps the button disabled.
        SaveChangeCommand = ReactiveCommand.CreateFromTask(
            ChangePasswordAsync,
            this.WhenAnyValue(
                x => x.CurrentPassword,
                x => x.NewPassword,
                x => x.ConfirmationOfNewPassword,
                x => x.CurrentPasswordErrorMessage,
                x => x.NewPasswordErrorMessage,
                x => x.ConfirmationOfNewPasswordErrorMessage,
                (cp, np, cnp, cpem, npem, cnpem) => !string.IsNullOrWhiteSpace(cp) && !string.IsNullOrWhiteSpace(np) && !string.IsNullOrWhiteSpace(cnp) &&
                    string.IsNullOrEmpty(cpem) && string.IsNullOrEmpty(npem) && string.IsNullOrEmpty(cnpem)));
    }

    public ICommand BackToSettingsCommand { get; }
    public ICommand SaveChangeCommand { get; }

    public string CurrentPassword
    {
        get => _currentPassword;
        set
        {
            this.RaiseAndSetIfChanged(ref _currentPassword, value);
            // The value is stored before it is validated, so the field still shows what was typed.
            // An empty value gets the required message, and anything outside ValidPasswordRegex
            // gets the rule message.
            if (value == string.Empty)
                CurrentPasswordErrorMessage = Resources.CommonFiledIsRequired;
            else if (ValidPasswordRegex().Match(value).Success)
                CurrentPasswordErrorMessage = string.Empty;
            else
                CurrentPasswordErrorMessage = Resources.TabChangePasswordRule;
        }
    }

    public string CurrentPasswordErrorMessage
    {
        get => _currentPasswordErrorMessage;
        set => this.RaiseAndSetIfChanged(ref _currentPasswordErrorMessage, value);
    }

    public string NewPassword
    {
        get => _newPassword;
        set
        {
            this.RaiseAndSetIfChanged(ref _newPassword, value);
            // IsNewPasswordValid follows the same three cases, and CalculatePasswordStrength below
            // reads it.
            if (value == string.Empty)
            {
                NewPasswordErrorMessage = Resources.CommonFiledIsRequired;
                IsNewPasswordValid = false;
            }
            else if (ValidPasswordRegex().Match(value).Success)
            {
                NewPasswordErrorMessage = string.Empty;
                IsNewPasswordValid = true;
            }
            else
            {
                NewPasswordErrorMessage = Resources.TabChangePasswordRule;
                IsNewPasswordValid = false;
            }

            // Changing the new password re-checks the confirmation only once the confirmation has
            // text, so the mismatch error does not appear before that field is filled.
            if (ConfirmationOfNewPassword != string.Empty && value != ConfirmationOfNewPassword)
                ConfirmationOfNewPasswordErrorMessage = Resources.TabChangePasswordNotMatch;
            else
                ConfirmationOfNewPasswordErrorMessage = string.Empty;

            // This must run after IsNewPasswordValid is updated above, because the score depends
            // on it.
            CalculatePasswordStrength();
        }
    }

    private void CalculatePasswordStrength()
    {
        // Example: "Abc123" is valid, so the score is 1, plus 1 for the digit, plus 1 for mixing
        // upper and lower case, giving 3. Only a password of exactly 12 characters gets the length
        // point, because the regex caps the length at 12.
        if (IsNewPasswordValid)
        {
            uint strength = 1;

            if (NewPassword.Length == 12)
                strength++;
            if (DigitRegex().IsMatch(NewPassword))
                strength++;
            if (NewPassword.Any(char.IsUpper))
                if (NewPassword.Any(char.IsLower))
                    strength++;

            PasswordStrength = strength;
        }
        else
        {
            PasswordStrength = 0;
        }
    }

    public bool IsNewPasswordValid
    {
        get => _isNewPasswordValid;
        set => this.RaiseAndSetIfChanged(ref _isNewPasswordValid, value);
    }

    public string NewPasswordErrorMessage
    {
        get => _newPasswordErrorMessage;
        set => this.RaiseAndSetIfChanged(ref _newPasswordErrorMessage, value);
    }

    public string ConfirmationOfNewPassword
    {
        get => _confirmationOfNewPassword;
        set
        {
            this.RaiseAndSetIfChanged(ref _confirmationOfNewPassword, value);
            // Unlike the NewPassword setter, this also compares an empty confirmation. Clearing it
            // while a new password exists shows the mismatch message.
            if (value != NewPassword)
                ConfirmationOfNewPasswordErrorMessage = Resources.TabChangePasswordNotMatch;
            else
                ConfirmationOfNewPasswordErrorMessage = string.Empty;
        }
    }

    public string ConfirmationOfNewPasswordErrorMessage
    {
        get => _confirmationOfNewPasswordErrorMessage;
        set => this.RaiseAndSetIfChanged(ref _confirmationOfNewPasswordErrorMessage, value);
    }

    public uint PasswordStrength
    {
        get => _passwordStrength;
        set => this.RaiseAndSetIfChanged(ref _passwordStrength, value);
    }

    /// <summary>
    /// Accepts 6 to 12 characters made only of letters A to Z in either case, digits, dot, hyphen
    /// and underscore. Both the current and the new password use it.
    /// </summary>
    [GeneratedRegex(@"^[A-Za-z\d.\-_]{6,12}$")]
    public static partial Regex ValidPasswordRegex();

    [GeneratedRegex(@"\d")]
    public static partial Regex DigitRegex();

    private async Task ChangePasswordAsync()
    {
        try
        {
            await _valvaTorpiService.ChangePasswordAsync(new ChangePasswordRequestModel
            {
                OldPassword = CurrentPassword,
                Password = NewPassword
            });

            ShowSuccessPopup();
        }
        catch (RefreshTokenException ex)
        {
            // An expired refresh token ends the session instead of showing an error.
            SentrySdk.CaptureMessage(ex.Message, SentryLevel.Info);
            await _navigationManager.ForceLogoutAsync();
        }
        catch (Exception ex)
        {
            // Other failures are wrapped with this page's error code and reported. The message is
            // then tried as a JSON ResponseModel; a parse failure is swallowed, so a non-JSON
            // message falls through to the generic error view.
            AppException exception = new AppException(ex.Message, ErrorCode.PageLobbyChangePasswordFail, ex);
            SentrySdk.CaptureException(exception);
            ResponseModel? responseModel = null;
            try { responseModel = JsonConvert.DeserializeObject<ResponseModel>(ex.Message); }
            catch { }
            // Server error code 107 is answered with the incorrect-password popup, which has no
            // retry.
            if (responseModel?.Error.Code == 107)
            {
                _popupErrorViewManager.Show(Resources.TabChangePasswordIncorrect);
                return;
            }
            // Retry from the error view reruns the whole request with the current field values.
            _errorViewManager.OnRetry += async () =>
            {
                await Task.Delay(1);
                await ChangePasswordAsync();
            };
            _errorViewManager.Show(exception);
        }
    }

    private void ShowSuccessPopup()
    {
        // The popup cannot be closed and has no cancel button, so confirming is the only way out.
        // Confirming logs out, opens the login link and dismisses the popup, and any failure goes
        // through the exception handler under PageLobbyLogoutFail.
        _popupViewManager.OnConfirm += async () =>
        {
            await _exceptionHandler.TryExecuteAsync(
                async () =>
                {
                    await _navigationManager.LogoutAsync();
                    _processHelper.OpenLink(App.AppSettings.LoginLink);
                    _popupViewManager.ForceDismiss();
                },
                ErrorCode.PageLobbyLogoutFail);
        };
        _popupViewManager.Show(
            new PopupProperty
            {
                ConfirmButtonTitle = Resources.PopupLoginAgain,
                Description = Resources.PopupChangePasswordSuccessDescription,
                HorizontalStretchConfirmButton = true,
                IsClosable = false,
                IsVisibleCancelButton = false,
                Title = Resources.PopupChangePasswordSuccessTitle
            });
    }
}

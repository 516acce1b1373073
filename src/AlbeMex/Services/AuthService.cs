/*
 * Tracks whether the user is signed in and loads their profile into the shared GlobalStateModel.
 * CheckIsAuth reads the tokens held by ILocalStorageService. FetchAllInfoAsync pulls user info,
 * account, quota and either personal or workspace details from IValvaTorpiService, and persists
 * the chosen language and uuid. CheckIsInfoReady turns true only after a finished fetch has left
 * the language, uuid and nickname non-empty.
 */
using System.Threading.Tasks;
using AlbeMex.Models;
using System;
using AlbeMex.Models.ResponseModels;
using AlbeMex.Services.ApiService;

namespace AlbeMex.Services;

public class AuthService : IAuthService
{
    private readonly IValvaTorpiService _valvaTorpiService;
    private readonly ILocalStorageService _localStorageService;
    private readonly GlobalStateModel _globalState;
    private readonly AppConfigModel _appConfig;


    public AuthService(IValvaTorpiService valvaTorpiService, ILocalStorageService localStorageService, GlobalStateModel globalState, AppConfigModel appConfig)
    {
        _valvaTorpiService = valvaTorpiService;
        _localStorageService = localStorageService;
        _globalState = globalState;
        _appConfig = appConfig;
    }

    /// <summary>
    /// Set to true only at the end of a completed FetchAllInfoAsync; if any awaited call throws, it
    /// keeps its previous value.
    /// </summary>
    public bool IsInit { get; set; }

    public bool CheckIsAuth()
    {
        var accessToken = _localStorageService.Data.AccessToken;
        var refreshToken = _localStorageService.Data.RefreshToken;

        // Both tokens must be non-empty; holding just one still counts as signed out.
        return !string.IsNullOrEmpty(accessToken) &&
               !string.IsNullOrEmpty(refreshToken);
    }

    public bool CheckIsInfoReady()
    {
        return IsInit && !string.IsNullOrEmpty(_localStorageService.Data.Language) && !string.IsNullOrEmpty(_localStorageService.Data.Uuid) && !string.IsNullOrEmpty(_globalState.Nickname);
    }

    public async Task FetchAllInfoAsync(string nameOfInstalledUICulture)
    {
        var userInfo = await _valvaTorpiService.GetUserInfoAsync("me");

        UpdateLanguageAndUuid(nameOfInstalledUICulture, userInfo.Language, userInfo.Uuid);

        var userModel = await _valvaTorpiService.GetUserAsync("me");
        _globalState.Email = userModel.Email;
        _globalState.Account = userModel.Account;

        var workspaceAlias = _localStorageService.Data.WorkspaceAlias;
        _globalState.Quota = await _valvaTorpiService.GetQuotaAsync(workspaceAlias);
        // An empty workspace alias selects the personal account: the nickname, picture and
        // subscription come from the user, and the workspace and feature toggles are cleared.
        if (workspaceAlias == string.Empty)
        {
            _globalState.Nickname = string.IsNullOrEmpty(userInfo.Name) ? "User Name" : userInfo.Name;
            _globalState.ProfilePicture = userInfo.Image;
            var userSubscription = await _valvaTorpiService.GetUserSubscriptionAsync("me");
            _globalState.UserLevel = userSubscription.Level;
            _globalState.ExpiredAt = userSubscription.ExpiredAt;
            _globalState.Workspace = null;
            _globalState.FeatureToggles = null;
        }
        else
        {
            var workspace = await _valvaTorpiService.GetWorkspaceAsync(workspaceAlias);
            _globalState.Workspace = workspace;
            _globalState.FeatureToggles = await _valvaTorpiService.GetWorkspaceFeatureTogglesAsync(workspaceAlias);
            // In a workspace the nickname is that workspace's member name instead of the user's
            // own name.
            _globalState.Nickname = workspace.MemberName;
        }

        IsInit = true;
    }

    private void UpdateLanguageAndUuid(string nameOfInstalledUICulture, string languageFromRemote, string uuid)
    {
        // Picks the first supported value in this order: the server's language, then the installed
        // UI culture name, then the first system language option. An unsupported server value with
        // a supported culture yields the culture.
        var language = _appConfig.IsSupportedLang(languageFromRemote)
            ? languageFromRemote
            : _appConfig.IsSupportedLang(nameOfInstalledUICulture)
                ? nameOfInstalledUICulture
                : _appConfig.SystemLanguageOptions[0].Key;

        _localStorageService.SetData(uuid: uuid, language: language);
    }
}

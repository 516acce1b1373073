/*
 * Owns the app's page routing: a list of PageObject instances, one per PageName, the current page,
 * and a back stack. ResetRouter rebuilds every page and picks a start page from the version check,
 * authentication and onboarding state. Navigate moves between pages by calling OnBlur, OnWillFocus
 * and OnFocus in order. The same class hosts flows that end in routing: gating the record popup,
 * opening a meeting review, login and logout, changing language, and handling an incoming URL with
 * tokens that leads either to workspace selection or to a direct launch. Page view models are
 * constructed with this manager and the shared services.
 */
using AlbeMex.Domain.Audio.Player;
using AlbeMex.Models;
using AlbeMex.Models.RequestModels;
using AlbeMex.Models.ResponseModels;
using AlbeMex.Services.ApiService;
using AlbeMex.Utils;
using AlbeMex.ViewModels;
using AlbeMex.ViewModels.Overlays;
using AlbeMex.ViewModels.Pages;
using AlbeMex.ViewModels.Pages.Intro;
using AlbeMex.ViewModels.Pages.Launch;
using AlbeMex.ViewModels.Pages.Login;
using AlbeMex.ViewModels.Pages.Lobby;
using AlbeMex.ViewModels.Pages.Record;
using AlbeMex.ViewModels.Pages.ReviewMeeting;
using AlbeMex.ViewModels.Pages.SelectWorkspace;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ReactiveUI;
using Sentry;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace AlbeMex.Services;

public class NavigationManager : ViewModelBase, INavigationManager
{
    private PageObject _currentPage;
    /// <summary>
    /// Back stack. Navigate pushes onto it when isStacked is set, GoBack pops from it, and
    /// ResetRoot and ResetRouter clear it.
    /// </summary>
    private readonly List<PageObject> _stackPages = new List<PageObject>();
    /// <summary>
    /// ResetRouter indexes this list by casting PageName to int, so the order pages are added in
    /// must match the enum's numeric values.
    /// </summary>
    private List<PageObject> _pages = new List<PageObject>();
    private readonly AppConfigModel _appConfig;
    private readonly GlobalStateModel _globalState;
    private readonly MeetingPostProcessor _meetingPostProcessor;
    private readonly OverlayModel _overlay;
    private readonly IAuthService _authService;
    private readonly IDownloadFileService _downloadFileService;
    private readonly ILocalStorageService _localStorageService;
    private readonly IValvaTorpiService _valvaTorpiService;
    private readonly IProcessHelper _processHelper;
    private readonly IVersionChecker _versionChecker;
    
    public NavigationManager(
        IValvaTorpiService valvaTorpiService,
        OverlayModel overlay,
        MeetingPostProcessor meetingPostProcessor,
        IDownloadFileService downloadFileService,
        IProcessHelper processHelper,
        ILocalStorageService localStorageService,
        IAuthService authService,
        IVersionChecker versionChecker,
        GlobalStateModel globalState,
        AppConfigModel appConfig
    )
    {
        _valvaTorpiService = valvaTorpiService;
        _overlay = overlay;
        _meetingPostProcessor = meetingPostProcessor;
        _downloadFileService = downloadFileService;
        _processHelper = processHelper;
        _localStorageService = localStorageService;
        _authService = authService;
        _versionChecker = versionChecker;
        _globalState = globalState;
        _appConfig = appConfig;
        // Builds the pages and sets CurrentPage, which Navigate dereferences, before any other
        // member is used.
        ResetRouter();
    }

    public PageObject CurrentPage
    {
        get => _currentPage;
        set => this.RaiseAndSetIfChanged(ref _currentPage, value);
    }

    public List<PageObject> Pages => _pages;

    public void GoBack()
    {
        App.Logger.Info("GoBack Start");
        var stackPagesAmount = _stackPages.Count;
        if (stackPagesAmount == 0)
            return;
        // The popped page is opened with isStacked false, so the page being left is not pushed
        // again and Navigate replaces it with a fresh instance.
        var backPage = _stackPages[stackPagesAmount - 1];
        _stackPages.RemoveAt(stackPagesAmount - 1);
        Navigate(backPage.Name, isStacked: false);
    }

    public void ResetRoot(PageName name)
    {
        // The target gets a new instance before navigation, then the stack is cleared so the
        // target becomes the root and GoBack has nothing to return to.
        RenewPageByName(name);
        Navigate(name);
        _stackPages.Clear();
    }

    public void NavigateRecordPage()
    {
        // A level-0 user with no workspace alias gets an upgrade popup whose confirm button opens
        // the pricing link. No further checks run.
        if (_globalState.UserLevel == 0 && _localStorageService.Data.WorkspaceAlias == string.Empty)
        {
            _overlay.PopupViewManager.OnConfirm += () =>
            {
                _processHelper.OpenLink(App.AppSettings.PricingLink);
            };

            _overlay.PopupViewManager.Show(new PopupProperty
            {
                ConfirmButtonTitle = Assets.Resources.PopupLevelTooLowConfirm,
                Description = Assets.Resources.PopupLevelTooLowDescription,
                IsVisibleCancelButton = false,
                Title = Assets.Resources.PopupLevelTooLowTitle,
            });

            return;
        }

        // A true result from the device check ends the method here without opening the record
        // popup.
        if (Domain.Audio.Device.AudioDevice.CheckDevice()) return;

        if (_globalState.Quota.QuotaSeconds <= 0)
        {
            OverlayHelpers.ShowPopupQuotaExhausted(_overlay.PopupViewManager, _processHelper);
            return;
        }

        // While a recovery upload runs, the popup's cancel action discards the cached meeting by
        // storing a new MeetingCacheModel and clears the upload flag.
        if (_globalState.IsUploadingForRecovery)
        {
            var property = new PopupProperty
            {
                Title = Assets.Resources.PopupUploadingLockTitle,
                Description = Assets.Resources.PopupUploadingLockDescription,
                CancelButtonTitle = Assets.Resources.PopupUploadingLockCancel,
            };

            _overlay.PopupViewManager.OnCancel += () =>
            {
                _localStorageService.SetData(currentMeetingInfo: new MeetingCacheModel());
                _globalState.IsUploadingForRecovery = false;
            };
                
            _overlay.PopupViewManager.Show(property);
            return;
        }
        
        // Every check passed. The record-minutes popup receives this manager so it can navigate
        // later.
        _overlay.PopupRecordMinutesViewManager.Show(this, _globalState, _appConfig);
    }

    public void NavigateReviewMeetingPage(IMeetingModel meeting)
    {
        // Only Finished meetings open. A Failed meeting shown in the lobby's meeting-list tab is
        // instead marked checked, and the list's option flag is set. Other statuses only log.
        if (meeting.Status is not Status.Finished)
        {
            if (meeting.Status is Status.Failed)
            {
                if (CurrentPage?.ViewModel is PageLobbyViewModel lobbyViewModel)
                {
                    if (lobbyViewModel.CurrentBody is TabMeetingListViewModel meetingListViewModel)
                    {
                        meeting.IsChecked = true;
                        meetingListViewModel.IsAnyOptionChecked = true;
                    }
                }
            }
            
            App.Logger.Error($"NavigateReviewMeetingPage failed status is not Finished. Status = {meeting.Status}");
            return;
        }

        App.Logger.Info($"NavigateReviewMeetingPage meeting id = {meeting.Id} |duration = {meeting.Duration}");

        // These values reach the review page through OnWillFocus.
        var routeParams = new JObject
        {
            ["meetingTitle"] = meeting.Name,
            ["duration"] = meeting.Duration,
            ["createDate"] = meeting.CreatedAt,
            ["meetingId"] = meeting.Id,
        };

        Navigate(PageName.ReviewMeeting, routeParams);
    }

    public async Task ForceLogoutAsync()
    {
        _globalState.ForceLogoutMessage = Assets.Resources.ErrorForceLogoutHint;
        await LogoutAsync();
    }

    public async Task LogoutAsync()
    {
        // The server logout is attempted only when a token exists. Its failure is reported but
        // does not stop the local logout.
        if (!string.IsNullOrEmpty(_localStorageService.Data.AccessToken))
        {
            try
            {
                await _valvaTorpiService.UserLogoutAsync();
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                App.Logger.PrintExceptionDetails(ex);
            }
        }

        _globalState.Nickname = "";
        _globalState.Account = "";
        _globalState.Email = "";
        _globalState.ProfilePicture = "";
        
        // Tokens are cleared and auth is marked uninitialized before the router is rebuilt, so the
        // start page is chosen from the logged-out state.
        _localStorageService.SetData(accessToken: string.Empty, refreshToken: string.Empty);
        _authService.IsInit = false;
        ResetRouterAndOnFocus();
    }

    public async Task ProcessReceivedUrlAsync(Uri uri)
    {
        App.Logger.Info("Received URL: " + uri.GetLeftPart(UriPartial.Path));
        
        // Tokens in the query override the stored ones. If either value ends up empty, the URL is
        // ignored.
        var queryParams = HttpUtility.ParseQueryString(uri.Query);
        (string accessToken, string refreshToken) = SetupSpecialParams(queryParams);
        if (string.IsNullOrEmpty(accessToken) || string.IsNullOrEmpty(refreshToken))
        {
            return;
        }

        try
        {
            var workspaces = await _valvaTorpiService.GetWorkspacesAsync();

            string uriPath = uri.AbsolutePath;
            // The URL path is matched against the PageName descriptions to pick the page to open
            // after login.
            var pageName = EnumUtils.GetEnumFromDescription<PageName>(uriPath);

            var eligibilities = await _valvaTorpiService.CheckoutEligibilitiesAsync();

            // With no workspaces and no right to create one, the alias is cleared and the page
            // launches directly.
            if (workspaces.Total == 0 && !eligibilities.ToCreateWorkspace)
            {
                App.Logger.Info($"PageName = {pageName}, Description = {uriPath}");

                _localStorageService.SetData(workspaceAlias: "");
                StartLaunchPage(pageName, accessToken, refreshToken);
            }

            else if (eligibilities.ToCreateWorkspace || 
                eligibilities.ToGetPersonalStudio ||
                workspaces.Total > 1)
            {
                // Member counts are filled in on the workspace models before they are serialized
                // into the route parameters.
                await AddMemberCountToWorkspaces(workspaces);
                // Tokens travel in the parameters. Navigate strips them only from the logged copy.
                JObject routeParams = new JObject
                {
                    ["Workspaces"] = JsonConvert.SerializeObject(workspaces.Data),
                    ["Email"] = (await _valvaTorpiService.GetUserAsync("me")).Email,
                    ["PageName"] = pageName.ToString(),
                    ["AccessToken"] = accessToken,
                    ["RefreshToken"] = refreshToken,
                    ["Eligibilities"] = JsonConvert.SerializeObject(eligibilities),
                };

                Navigate(PageName.SelectWorkspace, routeParams);
            }

            else
            {
                // With both flags false, this branch is reached only when Total is neither 0 nor
                // above 1. A null Data stores a null alias.
                _localStorageService.SetData(workspaceAlias: workspaces.Data?.First().WorkspaceAlias);
                StartLaunchPage(pageName, accessToken, refreshToken);
            }
        }
        catch (RefreshTokenException ex)
        {
            SentrySdk.CaptureMessage(ex.Message, SentryLevel.Info);
            await ForceLogoutAsync();
        }
        catch (Exception ex)
        {
            SentrySdk.CaptureException(ex);
            App.Logger.PrintExceptionDetails(ex);
        }
    }

    private (string accessToken, string refreshToken) SetupSpecialParams(NameValueCollection queryParams)
    {
        // Starts from the stored tokens. Each query value overwrites the local variable before its
        // emptiness check, so "accessToken=&refreshToken=x" stores x but returns an empty access
        // token, and the caller stops.
        string accessToken = _localStorageService.Data.AccessToken;
        string refreshToken = _localStorageService.Data.RefreshToken;
        
        foreach (var key in queryParams.AllKeys)
        {
            switch (key)
            {
                case "accessToken":
                    accessToken = queryParams.Get(key);
                    if (string.IsNullOrEmpty(accessToken))
                    {
                        continue;
                    }
                    _localStorageService.SetData(accessToken: accessToken);
                    break;

                case "refreshToken":
                    refreshToken = queryParams.Get(key);
                    if (string.IsNullOrEmpty(refreshToken))
                    {
                        continue;
                    }
                    _localStorageService.SetData(refreshToken: refreshToken);
                    break;

                default:
                    break;
            }
        }

        return (accessToken, refreshToken);
    }

    /// <summary>
    /// One request per workspace, awaited in sequence. Each model's MemberCount is set in place.
    /// </summary>
    private async Task AddMemberCountToWorkspaces(WorkspacesModel workspaces)
    {
        IEnumerable<WorkspaceModel>? data = workspaces.Data;
        if (data != null)
        {
            foreach (var workspace in data)
            {
                workspace.MemberCount = await _valvaTorpiService.GetWorkspaceMemberCountAsync(workspace.WorkspaceAlias);
            }
        }
    }

    public void StartLaunchPage(PageName pageName, string accessToken, string refreshToken)
    {
        // Login rebuilds the router and picks the start page; navigating further happens only for
        // a target other than Lobby.
        Login(accessToken, refreshToken);

        if (pageName != PageName.Lobby)
        {
            Navigate(pageName);
        }
    }

    public void Login(string accessToken, string refreshToken)
    {
        // Tokens are stored and auth is marked uninitialized before the reset, so routing sees the
        // logged-in state.
        _localStorageService.SetData(accessToken: accessToken);
        _localStorageService.SetData(refreshToken: refreshToken);
        _authService.IsInit = false;
        ResetRouterAndOnFocus();
        _globalState.ForceLogoutMessage = "";
    }

    public async Task SetLanguageAndResetRouterAsync(string language)
    {
        // An unsupported or unchanged language returns without any request.
        if (!_appConfig.IsSupportedLang(language))
        {
            return;
        }

        if (_localStorageService.Data.Language == language)
        {
            App.Logger.Info("Set language failed. <currentLang == language> case, language = " + language);
            return;
        }

        var newUser = new UserInfoRequestModel
        {
            Language = language,
            Name = _globalState.Nickname,
        };

        try
        {
            App.Logger.Info("Update language sync service start");
            // The server is updated first. The local language is saved and the pages are rebuilt
            // only after the update succeeds.
            await _valvaTorpiService.ModifyUserInfoAsync(newUser, "me");
            _localStorageService.SetData(language: language);
            ResetRouterAndOnFocus();
            App.Logger.Info("Update language sync service end");
        }
        catch (RefreshTokenException ex)
        {
            SentrySdk.CaptureMessage(ex.Message, SentryLevel.Info);
            await ForceLogoutAsync();
        }
        catch (Exception ex)
        {
            // The request body is attached to the wrapped exception so reports show what was sent.
            string newUserJsonAsParam = $"body: {JsonConvert.SerializeObject(newUser)}";

            // Wrapping system exception
            Exception newException = new Exception(newUserJsonAsParam, ex);
            SentrySdk.CaptureException(newException);
            App.Logger.PrintExceptionDetails(newException);

            // Retry re-runs the whole method. Task.Delay(1) yields before starting it.
            _overlay.ErrorViewManager.OnRetry += async () =>
            {
                await Task.Delay(1);
                await SetLanguageAndResetRouterAsync(language);
            };
            
            _overlay.ErrorViewManager.Show(new AppException(ex.Message + ". " + newUserJsonAsParam, ErrorCode.ModifyUserInfoFail, ex));
        }
    }

    public void ResetRouterAndOnFocus()
    {
        ResetRouter();
        // ResetRouter assigns CurrentPage without focus callbacks, so the new page gets OnFocus
        // here.
        CurrentPage.OnFocus();
    }

    private void ResetRouter()
    {
        // Setup language
        var language = _localStorageService.Data.Language;
        // The culture is applied before pages are created, so the new view models read resources
        // in the stored language.
        if (_appConfig.IsSupportedLang(language))
        {
            App.Logger.Info("NavigationManager.ResetRouter setup language: " + language);
            Assets.Resources.Culture = new CultureInfo(language);
            Thread.CurrentThread.CurrentCulture = Assets.Resources.Culture;
            _appConfig.ResetLanguageOptions();
        }

        // ResetPages
        _stackPages.Clear();
        _pages.Clear();
        _pages.AddRange(new PageObject[]
        {
            CreatePageByName(PageName.Intro),
            CreatePageByName(PageName.Launch),
            CreatePageByName(PageName.Login),
            CreatePageByName(PageName.Lobby),
            CreatePageByName(PageName.Record),
            CreatePageByName(PageName.ReviewMeeting),
            CreatePageByName(PageName.SelectWorkspace),
        });

        // Routing
        bool isAuthed = _authService.CheckIsAuth();
        bool isInfoReady = _authService.CheckIsInfoReady();
        bool isVersionVerified = _globalState.IsVersionVerified;

        // Routing order: an unverified version goes to Launch whatever the auth state. An
        // authenticated user goes to Lobby if info is ready, otherwise Launch. An unauthenticated
        // user goes to Login if onboarding was skipped, otherwise Intro.
        if (!isVersionVerified)
        {
            CurrentPage = _pages[(int)PageName.Launch];
            return;
        }

        if (isAuthed)
        {
            if (isInfoReady)
            {
                CurrentPage = _pages[(int)PageName.Lobby];
                return;
            }
            CurrentPage = _pages[(int)PageName.Launch];
        }
        else
        {
            if (_localStorageService.Data.IsSkipOnboarding)
            {
                CurrentPage = _pages[(int)PageName.Login];
                return;
            }
            CurrentPage = _pages[(int)PageName.Intro];
        }
    }

    public void Navigate(PageName pageName, JObject? routeParams = null, bool isStacked = true)
    {
        App.Logger.Info($"NavigatePage name = {pageName}, isStacked = {isStacked}");
        if (routeParams is not null)
        {
            App.Logger.Info("[route params]");
            // The parameters are cloned so that removing the token keys does not change what the
            // page receives.
            var loggedParams = (JObject)routeParams.DeepClone();
            loggedParams.Remove("AccessToken");
            loggedParams.Remove("RefreshToken");
            App.Logger.Debug(loggedParams.ToString());
        }

        // Navigating to the current page is a no-op and pushes nothing onto the stack.
        if (pageName == CurrentPage.Name)
        {
            App.Logger.Info("Navigate failed, name == CurrentPage.Name");
            return;
        }

        // On stacked navigation the old instance is kept for GoBack. On unstacked navigation the
        // page being left is replaced with a fresh instance after OnBlur. The replacement is in
        // place, so the target index found above stays valid.
        if (isStacked)
            _stackPages.Add(CurrentPage);
        int index = _pages.FindIndex(x => x.Name == pageName);
        CurrentPage.OnBlur();
        if (!isStacked)
            RenewPageByName(CurrentPage.Name);
        var newPage = _pages[index];
        // The page receives its parameters before it becomes current, then is focused.
        newPage.OnWillFocus(routeParams);
        CurrentPage = newPage;
        CurrentPage.OnFocus();
    }

    private void RenewPageByName(PageName name)
    {
        // A name not in the list leaves the pages unchanged.
        int index = _pages.FindIndex(p => p.Name == name);
        if (index == -1)
            return;
        _pages[index] = CreatePageByName(name);
    }

    private PageObject CreatePageByName(PageName name)
    {
        // Resolved from the service provider on each page creation.
        var exceptionHandler = App.ServiceProvider.GetRequiredService<ExceptionHandler>();
        // The default arm builds the Lobby page, so Lobby and any name not listed above produce a
        // lobby page.
        var page = name switch
        {
            PageName.Launch => new PageObject
            {
                Name = PageName.Launch,
                ViewModel = new LaunchViewModel(this, _overlay, _authService, _versionChecker, _globalState),
            },

            PageName.Login => new PageObject
            {
                Name = PageName.Login,
                ViewModel = new PageLoginViewModel(this, _overlay, _processHelper, _localStorageService, _valvaTorpiService, _globalState),
            },

            PageName.Record => new PageObject
            {
                Name = PageName.Record,
                ViewModel = new PageRecordViewModel(this, _valvaTorpiService, _overlay, _meetingPostProcessor, _localStorageService, _globalState, exceptionHandler),
            },

            PageName.ReviewMeeting => new PageObject
            {
                Name = PageName.ReviewMeeting,
                ViewModel = new PageReviewMeetingViewModel(this, new TextFileLoader(), _valvaTorpiService, _downloadFileService, App.ServiceProvider.GetRequiredService<IAudioPlayer>(), _overlay, _processHelper, _localStorageService, exceptionHandler, _globalState, _appConfig),
            },

            PageName.Intro => new PageObject
            {
                Name = PageName.Intro,
                ViewModel = new PageIntroViewModel(this, _localStorageService),
            },

            PageName.SelectWorkspace => new PageObject
            {
                Name = PageName.SelectWorkspace,
                ViewModel = new PageSelectWorkspaceViewModel(this, _processHelper, _localStorageService),
            },

            _ => new PageObject
            {
                Name = PageName.Lobby,
                ViewModel = new PageLobbyViewModel(this, _valvaTorpiService, _overlay, _processHelper, _authService, _localStorageService, _globalState, _appConfig),
            },
        };

        return page;
    }
}

/*
 * Drives the lobby page. It picks which menu and body view model the page shows from the current
 * tab, fills user, plan and workspace details from the shared global state and the API, and polls
 * the meeting list in the background. Changing CurrentTab swaps the menu and body and calls
 * RefreshTabData, which does nothing until OnFocus has set the focus flag; after that it starts
 * the refreshes the tab needs. Meeting polling runs as one cancellable loop at a time behind a
 * semaphore, and it pushes results to the Home and MeetingList tabs on the UI thread only when a
 * signature of the data changes. Errors are reported to Sentry and retried after a delay, except a
 * RefreshTokenException, which forces a logout.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using System.Globalization;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ReactiveUI;
using Sentry;
using AlbeMex.Assets;
using AlbeMex.Models;
using AlbeMex.Models.RequestModels;
using AlbeMex.Models.ResponseModels;
using AlbeMex.Services;
using AlbeMex.Services.ApiService;
using AlbeMex.Utils;
using AlbeMex.ViewModels.Overlays;
using Flurl;
using System;
using System.Threading.Tasks;
using System.Threading;

namespace AlbeMex.ViewModels.Pages.Lobby;

/// <summary>
/// Acts as parent for the tab view models in TabContents; the Settings and ChangePassword tabs
/// switch between each other through callbacks that set CurrentTab on this instance.
/// </summary>
public class PageLobbyViewModel : PageViewModelBase
{
    private readonly AppConfigModel _appConfig;
    private readonly GlobalStateModel _globalState;
    private readonly OverlayModel _overlay;
    private readonly IAuthService _authService;
    private readonly ILocalStorageService _localStorageService;
    private readonly IValvaTorpiService _valvaTorpiService;
    private readonly INavigationManager _navigationManager;
    private readonly IProcessHelper _processHelper;

    /// <summary>
    /// Released by DestroyTimer when the page loses focus.
    /// </summary>
    private Timer? _timer;
    private CancellationTokenSource? _cts; // Controls the background refresh loop
    private readonly SemaphoreSlim _refreshGate = new(1, 1); // Concurrency guard for FetchAndUpdateMeetingsAsync
    private string? _lastSignature; // Store the latest meetings data signature to avoid redundant updates to the UI

    // 初值为 null!
    private ButtonUserInfoViewModel _buttonUserInfoControl = null!;

    private PageViewModelBase _currentMenu;

    private PageViewModelBase _currentBody;

    private LobbyContentTab _currentTab;

    private readonly MenuSettingsViewModel _settingsMenu;

    private readonly MenuCommonViewModel _commonMenu;

    /// <summary>
    /// Set by OnFocus and cleared by OnBlur; while false, RefreshTabData returns without refreshing
    /// anything.
    /// </summary>
    private bool _isFocus;

    /// <summary>
    /// False until the first RefreshBasicInfo has copied the cached global state; later calls fetch
    /// fresh data from the API first.
    /// </summary>
    private bool _isInit;

    /// <summary>
    /// Stops a second API refresh of the basic info from starting while one is still running.
    /// </summary>
    private bool _isLoading = false;

    private Bitmap _userLevelImageSource;

    private NewsModel _appNews = new();

    private string _email = string.Empty;

    private string _expiredContent = string.Empty;

    private string _nickname = string.Empty;

    private string _quotaContent = string.Empty;

    private string _upgradeButtonText = string.Empty;

    private int _userLevel;

    private string _profilePicture;

    private string _userLevelNamePure = string.Empty;

    private string _userLevelName = string.Empty;
    private const int PeriodOfRefreshMeetings = 8000; // ms
    private const int MillisecondsDelayForRetry = 500; // ms

    public List<WorkspaceModel> Workspaces { get; set; } = new();

    public PageLobbyViewModel(INavigationManager navigationManager, 
                              IValvaTorpiService valvaTorpiService, 
                              OverlayModel overlay, 
                              IProcessHelper processHelper, 
                              IAuthService authService, 
                              ILocalStorageService localStorageService,
                              GlobalStateModel globalState,
                              AppConfigModel appConfig)
    {
        _navigationManager = navigationManager;
        _valvaTorpiService = valvaTorpiService;
        _overlay = overlay;
        _processHelper = processHelper;
        _authService = authService;
        _localStorageService = localStorageService;
        _buttonUserInfoControl = new ButtonUserInfoViewModel(this, navigationManager, processHelper, localStorageService, authService, overlay.ErrorViewManager);
        _globalState = globalState;
        _appConfig = appConfig;
        // A stored alias that differs from the empty string marks a workspace session; it decides
        // the start tab, the plan text and what a logo click opens.
        IsUsingWorkspace = localStorageService.Data.WorkspaceAlias != string.Empty;
        WorkspaceAlias = localStorageService.Data.WorkspaceAlias;
        // TabContents must exist before CurrentTab is assigned below, because the CurrentTab
        // setter reads TabContents.MeetingList and the tab bodies.
        TabContents = new LobbyTabViewModels(this, valvaTorpiService, overlay, processHelper, navigationManager, localStorageService, globalState, appConfig);

        // create different menus
        _settingsMenu = new MenuSettingsViewModel(this);
        _commonMenu = new MenuCommonViewModel(this);
        _currentMenu = _commonMenu;
        _currentBody = IsUsingWorkspace ? TabContents.MeetingList : TabContents.Home;
        // Assigning through the setter also resets the select-all checkbox and calls
        // RefreshTabData, which returns early here because the page has no focus yet.
        CurrentTab = IsUsingWorkspace == false ? LobbyContentTab.Home : LobbyContentTab.MeetingList;

        UploadAudioFilesCommand = ReactiveCommand.Create(UploadAudioFiles);
        ClickAdminEntranceCommand = ReactiveCommand.Create(this.OpenAdminStatisticsLink);
        SelectLanguageCommand = ReactiveCommand.CreateFromTask<string>(navigationManager.SetLanguageAndResetRouterAsync);
        // The logo returns to the start tab of the session: the meeting list in a workspace, the
        // home tab otherwise.
        ClickLogoCommand = ReactiveCommand.Create(() =>
        {
            if (IsUsingWorkspace)
            {
                OnClickTabList();
            }
            else
            {
                OnClickTabHome();
            }
        });

        // Without a workspace in global state, WorkspaceName stays null and IsOwner stays false.
        if (globalState.Workspace != null )
        {
            WorkspaceName = globalState.Workspace.WorkspaceName;
            IsOwner = globalState.Workspace.IsOwner;
        }

        LanguageOptions = appConfig.SystemLanguageOptions;
    }


    public ICommand UploadAudioFilesCommand { get; }
    public ICommand ClickLogoCommand { get; }
    public ICommand SelectLanguageCommand { get; }
    public ICommand ClickAdminEntranceCommand { get; }
    public PageViewModelBase CurrentMenu
    {
        get => _currentMenu;
        set => this.RaiseAndSetIfChanged(ref _currentMenu, value);
    }

    public PageViewModelBase CurrentBody
    {
        get => _currentBody;
        set => this.RaiseAndSetIfChanged(ref _currentBody, value);
    }

    public string Nickname
    {
        get => _nickname;
        set => this.RaiseAndSetIfChanged(ref _nickname, value);
    }

    public string Email
    {
        get => _email;
        set => this.RaiseAndSetIfChanged(ref _email, value);
    }

    public string QuotaContent
    {
        get => _quotaContent;
        set => this.RaiseAndSetIfChanged(ref _quotaContent, value);
    }
    public int UserLevel
    {
        get => _userLevel;
        set => this.RaiseAndSetIfChanged(ref _userLevel, value);
    }

    // source text without translation
    public string UserLevelNamePure
    {
        get => _userLevelNamePure;
        set => this.RaiseAndSetIfChanged(ref _userLevelNamePure, value);
    }

    public string UserLevelName
    {
        get => _userLevelName;
        set => this.RaiseAndSetIfChanged(ref _userLevelName, value);
    }

    public Bitmap UserLevelImageSource
    {
        get => _userLevelImageSource;
        set => this.RaiseAndSetIfChanged(ref _userLevelImageSource, value);
    }
    public string ExpiredContent
    {
        get => _expiredContent;
        set => this.RaiseAndSetIfChanged(ref _expiredContent, value);
    }

    public string UpgradeButtonText
    {
        get => _upgradeButtonText;
        set => this.RaiseAndSetIfChanged(ref _upgradeButtonText, value);
    }

    public ButtonUserInfoViewModel ButtonUserInfoControl
    {
        get => _buttonUserInfoControl;
        set => this.RaiseAndSetIfChanged(ref _buttonUserInfoControl, value);
    }

    public LobbyContentTab CurrentTab
    {
        get => _currentTab;
        set
        {
            this.RaiseAndSetIfChanged(ref _currentTab, value);
            TabContents.MeetingList.IsCheckedAll = false; //  切换页面时重置“Select All”复选框状态，避免跨页面不同步
            // - This is to prevent the user from accidentally out excuting actions
            // which should be only have by clicking the "Select All" checkbox
            // during which many actions performed too quickly
            switch (value)
            {
                case LobbyContentTab.MeetingList:
                    CurrentMenu = _commonMenu;
                    CurrentBody = TabContents.MeetingList;
                    break;
                case LobbyContentTab.Settings:
                    CurrentMenu = _settingsMenu;
                    CurrentBody = TabContents.Settings;
                    break;
                case LobbyContentTab.SettingTemplate:
                    CurrentMenu = _settingsMenu;
                    CurrentBody = TabContents.SettingTemplate;
                    break;
                case LobbyContentTab.ChangePassword:
                    CurrentMenu = _settingsMenu;
                    CurrentBody = TabContents.ChangePassword;
                    break;
                case LobbyContentTab.Invoice: // the redeem code is entered on the Settings tab
                    // Reassigning runs this setter again with Settings, which does the switch and
                    // the refresh; the return keeps the refresh from running a second time.
                    CurrentTab = LobbyContentTab.Settings;
                    return;
                // Home and any other value fall back to the common menu and the home body.
                default:
                    CurrentMenu = _commonMenu;
                    CurrentBody = TabContents.Home;
                    break;
            }
            // Runs after the new body is set, so the refresh matches the tab just chosen.
            this.RefreshTabData();
        }
    }

    public string? ProfilePicture
    {
        get => _profilePicture;
        set => this.RaiseAndSetIfChanged(ref _profilePicture, value);
    }

    public NewsModel AppNews
    {
        get => _appNews;
        set => this.RaiseAndSetIfChanged(ref _appNews, value);
    }

    public List<LanguageOptionModel> LanguageOptions { get; }

    public bool IsUsingWorkspace { get; }

    public LobbyTabViewModels TabContents { get; }

    public string? WorkspaceName { get; }

    public bool IsOwner { get; }

    public bool HasWorkspace => Workspaces.Count != 0;

    public EligibilitiesModel? Eligibilities { get; set; }

    public string WorkspaceAlias { get; }

    public bool WorkspaceLogoUrlExists => !string.IsNullOrEmpty(WorkspaceLogoUrl);

    /// <summary>
    /// Returns an empty string when no workspace is loaded, which makes WorkspaceLogoUrlExists
    /// false.
    /// </summary>
    public string? WorkspaceLogoUrl
    {
        get
        {
            var workspace = _globalState.Workspace;
            if (workspace == null)
                return string.Empty;

            return workspace.WorkspaceLogoUrl;
        }
    }

    public bool CanSwitchWorkspace
    {
        get
        {
            // With create eligibility, switching is always allowed. Without it: two or more
            // workspaces allow switching, exactly one allows it only if ToGetPersonalStudio is
            // true, and zero never does.
            if (Eligibilities is { ToCreateWorkspace: true })
                return true;

            if (this.Workspaces.Count > 1)
                return true;

            if (this.Workspaces.Count == 1)
                return Eligibilities?.ToGetPersonalStudio is true;

            return false;
        }
    }

    public override void OnFocus()
    {
        _isFocus = true;
        RefreshTabData();
    }

    // OnFocus() will call "RefreshTabData()" to update some tab components
    public void RefreshTabData()
    {
        // Tabs can be set before OnFocus, as in the constructor, so nothing is fetched until the
        // page is shown.
        if (!_isFocus) return;
        RefreshBasicInfo();
        switch (CurrentTab)
        {
            case LobbyContentTab.MeetingList:
                RefreshMeetings();
                break;
            // Home also lists meetings, so it starts the same polling loop as the meeting list and
            // additionally loads news.
            case LobbyContentTab.Home:
                RefreshMeetings();
                RefreshNews();
                break;
            case LobbyContentTab.Settings:
                TabContents.Settings.UpdateLanguageText();
                break;
            case LobbyContentTab.SettingTemplate:
                // Runs on a thread-pool task so the tab switch does not wait for the template
                // fetch.
                _ = Task.Run(async () =>
                {
                    await TabContents.SettingTemplate.FetchCustomTemplates();
                });
                break;
        }
    }

    /// <summary>
    /// The first call only copies cached global state into the bound properties and then marks the
    /// page initialised. Later calls refetch everything from the API before updating.
    /// </summary>
    private void RefreshBasicInfo()
    {
        if (_isInit)
        {
            // If a refresh is still in progress, the refresh operation will not continue
            if (_isLoading) return;

            // Set the loading status to true to avoid the current task being repeated multiple times.
            _isLoading = true;
            _ = Task.Run(async () =>
            {
                try
                {
                    // Force refresh fetch all nessesary api data
                    await _authService.FetchAllInfoAsync(CultureInfo.InstalledUICulture.Name);
                    await UpdateBasicInfoAsync();
                }
                catch (RefreshTokenException ex)
                {
                    SentrySdk.CaptureMessage(ex.Message, SentryLevel.Info);
                    await _navigationManager.ForceLogoutAsync();
                }
                catch (Exception ex)
                {
                    SentrySdk.CaptureException(ex);
                    App.Logger.PrintExceptionDetails(ex);
                    // The flag is cleared before the retry so the recursive call is not rejected
                    // by the loading check. The retry starts its own task after a fixed 500 ms
                    // delay, with no limit on attempts.
                    _isLoading = false;
                    await Task.Delay(MillisecondsDelayForRetry);
                    RefreshBasicInfo();
                }

                // Reached after success or after a handled failure, including when a retry has
                // just been started.
                _isLoading = false;
            });
        }
        else
        {
            _ = Task.Run(async () =>
            {
                await UpdateBasicInfoAsync();
                _isInit = true;
            });
        }
    }

    /// <summary>
    /// Copies the cached name, email and quota into bindable properties. It then fetches the
    /// workspace list and the eligibilities that HasWorkspace and CanSwitchWorkspace read.
    /// </summary>
    public async Task UpdateBasicInfoAsync()
    {
        Nickname = _globalState.Nickname;
        TabContents.Settings.Nickname = Nickname;
        Email = _globalState.Email;
        QuotaContent = QuotaHelpers.GetQuotaContent(_globalState.Quota.AvailableQuotaSeconds);

        try
        {
            var resp = await _valvaTorpiService.GetWorkspacesAsync();
            var workspaces = resp.Data;
            if (workspaces is not null && workspaces.Any())
                this.Workspaces = workspaces.OrderByDescending(x => x.IsOwner).ToList();

            this.Eligibilities = await _valvaTorpiService.CheckoutEligibilitiesAsync();
        }
        catch (RefreshTokenException ex)
        {
            SentrySdk.CaptureMessage(ex.Message, SentryLevel.Info);
            await _navigationManager.ForceLogoutAsync();
        }
        catch (Exception ex)
        {
            SentrySdk.CaptureException(ex);
            App.Logger.PrintExceptionDetails(ex);
            // retry
            await Task.Delay(MillisecondsDelayForRetry);
            // Retries the whole method after 500 ms with no attempt limit; once the retry returns,
            // this call still continues to the plan fields below.
            await UpdateBasicInfoAsync();
        }

        // Personal accounts get a picture, level name, badge image and expiry text; workspace
        // sessions only get a plan name taken from the quota.
        if (!IsUsingWorkspace)
        {

            TabContents.Settings.ProfilePicture = _globalState.ProfilePicture;
            ProfilePicture = _globalState.ProfilePicture;
            UserLevel = _globalState.UserLevel;
            UserLevelNamePure = _appConfig.ParseLevelToName(_globalState.UserLevel) ?? "";
            UserLevelName = UserLevelNamePure + " Plan";
            var uri = _appConfig.ParseLevelToImageSource(_globalState.UserLevel);
            // new Uri throws on a null or relative string, so the level must map to an absolute
            // resource URI.
            UserLevelImageSource = ImageHelper.LoadFromResource(new Uri(uri));

            // Levels 0 and 1 show the free-plan text. Level 3, for example, shows the paid text
            // with the expiry date formatted yyyy-MM-dd.
            if (UserLevel < 2)
            {
                ExpiredContent = Resources.TabSettingsPlanFree;
                UpgradeButtonText = Resources.TabSettingsRenew;
            }
            else
            {
                ExpiredContent = string.Format(Resources.TabSettingsPlanPaid, _globalState.ExpiredAt.ToString("yyyy-MM-dd"));
                UpgradeButtonText = Resources.TabSettingsUpgrade;
            }
        }
        else
        {
            UserLevelName = _globalState.Quota.Name + " Plan";
        }
    }


    /// <summary>
    /// Start an async loop that:
    /// - Fetches the latest meetings list from the API
    /// - Passes them to all tab components to update their UI
    /// - Repeats while any meeting is pending or processing
    /// - Retries after API errors
    /// This mechanism ensures the UI visually reflects the latest meeting data without overwhelming the server.
    /// </summary>
    private void StartRefreshing()
    {
        // Cancels any previous refresh loop before starting a new one
        _cts?.Cancel();
        _cts = new();
        _ = Task.Run(() => this.RefreshLoopAsync(_cts.Token));
    }

    /// <summary>
    /// Loads meetings for a one-year window and updates both tab lists only if the data changed. It
    /// always returns the fetched list so the loop can check statuses.
    /// </summary>
    private async Task<List<MeetingModel>> FetchAndUpdateMeetingsAsync()
    {
        // For a UTC day D the window runs from one year before D+1 up to D+1. Both ends use the
        // invariant culture, so the digits and calendar do not follow the user's locale.
        var todayEnd = DateTimeOffset.UtcNow.Date.AddDays(1);
        var defaultStart = todayEnd.AddYears(-1).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture); //  Last year to today
        var defaultEnd = todayEnd.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);  // Today

        // ToList materialises the result once so the same rows are used for the signature, the UI
        // update and the return value.
        var meetings = _valvaTorpiService.GetAllMeetings(defaultStart, defaultEnd, null, WorkspaceAlias).ToList();

        // Create a "signature" of current meeting states
        // This will be used to detect if the meeting states changed since last fetch
        var signature = JsonConvert.SerializeObject(meetings
            .OrderBy(m => m.Id)
            .Select(m => new
            {
                m.Id,
                Status = (int)m.Status,
                m.Name,
                m.Duration,
                m.HasSummary,
                m.IsPublic
            }));
        // Only update the UI if something has actually changed since last fetch
        // This prevents expensive re-renders when nothing is new
        if (signature != _lastSignature)
        {
            // Store the new signature for next comparison
            _lastSignature = signature;

            // Update the UI on the main thread to show new or changed rows
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                // Update UI using fetched data
                TabContents.MeetingList.UpdateMeetings(meetings);
                TabContents.Home.UpdateMeetings(meetings);
            });
        }

        return meetings;
    }

    /// <summary>
    /// Polls every 8 s while any meeting is Pending or Processing. It stops once none is, on
    /// cancellation, or when the refresh token has expired.
    /// </summary>
    private async Task RefreshLoopAsync(CancellationToken ct)
    {
        var backoffMs = PeriodOfRefreshMeetings;

        while (!ct.IsCancellationRequested)
        {
            // The wait sits outside the try, so a cancelled wait throws before a slot is taken and
            // finally never releases a slot it did not acquire. The gate also stops a cancelled
            // older loop's fetch from overlapping a new one.
            await _refreshGate.WaitAsync(ct);
            try
            {
                var meetings = await FetchAndUpdateMeetingsAsync();
                var isProcessAtLeastAMeeting = meetings.Any(x => x.Status is Status.Pending or Status.Processing);

                if (!isProcessAtLeastAMeeting)
                {
                    break; // Stop the loop if no meetings are pending or processing
                }

                // A successful poll resets any backoff built up by earlier errors.
                backoffMs = PeriodOfRefreshMeetings;
            }
            catch (RefreshTokenException ex)
            {
                SentrySdk.CaptureException(ex);
                await this._navigationManager.ForceLogoutAsync();
                break;
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                App.Logger.PrintExceptionDetails(ex);
                // Backoff doubles from at least 500 ms, so 8000 becomes 16000, then 32000. The
                // multiplication is done in long and capped at int.MaxValue so it cannot overflow.
                backoffMs = (int)Math.Min(Math.Max(backoffMs, MillisecondsDelayForRetry) * 2L, int.MaxValue);
            }
            finally
            {
                _refreshGate.Release();
            }

            // Cancellation during the delay throws OperationCanceledException, which ends the loop
            // task.
            await Task.Delay(backoffMs, ct);
        }
    }

    /// <summary>
    /// Each call cancels the running loop and starts polling again from a fresh loop.
    /// </summary>
    public void RefreshMeetings()
    {
        // Start the background polling loop to continuously refresh meeting data
        StartRefreshing();
    }

    /// <summary>
    /// Loads news for the stored language on a background task and assigns it to AppNews.
    /// </summary>
    private void RefreshNews()
    {
        _ = Task.Run(async () =>
        {
            try
            {
                var response = await _valvaTorpiService.GetNewsAsync(
                    new NewsRequestModel() { Language = _localStorageService.Data.Language }
                    );

                // Set the latest news feed for display in the UI.
                // NewsModel reperesent the news record fetched from the server.
                this.AppNews = response;
            }
            catch (RefreshTokenException ex)
            {
                SentrySdk.CaptureMessage(ex.Message, SentryLevel.Info);
                await _navigationManager.ForceLogoutAsync();
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                App.Logger.PrintExceptionDetails(ex);
                // retry
                await Task.Delay(MillisecondsDelayForRetry);
                // Retries every 500 ms with no limit until the request succeeds or the token
                // expires.
                RefreshNews();
            }
        });
    }

    /// <summary>
    /// Losing focus turns RefreshTabData into a no-op until the next OnFocus.
    /// </summary>
    public override void OnBlur()
    {
        _isFocus = false;
        DestroyTimer();
    }

    private void DestroyTimer()
    {
        if (_timer is null)
            return;

        // Disabling the due time and period stops further callbacks before disposal; nulling the
        // field lets repeated calls return early.
        _timer.Change(Timeout.Infinite, Timeout.Infinite);
        _timer.Dispose();
        _timer = null;
    }

    /// <summary>
    /// The guard matters because setting an equal value still runs the rest of the CurrentTab
    /// setter. Only the change notification is skipped, so the select-all checkbox would still
    /// reset and the tab would refresh again.
    /// </summary>
    public void OnClickTabHome()
    {
        if (CurrentTab.Equals(LobbyContentTab.Home))
            return;
        CurrentTab = LobbyContentTab.Home;
    }

    public void OnClickTabList()
    {
        if (CurrentTab.Equals(LobbyContentTab.MeetingList))
            return;
        CurrentTab = LobbyContentTab.MeetingList;
    }

    public void SwitchIntoSettingsTab()
    {
        if (CurrentTab.Equals(LobbyContentTab.Settings))
            return;
        CurrentTab = LobbyContentTab.Settings;
    }

    public void SwitchSettingTemplate()
    {
        if (CurrentTab.Equals(LobbyContentTab.SettingTemplate))
            return;
        CurrentTab = LobbyContentTab.SettingTemplate;
    }

    public void OnClickUpgrade()
    {
        App.Logger.Info(MethodBase.GetCurrentMethod()?.Name);
        _processHelper.OpenLink(App.AppSettings.PricingLink);
    }

    private void UploadAudioFiles()
    {
        // With zero or negative remaining quota seconds, the quota-exhausted popup replaces the
        // upload popup.
        if (_globalState.Quota.AvailableQuotaSeconds <= 0)
        {
            OverlayHelpers.ShowPopupQuotaExhausted(_overlay.PopupViewManager, _processHelper);
            return;
        }
        _overlay.PopupUploadAudioFilesViewManager.Show(_globalState, _overlay);
    }
    private void OpenAdminStatisticsLink()
    {
        // Builds an https URI on the configured domain with the path segments workspace, the
        // alias, admin and statistics; Flurl encodes each segment.
        var uri = new UriBuilder("https", App.AppSettings.InkDomain)
            .Uri.AppendPathSegments("workspace", WorkspaceAlias, "admin", "statistics")
            .ToUri();

        _processHelper.OpenLink(uri);
    }

    /// <summary>
    /// Creates and holds one view model per lobby tab; the CurrentTab setter picks among them.
    /// </summary>
    public class LobbyTabViewModels
    {
        public readonly TabHomeViewModel Home;

        public readonly TabMeetingListViewModel MeetingList;

        public readonly TabSettingsViewModel Settings;

        public readonly TabChangePasswordViewModel ChangePassword;

        public readonly TabSettingTemplateViewModel SettingTemplate;

        public LobbyTabViewModels(PageLobbyViewModel parentModel,
            IValvaTorpiService valvaTorpiService,
            OverlayModel overlay, 
            IProcessHelper processHelper,
            INavigationManager navigationManager,
            ILocalStorageService localStorageService,
            GlobalStateModel globalStateModel,
            AppConfigModel appConfig)
        {
            Home = new TabHomeViewModel(parentModel, processHelper, navigationManager);
            MeetingList = new TabMeetingListViewModel(valvaTorpiService, parentModel, navigationManager, localStorageService, globalStateModel, overlay.PopupViewManager, overlay.PopupFilterMeetingsViewManager, appConfig);
            // The callback opens ChangePassword through the parent's CurrentTab setter, so the
            // menu switch and the refresh still apply. IFilesService is resolved from the app's
            // service provider rather than passed in.
            Settings = new TabSettingsViewModel(parentModel, overlay.PopupViewManager, processHelper, localStorageService, valvaTorpiService, globalStateModel, overlay.ErrorViewManager, navigationManager, App.ServiceProvider.GetRequiredService<IFilesService>(), overlay.PopupEditPictureViewManager, appConfig, () => parentModel.CurrentTab = LobbyContentTab.ChangePassword);
            // ChangePassword returns to Settings the same way, through the parent's setter.
            ChangePassword = new TabChangePasswordViewModel(() => parentModel.CurrentTab = LobbyContentTab.Settings, overlay.PopupViewManager, App.ServiceProvider.GetRequiredService<ExceptionHandler>(), navigationManager, processHelper, valvaTorpiService, overlay.ErrorViewManager, overlay.PopupErrorViewManager);
            SettingTemplate = new TabSettingTemplateViewModel(valvaTorpiService, localStorageService);
        }
    }
}

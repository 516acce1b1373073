/*
 * Drives a meeting's summary tab. It loads all summaries of the meeting, downloads the text of
 * finished ones into PathsById by summary id, and shows the current summary's text. While a
 * summary is being generated or retried, CreateSummaryTimer polls the service every 600 ms through
 * GetSummaryTaskRun and DownloadSummaryAndUpdatePathsByIdAsync. Polling stops when the status is
 * Finished or Failed, and then LoadSummaryAsync runs. The commands, the initial load and the
 * poller all share Summaries, PathsById and CurrentSummary, and LoadSummaryAsync shows nothing
 * until PathsById has an entry for the current summary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Avalonia.Collections;
using AlbeMex.Assets;
using AlbeMex.Models;
using AlbeMex.Models.ResponseModels;
using AlbeMex.Services;
using AlbeMex.Services.ApiService;
using AlbeMex.Utils;
using AlbeMex.ViewModels.Overlays;
using ReactiveUI;
using Sentry;

namespace AlbeMex.ViewModels.Pages.ReviewMeeting;

public class TabSummaryViewModel : PageViewModelBase
{
    private const FileType Type = FileType.Summary;
    /// <summary>
    /// Caps the number of polling ticks; at 600 ms per tick, 100000 ticks is about 16.7 hours
    /// before the timer gives up.
    /// </summary>
    private const int InitialQuota = 100000;
    private const int TimerPeriod = 600; // ms, tiny delay for each task run

    private readonly ErrorViewManager _errorViewManager;
    private readonly ExceptionHandler _exceptionHandler;
    private readonly GlobalStateModel _globalState;
    private readonly OverlayModel _overlay;
    private readonly PageReviewMeetingViewModel _pageReviewMeetingViewModel;
    private readonly IProcessHelper _processHelper;
    private readonly IFileLoader<string> _textFileLoader;

    private readonly ILocalStorageService _localStorageService;
    private readonly IValvaTorpiService _valvaTorpiService;
    private readonly INavigationManager _navigationManager;
    private SummaryModel _currentSummary;

    private string _currentVersion = string.Empty;
    /// <summary>
    /// Set while a poll request is in flight, so timer ticks that arrive meanwhile are skipped
    /// instead of stacking requests.
    /// </summary>
    private bool _isReqRunning;
    private bool _needShowEvaluation;
    /// <summary>
    /// Null means no polling is active; CreateSummaryTimer checks this so at most one timer exists
    /// at a time.
    /// </summary>
    private Timer _timer;
    private bool _summaryExisted;
    private string _summaryContent = string.Empty;

    public TabSummaryViewModel(PageReviewMeetingViewModel parentModel, IFileLoader<string> textFileLoader,
        IValvaTorpiService valvaTorpiService, OverlayModel overlay, IProcessHelper processHelper,
        ILocalStorageService localStorageService, ExceptionHandler exceptionHandler, GlobalStateModel globalState,
        INavigationManager navigationManager)
    {
        _pageReviewMeetingViewModel = parentModel;
        _textFileLoader = textFileLoader;
        _valvaTorpiService = valvaTorpiService;
        _overlay = overlay;
        _processHelper = processHelper;
        _localStorageService = localStorageService;
        _exceptionHandler = exceptionHandler;
        _errorViewManager = overlay.ErrorViewManager;
        _globalState = globalState;
        _navigationManager = navigationManager;
        SetSummaryCommand = ReactiveCommand.Create(ShowSummarySettingPopup);
        RegenerateSummaryCommand = ReactiveCommand.CreateFromTask(TryRetrySummaryAsync);
        ToggleIsMainSummaryCommand = ReactiveCommand.CreateFromTask(TryToggleIsPinnedAsync);
        ClickVersionOptionCommand = ReactiveCommand.CreateFromTask<SummaryModel>(SetCurrentSummaryAndLoadSummaryAsync);
        EvaluateCommand = ReactiveCommand.Create<bool>(ShowSummaryFeedbackPopup);
    }

    public string SummaryContent
    {
        get => _summaryContent;
        set => this.RaiseAndSetIfChanged(ref _summaryContent, value);
    }

    public List<SummaryModel> Summaries { get; } = [];
    /// <summary>
    /// Maps a summary id to the local path of its downloaded text; an id is added only after that
    /// summary is Finished and its file is downloaded, and Dictionary.Add throws if the same id is
    /// added twice.
    /// </summary>
    public Dictionary<int, string> PathsById { get; } = [];
    public AvaloniaList<SummaryRoleModel> SummaryRoles { get; private set; }
    public AvaloniaList<SummaryPurposeModel> SummaryPurposes { get; private set; }

    public ICommand SetSummaryCommand { get; }
    public ICommand RegenerateSummaryCommand { get; }
    public ICommand ToggleIsMainSummaryCommand { get; }
    public ICommand ClickVersionOptionCommand { get; }
    public ICommand EvaluateCommand { get; }

    public bool SummaryExisted
    {
        get => _summaryExisted;
        set => this.RaiseAndSetIfChanged(ref _summaryExisted, value);
    }

    public SummaryModel CurrentSummary
    {
        get => _currentSummary;
        set
        {
            this.RaiseAndSetIfChanged(ref _currentSummary, value);
            // Runs even for null, in which case the format receives a null version number.
            CurrentVersion = string.Format(Resources.CommonVersionWithNumber, value?.VersionNumber);
            if (value == null) return;
            // Keeps one focused summary: every other focused one is cleared before the new value
            // is marked.
            foreach (var summaryModel in Summaries.Where(x => x.Id != value.Id && x.IsFocused))
                summaryModel.IsFocused = false;
            value.IsFocused = true;
        }
    }

    public string CurrentVersion
    {
        get => _currentVersion;
        set => this.RaiseAndSetIfChanged(ref _currentVersion, value);
    }

    /// <summary>
    /// With 2 summaries and a quota of 5, the resource format receives 2 and 5.
    /// </summary>
    public string AddSummaryText =>
        string.Format(Resources.PageReviewMeetingAddSummaryWithQuota,
            Summaries.Count, _globalState.Quota.TotalSummaryQuotaCount);

    /// <summary>
    /// True once the count reaches the quota, e.g. 3 summaries with a quota of 3.
    /// </summary>
    public bool IsSummariesFull => Summaries.Count >= _globalState.Quota.TotalSummaryQuotaCount;

    public bool NeedShowEvaluation
    {
        get => _needShowEvaluation;
        set => this.RaiseAndSetIfChanged(ref _needShowEvaluation, value);
    }

    private async Task TryRetrySummaryAsync()
    {
        var meetingId = _pageReviewMeetingViewModel.MeetingId;
        // Values are captured before the call so the error context describes the request actually
        // sent.
        var summaryId = CurrentSummary.Id;
        var workspaceAlias = _localStorageService.Data.WorkspaceAlias;
        await _exceptionHandler.TryExecuteAsync(async () =>
        {
            await _valvaTorpiService.RetrySummaryAsync(meetingId, summaryId, workspaceAlias);
            // Polls this specific summary id, not the latest one, once the service has accepted
            // the retry.
            CreateSummaryTimer(summaryId);
        }, ErrorCode.PageReviewMeetingRetrySummaryFail,
            $"meeting ID: {meetingId}, summary ID: {summaryId}, workspace alias: {workspaceAlias}");
    }

    /// <summary>
    /// A null summaryId polls the meeting's latest summary, otherwise the given one; due time 0
    /// makes the first tick fire at once.
    /// </summary>
    public void CreateSummaryTimer(int? summaryId = null)
    {
        // a timer is running, no need to create another one
        if (_timer != null) return;
        // Captured by the callback closure, so each new timer starts with its own full counter.
        var quota = InitialQuota;
        // Clears the in-flight flag so the first tick of the new timer is not skipped.
        _isReqRunning = false;
        _timer = new Timer(_ =>
        {
            quota -= 1;
            App.Logger.Info($"summary timer quota = {quota}");
            // After 100000 ticks the counter reaches -1 and polling stops without loading any
            // content.
            if (quota < 0)
            {
                // stop getting and reset timer if fail
                DestroySummaryTimer();
                return;
            }

            GetSummaryTaskRun(summaryId);
        }, null, 0, TimerPeriod);
    }

    private void GetSummaryTaskRun(int? summaryId = null)
    {
        // Runs the request on the thread pool without awaiting it, so the timer callback returns
        // at once.
        _ = Task.Run(async () =>
        {
            // Ticks that arrive while a previous request is running return here without calling
            // the service.
            if (_isReqRunning) return;
            _isReqRunning = true;

            var meetingId = _pageReviewMeetingViewModel.MeetingId;

            try
            {
                var status = await DownloadSummaryAndUpdatePathsByIdAsync(meetingId, summaryId);
                // Pending and other statuses keep the timer running; LoadSummaryAsync only shows
                // text if a path was stored for the current summary.
                if (status is Status.Finished or Status.Failed)
                {
                    DestroySummaryTimer();
                    await LoadSummaryAsync();
                }
            }
            catch (RefreshTokenException ex)
            {
                // An expired session stops polling, is sent to Sentry at Info level, and forces a
                // logout.
                DestroySummaryTimer();
                SentrySdk.CaptureMessage(ex.Message, SentryLevel.Info);
                await _navigationManager.ForceLogoutAsync();
            }
            catch (Exception ex)
            {
                DestroySummaryTimer();
                var msg = $"meeting ID: {meetingId}, summary ID: {summaryId}";
                var appEx = new Exception(msg, ex);
                SentrySdk.CaptureException(appEx);
                App.Logger.PrintExceptionDetails(appEx);

                // When the user retries from the error view, this restarts polling for the same
                // summary id; a new handler is attached to OnRetry on each failure.
                ErrorViewManager.ErrorViewRetryDelegate onRetry = async () =>
                {
                    await Task.Delay(1);
                    CreateSummaryTimer(summaryId);
                };
                _errorViewManager.OnRetry += onRetry;

                var appException =
                    new AppException($"{ex.Message}. {msg}", ErrorCode.PageReviewMeetingGetSummaryFail, ex);
                _errorViewManager.Show(appException);
            }

            // Reached after success and after both catch blocks, so the next tick can send a
            // request.
            _isReqRunning = false;
        });
    }

    public async Task<Status> DownloadSummaryAndUpdatePathsByIdAsync(int meetingId, int? summaryId = null)
    {
        var workspaceAlias = _localStorageService.Data.WorkspaceAlias;

        SummaryModel summary = summaryId is null
            ? await _valvaTorpiService.GetLatestSummaryAsync(meetingId, workspaceAlias)
            : await _valvaTorpiService.GetSummaryAsync(meetingId, (int)summaryId, workspaceAlias);

        if (summary != null)
        {
            var existedSummary = Summaries.Find(x => x.Id == summary.Id);
            // An unknown id is appended with the next version number (the third summary gets 3)
            // and becomes current; its text is downloaded on a later poll, when the id is already
            // known.
            if (existedSummary == null)
            {
                if (!SummaryExisted)
                    SummaryExisted = true;
                summary.VersionNumber = Summaries.Count + 1;
                Summaries.Add(summary);
                CurrentSummary = summary;
            }
            else
            {
                // failed summary will be retried. The summary model will be replaced by a new one.
                if (summary.Status == Status.Finished)
                {
                    var filePath = await _pageReviewMeetingViewModel.DownloadFileAsync(meetingId, summary,
                        Type, false, existedSummary.Id);
                    PathsById.Add(existedSummary.Id, filePath);
                }

                existedSummary.Status = summary.Status;
            }

            return summary.Status;
        }

        // A null response counts as Pending, so polling continues.
        return Status.Pending;
    }

    public void DestroySummaryTimer()
    {
        // Stops any further callbacks; nulling the field lets CreateSummaryTimer create a new
        // timer later.
        _timer?.Change(Timeout.Infinite, Timeout.Infinite);
        _timer = null;
    }

    public async Task DownloadSummariesAndUpdatePathsByIdAsync(int meetingId)
    {
        await _exceptionHandler.TryExecuteAsync(async () =>
        {
            var workspaceAlias = _localStorageService.Data.WorkspaceAlias;
            var summaries = await _valvaTorpiService.GetSummariesAsync(meetingId, workspaceAlias);
            var countOfSummaries = summaries.Count();
            if (countOfSummaries != 0)
            {
                SummaryExisted = true;
                var i = 0;
                foreach (var summary in summaries)
                {
                    var summaryDetail = await _valvaTorpiService.GetSummaryAsync(meetingId, summary.Id,
                        workspaceAlias);
                    // The first summary from the service gets the highest number and each insert
                    // goes to the front, so with 3 summaries the list ends as versions 1, 2, 3.
                    summaryDetail.VersionNumber = countOfSummaries - i++;
                    Summaries.Insert(0, summaryDetail);

                    if (summaryDetail.Status.Equals(Status.Finished))
                        PathsById.Add(summaryDetail.Id,
                            await _pageReviewMeetingViewModel.DownloadFileAsync(meetingId, summaryDetail,
                                Type, false, summaryDetail.Id));
                }

                // Prefers the pinned summary, otherwise the last element, which is the highest
                // version.
                CurrentSummary = Summaries.Find(x => x.IsPinned) ?? Summaries[^1];
            }

            // after getting summaries
            if (countOfSummaries < _globalState.Quota.TotalSummaryQuotaCount)
            {
                // get roles
                var roles = new AvaloniaList<SummaryRoleModel>();
                var rolesResult = await _valvaTorpiService.GetSummaryRolesAsync();
                foreach (var role in rolesResult)
                    roles.Add(role);
                // Replaces the whole list, and this property raises no change notification.
                SummaryRoles = roles;

                // get purposes
                var purposes = new AvaloniaList<SummaryPurposeModel>();
                var purposesResult = await _valvaTorpiService.GetSummaryPurposesAsync();
                foreach (var purpose in purposesResult)
                    purposes.Add(purpose);
                SummaryPurposes = purposes;
            }
        }, ErrorCode.PageReviewMeetingGetSummariesFail, $"meeting ID: {meetingId}");
    }

    private async Task TryToggleIsPinnedAsync()
    {
        var meetingId = _pageReviewMeetingViewModel.MeetingId;
        var summaryId = CurrentSummary.Id;
        // Sends the current pinned flag to the service, which does the toggle.
        var isPinned = CurrentSummary.IsPinned;
        var workspaceAlias = _localStorageService.Data.WorkspaceAlias;
        await _exceptionHandler.TryExecuteAsync(async () =>
        {
            await _valvaTorpiService.ToggleIsPinnedOfSummaryAsync(meetingId, summaryId, isPinned, workspaceAlias);
            // The filter reads CurrentSummary when it runs rather than the captured summaryId, so
            // it unpins every other pinned summary.
            foreach (var summaryModel in Summaries.Where(x => x.Id != CurrentSummary.Id && x.IsPinned))
                summaryModel.IsPinned = false;
        }, ErrorCode.PageReviewMeetingToggleIsPinnedFail,
            $"meeting ID: {meetingId}, summary ID: {summaryId}, is pinned: {isPinned}, workspace alias: {workspaceAlias}");
    }

    private void ShowSummarySettingPopup()
    {
        // Passes this view model and the shared services so the settings popup can work with this
        // tab.
        _overlay.PopupSummarySettingViewManager.Show(_pageReviewMeetingViewModel.MeetingTitle,
            _pageReviewMeetingViewModel.TabContents.Speech.Participants, _pageReviewMeetingViewModel.MeetingId, this,
            _valvaTorpiService, _overlay.ErrorViewManager, _processHelper, _navigationManager,
            _localStorageService, _overlay.PopupTemplateEditorViewManager);
    }

    private async Task SetCurrentSummaryAndLoadSummaryAsync(SummaryModel summary)
    {
        // The setter moves the focus before the content is loaded.
        CurrentSummary = summary;
        await LoadSummaryAsync();
    }

    public async Task LoadSummaryAsync()
    {
        // Returns early if nothing is selected or its file is not downloaded yet, leaving
        // SummaryContent at its previous text.
        if (CurrentSummary == null || !PathsById.TryGetValue(CurrentSummary.Id, out var value)) return;
        
        // load summary content
        SummaryContent = await _textFileLoader.LoadFileAsync(value);
        App.Logger.Info(SummaryContent);
        
        // show feedback PopUp if the summary feedback sentiment is null
        if (!CurrentSummary.FeedbackSentiment.HasValue)
            NeedShowEvaluation = true;
        else
            NeedShowEvaluation = false;
    }

    private void ShowSummaryFeedbackPopup(bool feedbackSentiment)
    {
        // Closing the popup brings the evaluation prompt back.
        void PopupClosedCallback() => NeedShowEvaluation = true;

        _overlay.PopupSummaryFeedbackViewManager.Show(PopupClosedCallback, feedbackSentiment, CurrentSummary.Id,
            _valvaTorpiService, _exceptionHandler,
            () => CurrentSummary.FeedbackSentiment = feedbackSentiment);
        // Hides the prompt while the feedback popup is open.
        NeedShowEvaluation = false;
    }
}

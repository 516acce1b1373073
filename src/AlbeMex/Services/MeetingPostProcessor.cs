/*
 * Moves a cached meeting through a short state machine after recording and saves each step's
 * status to local storage, so an interrupted run can resume from the last completed step. The
 * first step raises the meeting's duration on the server when the recorded file is longer than it.
 * The second step uploads a transcript built from the cached sentences. StartAsync loops,
 * re-reading the stored status and calling RunTaskAsync until the status leaves the two
 * processable states. StartForRecovery runs that loop on a thread-pool task without the loading
 * overlay, flags global state while it runs, and refreshes the lobby page if work was done.
 */
using AlbeMex.Models;
using AlbeMex.Models.RequestModels;
using AlbeMex.Models.ResponseModels;
using AlbeMex.Services.ApiService;
using AlbeMex.Utils;
using AlbeMex.ViewModels.Overlays;
using AlbeMex.ViewModels.Pages;
using Sentry;
using System.ComponentModel;
using System.Threading.Tasks;

namespace AlbeMex.Services;

public class MeetingPostProcessor
{
    private IValvaTorpiService _valvaTorpiService;
    private LoadingViewManager _loadingViewManager;
    private ILocalStorageService _localStorageService;
    private GlobalStateModel _globalState;
    /// <summary>
    /// Overwritten at the start of each StartAsync call and read by SetLoadingView and
    /// SetLoadingMsg to suppress overlay updates.
    /// </summary>
    private bool _isRunningInBackground;

    public MeetingPostProcessor(IValvaTorpiService valvaTorpiService, LoadingViewManager loadingViewManager, ILocalStorageService localStorageService, GlobalStateModel globalState)
    {
        _valvaTorpiService = valvaTorpiService;
        _loadingViewManager = loadingViewManager;
        _localStorageService = localStorageService;
        _globalState = globalState;
    }

    public static int CurrentDuration { get; set; }

    public void StartForRecovery(PageObject currentPage)
    {
        // Fire-and-forget. Every exception is caught inside, so IsUploadingForRecovery is reset
        // after the try/catch whether or not processing threw.
        _ = Task.Run(async () =>
        {
            try
            {
                _globalState.IsUploadingForRecovery = true;
                App.Logger.Info($"MeetingPostProcessor StartForRecovery go");
                var hasProcessed = await StartAsync(isRunningInBackground:true);
                // currentPage is the page captured when recovery started. OnFocus is re-run on it
                // only when it is the lobby and StartAsync reported that processing ran.
                var isOnLobbyPage = currentPage.Name == PageName.Lobby;
                if (hasProcessed && isOnLobbyPage)
                {
                    currentPage.OnFocus();
                }
            }
            catch (System.Exception ex)
            {
                SentrySdk.CaptureException(ex);
                App.Logger.PrintExceptionDetails(ex);
            }
            _globalState.IsUploadingForRecovery = false;
            App.Logger.Info($"MeetingPostProcessor StartForRecovery end");
        });
    }

    public async Task<bool> StartAsync(bool isRunningInBackground = false)
    {
        _isRunningInBackground = isRunningInBackground;
        var status = _localStorageService.Data.CurrentMeetingInfo.Status;
        var duration = _localStorageService.Data.CurrentMeetingInfo.RecordFileDuration;

        // A non-positive recorded duration means there is nothing to send. Returning false also
        // keeps StartForRecovery from refocusing the lobby.
        if (!IsMeetingReadyForProcessing(status) || duration <= 0)
        {
            App.Logger.Info($"MeetingPostProcessor no need to upload status = {status}");
            return false;
        }
        
        App.Logger.Info($"MeetingPostProcessor start status = {status}");
        SetLoadingView(true);

        try
        {
            // Status is re-read each pass because RunTaskAsync advances it through UpdateStatus.
            // From ReadyToSetDuration this takes two passes and ends at Done. If a step throws,
            // its status is not advanced, the overlay is hidden in finally, and the next run
            // retries that step.
            while (true)
            {
                var currentStatus = _localStorageService.Data.CurrentMeetingInfo.Status;
                SetLoadingMsg($"Event scheduler current status = {currentStatus}");
            
                if (!IsMeetingReadyForProcessing(currentStatus))
                    break;
            
                await RunTaskAsync();
            }
        }
        finally
        {
            SetLoadingView(false);
        }

        return true;
    }

    private static bool IsMeetingReadyForProcessing(MeetingCacheStatus status) => 
        status == MeetingCacheStatus.ReadyToSetDuration || 
        status == MeetingCacheStatus.ReadyToUploadTranscript;

    private void SetLoadingView(bool isShow)
    {
        if (_isRunningInBackground)
        {
            return;
        }
        
        _loadingViewManager.ToggleDisplay(isShow);
    }
    
    private async Task RunTaskAsync()
    {
        var cacheMeetingInfo = _localStorageService.Data.CurrentMeetingInfo;
        var meetingId = cacheMeetingInfo.MeetingId;
        
        switch (cacheMeetingInfo.Status)
        {
            case MeetingCacheStatus.ReadyToSetDuration:
                // Integer division, for example 125400 ms gives 125 s. With a MeetingDuration of
                // 120 the request sends 125; with 130 the call is skipped, but the status still
                // advances.
                var seconds = cacheMeetingInfo.RecordFileDuration / 1000;
                if (seconds > cacheMeetingInfo.MeetingDuration)
                {
                    SetLoadingMsg($"Setting meeting duration...meetingId = {meetingId} | seconds = {seconds}");
                    await IncreaseMeetingDurationAsync(meetingId, seconds);
                }
                UpdateStatus(MeetingCacheStatus.ReadyToUploadTranscript);
                break;
            
            case MeetingCacheStatus.ReadyToUploadTranscript:
                await HandwriteTranscriptAsync(meetingId);
                UpdateStatus(MeetingCacheStatus.Done);
                break;
            
            default:
                // Reached for any cached status other than the two handled above.
                throw new InvalidEnumArgumentException("Status");
        }
    }
    
    public async Task IncreaseMeetingDurationAsync(int meetingId, int seconds)
    {
        App.Logger.Info($"Setting meeting duration...meetingId = {meetingId} | seconds = {seconds}");
        var requestModel = new IncreaseMeetingDurationRequestModel
        {
            Duration = seconds
        };
        await _valvaTorpiService.IncreaseMeetingDurationAsync(meetingId, requestModel);
    }

    private async Task HandwriteTranscriptAsync(int meetingId)
    {
        SetLoadingMsg($"Putting speech...");
        var requestModel = new ModifyTranscriptRequestModel
        {
            Content = SentenceModelHelpers.ToSpeechSegments(_localStorageService.Data.CurrentMeetingInfo.Sentences),
        };
        await _valvaTorpiService.HandwriteTranscriptAsync(meetingId, requestModel, _localStorageService.Data.WorkspaceAlias);
    }

    /// <summary>
    /// The cached model is mutated and written back through SetData, so the new status persists
    /// across restarts.
    /// </summary>
    private void UpdateStatus(MeetingCacheStatus status)
    {
        var cacheMeetingInfo = _localStorageService.Data.CurrentMeetingInfo;
        cacheMeetingInfo.Status = status;
        _localStorageService.SetData(currentMeetingInfo:cacheMeetingInfo);
    }

    private void SetLoadingMsg(string msg)
    {
        // Logging happens even in background mode; only the overlay message is skipped.
        App.Logger.Info(msg);

        if (_isRunningInBackground)
        {
            return;
        }
        
        _loadingViewManager.SetMessage(msg);
    }
}

/*
 * Runs the translation tab of a meeting review. Choosing a language opens a confirmation popup.
 * Confirming asks the service to create a translation, then starts a timer that polls for the
 * latest translation every 600 ms, each poll running on the thread pool. Once a poll reports
 * Finished, the parent downloads the file and sets FilePath; the text is parsed into Sentences,
 * and speakers are copied from the parent's speech tab by sentence index. The fields _timer,
 * _isReqRunning, TranslationStatus and FilePath are shared between the UI handlers and those
 * background poll tasks.
 */
using Avalonia.Collections;
using AlbeMex.Assets;
using AlbeMex.Models;
using AlbeMex.Models.RequestModels;
using AlbeMex.Services;
using AlbeMex.Services.ApiService;
using AlbeMex.Utils;
using AlbeMex.ViewModels.Overlays;
using ReactiveUI;
using Sentry;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace AlbeMex.ViewModels.Pages.ReviewMeeting;

public class TabTranslationViewModel : PageViewModelBase
{
    private readonly PageReviewMeetingViewModel _parentModel;
    private readonly IFileLoader<string> _textFileLoader;
    private readonly IValvaTorpiService _valvaTorpiService;
    private readonly PopupViewManager _popupViewManager;
    private readonly ILocalStorageService _localStorageService;
    private readonly INavigationManager _navigationManager;

    private const FileType Type = FileType.Translation;
    /// <summary>
    /// Poll period in milliseconds. With a quota of 100000 ticks, the timer can run for at most
    /// about 100000 × 600 ms = 60,000 s, roughly 16.7 hours, before it stops itself.
    /// </summary>
    private const int TimerPeriod = 600;
    private const int InitialQuota = 100000;

    private AvaloniaList<SentenceModel> _sentences;
    private Timer? _timer;
    private TranslationStatus _translationStatus;
    /// <summary>
    /// Set while a poll request is in flight, so timer ticks that arrive before it completes are
    /// skipped rather than overlapping.
    /// </summary>
    private bool _isReqRunning;
    private int _selectedIndex;

    public TabTranslationViewModel(
        PageReviewMeetingViewModel parentModel,
        IFileLoader<string> textFileLoader,
        IValvaTorpiService valvaTorpiService,
        PopupViewManager popupViewManager,
        ILocalStorageService localStorageService,
        INavigationManager navigationManager,
        List<LanguageOptionModel> meetingTranslationLanguageOptions)
    {
        _parentModel = parentModel;
        _textFileLoader = textFileLoader;
        _valvaTorpiService = valvaTorpiService;
        _popupViewManager = popupViewManager;
        _localStorageService = localStorageService;
        _navigationManager = navigationManager;

        _sentences = new AvaloniaList<SentenceModel>();
        // -1 means no language is selected.
        _selectedIndex = -1;

        LanguageOptions = meetingTranslationLanguageOptions;
    }

    public TranslationStatus TranslationStatus
    {
        get => _translationStatus;
        set => this.RaiseAndSetIfChanged(ref _translationStatus, value);
    }

    public AvaloniaList<SentenceModel> Sentences
    {
        get => _sentences;
        set => this.RaiseAndSetIfChanged(ref _sentences, value);
    }

    public List<LanguageOptionModel> LanguageOptions { get; }
    public int SelectedIndex
    {
        get => _selectedIndex;
        set
        {
            this.RaiseAndSetIfChanged(ref _selectedIndex, value);
            // Negative values, as set by the cancel handler and the failure paths, only update the
            // binding and stop here, so a reset never reopens the popup.
            if (value < 0) return;

            // Show pop-up text
            _popupViewManager.Show(new PopupProperty
            {
                Title = Resources.PopupTranslationTitle,
                Description = Resources.PopupTranslationDescription,
            });
            // Writes the field and raises the notification directly, bypassing the setter so no
            // new popup or handlers are created.
            _popupViewManager.OnCancel += () =>
            {
                _selectedIndex = -1;
                this.RaisePropertyChanged(nameof(SelectedIndex));
            };
            // Reads _selectedIndex when the user confirms, not the value passed to this setter, so
            // it uses whatever index is current at that moment.
            _popupViewManager.OnConfirm += async () =>
            {
                await TranslatorInvokeAsync(LanguageOptions[_selectedIndex].Key);
            };
        }
    }
    public string? FilePath { get; set; } = null;

    private async Task TranslatorInvokeAsync(string targetLanguage)
    {
        var meetingId = _parentModel.MeetingId;
        var workspaceAlias = _localStorageService.Data.WorkspaceAlias;

        try
        {
            // Set before the request so the UI shows work in progress; polling starts only if the
            // create call returns without throwing.
            TranslationStatus = TranslationStatus.Translating;

            await _valvaTorpiService.CreateTranslationAsync(
                meetingId,
                new CreateTranslationRequestModel
                {
                    Language = targetLanguage,
                },
                workspaceAlias);

            CreateTranslationTimer(meetingId);
        }
        catch (RefreshTokenException e)
        {
            // An expired session is logged at Info level and forces a logout, and
            // TranslationStatus is left unchanged.
            SentrySdk.CaptureMessage(e.Message, SentryLevel.Info);
            await _navigationManager.ForceLogoutAsync();
        }
        catch (Exception e)
        {
            // Wraps the error with the meeting, language and workspace so the captured report
            // carries that context.
            var exception = new Exception(
                $"meeting ID: {meetingId}, " +
                $"language: {targetLanguage}, " +
                $"workspace alias: {workspaceAlias}", e);

            SentrySdk.CaptureException(exception);
            App.Logger.PrintExceptionDetails(exception);
            TranslationStatus = TranslationStatus.Failed;
            SelectedIndex = -1;
        }
    }

    private void CreateTranslationTimer(int meetingId)
    {
        // Only one poll timer exists at a time; if one is already running, it is kept along with
        // the meeting ID it was started for.
        if (_timer is not null)
        {
            return;
        }

        var quota = InitialQuota;
        _isReqRunning = false;

        // Due time 0 makes the first tick fire immediately.
        _timer = new Timer(
            _ =>
            {
                // Counts down on every tick; starting at 100000, it reaches -1 on the 100001st
                // tick, which stops the timer without polling.
                quota--;
                App.Logger.Info($"translation timer quota = {quota}");

                if (quota < 0)
                {
                    DestroyTranslationTimer();
                    return;
                }

                GetTranslationTaskRun(meetingId);
            },
            null,
            0, 
            TimerPeriod);
    }

    public void DestroyTranslationTimer()
    {
        if (_timer is null)
        {
            return;
        }

        // Disables further callbacks before disposal; nulling the field lets
        // CreateTranslationTimer start a fresh timer later.
        _timer.Change(-1, -1);
        _timer.Dispose();
        _timer = null;
    }

    private void GetTranslationTaskRun(int meetingId)
    {
        // The timer callback returns at once, and the _isReqRunning flag keeps slow requests from
        // piling up.
        Task.Run(async () =>
        {
            if (_isReqRunning)
            {
                return;
            }

            _isReqRunning = true;

            try
            {
                await DownloadTranslationAndUpdateFilePathAsync(meetingId);

                // Only a Finished status stops polling and loads the text; any other status leaves
                // the timer to poll again on the next tick.
                if (TranslationStatus == TranslationStatus.Finished)
                {
                    DestroyTranslationTimer();
                    await LoadTranslationAsync();
                }
            }
            catch (RefreshTokenException e)
            {
                DestroyTranslationTimer();
                SentrySdk.CaptureMessage(e.Message, SentryLevel.Info);
                await _navigationManager.ForceLogoutAsync();
            }
            catch (Exception e)
            {
                DestroyTranslationTimer();
                SentrySdk.CaptureException(e);
                App.Logger.PrintExceptionDetails(e);
                TranslationStatus = TranslationStatus.Failed;
                SelectedIndex = -1;
            }

            // Cleared after both success and handled failures, so the next tick can send a
            // request.
            _isReqRunning = false;
        });
    }

    public async Task LoadTranslationAsync()
    {
        // A null path means no finished translation has been downloaded yet.
        if (FilePath is null)
        {
            App.Logger.Info($"Not found {FileType.Translation}");
            return;
        }

        string text = await _textFileLoader.LoadFileAsync(FilePath);
        var sentences = new AvaloniaList<SentenceModel>();

        foreach (var sentence in SentenceModelHelpers.GetSentences(text))
        {
            sentences.Add(sentence);
        }

        // Replaced even when empty, so the view is cleared; the speaker steps below are skipped in
        // that case.
        Sentences = sentences;

        if (Sentences.Count == 0)
        {
            App.Logger.Error($"Can not deserialize {FileType.Translation}");
            return;
        }

        SentenceModelHelpers.CalculateSpeakerIndex(Sentences);
        ReplaceSpeakerByTranscript();
    }

    public void ReplaceSpeakerByTranscript()
    {
        void ReplaceSpeaker(SentenceModel sentence)
        {
            // Each translated sentence's Index is used as a position in the speech tab's list, so
            // every Index must be in range of that list or this line throws.
            var speechSentence = _parentModel.TabContents.Speech.Sentences[sentence.Index];
            sentence.SpeakerId = speechSentence.SpeakerId;
            sentence.SpeakerIndex = speechSentence.SpeakerIndex;
        }

        foreach (var sentence in Sentences)
        {
            ReplaceSpeaker(sentence);
        }
    }

    public async Task DownloadTranslationAndUpdateFilePathAsync(int meetingId)
    {
        var translation = await _valvaTorpiService.GetLatestTranslationAsync(meetingId, _localStorageService.Data.WorkspaceAlias);

        if (translation is null)
        {
            // No translation exists yet; polling continues on later ticks.
            TranslationStatus = TranslationStatus.PendingTranslation;
            return;
        }

        switch (translation.Status)
        {
            case Status.Started:
            case Status.StillDoing:
                TranslationStatus = TranslationStatus.Translating;
                break;
            case Status.Finished:
                // FilePath is set before the status becomes Finished, so the poll task finds the
                // path when it loads the text.
                FilePath = await _parentModel.DownloadFileAsync(meetingId, translation, Type);
                TranslationStatus = TranslationStatus.Finished;
                break;
            default:
                // Any status not matched above is treated as a failure.
                TranslationStatus = TranslationStatus.Failed;
                break;
        }
    }
}

/*
 * Runs a live recording page. On focus it opens an AsrSession that pushes recognized-speech
 * messages into OnMessage. Messages with start and end times become stored sentences, appended
 * under a lock. Messages without them only refresh the rolling live text. That text is joined from
 * the last stored sentences and trimmed from the front to a character budget set by display mode
 * and font size. In monolingual mode with live translation on, each finished sentence is
 * translated in the background, with exponential backoff driven by a failure count shared across
 * sentences. Every stored sentence also rewrites the meeting cache in local storage and can push a
 * longer meeting duration to the server. A one-second timer counts down the quota and stops the
 * recording when it reaches zero. The expected order is OnWillFocus to read route parameters,
 * OnFocus to start recording, and OnBlur to stop the timer and close the session.
 */
using Avalonia.Collections;
using Avalonia.Controls;
using AlbeMex.Assets;
using AlbeMex.Config;
using AlbeMex.Domain;
using AlbeMex.Domain.Audio.Device;
using AlbeMex.Models;
using AlbeMex.Models.RequestModels;
using AlbeMex.Services;
using AlbeMex.Services.ApiService;
using AlbeMex.Utils;
using AlbeMex.ViewModels.Overlays;
using Newtonsoft.Json.Linq;
using ReactiveUI;
using Sentry;
using SIPSorcery.Sys;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Reactive;
using System.Timers;
using System.Web;
using System.Windows.Input;

namespace AlbeMex.ViewModels.Pages.Record
{
    public class PageRecordViewModel : PageViewModelBase
    {
        /// <summary>
        /// Unit of the translation backoff, which waits 2^min(failures, 5) × 300 ms: one failure
        /// gives 600 ms, two give 1200 ms, and five or more give 9600 ms.
        /// </summary>
        private const int BaseOfDelayMilliseconds = 300;
        /// <summary>
        /// Only the newest 50 stored sentences are joined into the live text; older ones are
        /// dropped before character trimming.
        /// </summary>
        private const int CountOfSentencesUsedToDisplay = 50;
        /// <summary>
        /// Caps the backoff exponent, and also caps how far a 429 response can raise the failure
        /// count inside RequestTranslateAsync.
        /// </summary>
        private const int MaxNumberForDelayPenalty = 5;
        /// <summary>
        /// Font size runs from 16 to 64 in steps of 4, so twelve presses cover the whole range.
        /// </summary>
        private const double MinSubtitleFontSize = 16;
        private const double MaxSubtitleFontSize = 64;
        private const double FontSizeStep = 4;
        /// <summary>
        /// In FullScreen and Mirror the character budget is interpolated from 300 at the smallest
        /// font down to 120 at the largest; Normal always uses 120.
        /// </summary>
        private const int FullScreenMaxCharacterCountMin = 120;
        private const int FullScreenMaxCharacterCountMax = 300;
        private const int NormalMaxCharacterCount = 120;

        public string SourceLanguage { get; set; } = "en-US";
        public LiveTranslationModel LiveTranslation { get; set; } = new();

        private readonly ExceptionHandler _exceptionHandler;
        private readonly GlobalStateModel _globalState;
        private readonly MeetingPostProcessor _meetingPostProcessor;
        private readonly OverlayModel _overlay;
        private readonly ILocalStorageService _localStorageService;
        private readonly IValvaTorpiService _valvaTorpiService;
        private readonly INavigationManager _navigationManager;
        /// <summary>
        /// Speaker ids in first-seen order; a speaker's position in this list becomes its
        /// SpeakerIndex.
        /// </summary>
        private readonly List<string> _speakerIds = new();
        /// <summary>
        /// Passed unchanged to every AsrSession that StartRecord creates.
        /// </summary>
        private readonly int _inputDevice = -1;
        /// <summary>
        /// Serialises appends to Sentences and writes of translation results, which come from the
        /// session callback and from background translation tasks.
        /// </summary>
        private readonly object _sentencesLock = new object();

        /// <summary>
        /// Null before StartRecord and after CloseSession; the noise-reduction setters dereference
        /// it without a check.
        /// </summary>
        private AsrSession? _session;
        /// <summary>
        /// Non-null only while the countdown runs; StartCountdown returns early when it is set, so
        /// a second load cannot start a second timer.
        /// </summary>
        private Timer? _timer;

        private AvaloniaList<SentenceModel> _sentences = new AvaloniaList<SentenceModel>();
        private bool _isInputNoiseReduction;
        private bool _isLoopbackNoiseReduction;
        /// <summary>
        /// Set by the first stored sentence; StopMeetingAsync does nothing until this is true.
        /// </summary>
        private bool _isStartBilling;
        /// <summary>
        /// While a duration update is in flight, further update requests are dropped, not queued.
        /// </summary>
        private bool _isUpdating;
        private int _timeElapsedSeconds;
        private int _timeRemainingSeconds;
        private float _liveStartTime;
        private string[] _liveSourceLanguages = Array.Empty<string>();
        private string _meetingTitle = "meeting";
        private string _liveTranscriptSentence = string.Empty;
        private string _liveTranslationSentence = string.Empty;
        private bool _isEditableMeetingTitleVisible;
        private bool _isReadonlyMeetingTitleVisible = true;
        private bool _isRecognizing = true;
        /// <summary>
        /// Grid columns of the two sentence panes; SwapSentences exchanges them (0 and 2 at start).
        /// </summary>
        private int _sentence1Column;
        private int _sentence2Column = 2;
        private DisplayMode _currentDisplayMode = DisplayMode.Normal;
        private LanguageMode _selectedLanguageMode;
        private double _subtitleFontSize = 32;

        public PageRecordViewModel(
            INavigationManager navigationManager,
            IValvaTorpiService valvaTorpiService,
            OverlayModel overlay,
            MeetingPostProcessor meetingPostProcessor,
            ILocalStorageService localStorageService,
            GlobalStateModel globalState,
            ExceptionHandler exceptionHandler
        )
        {
            _navigationManager = navigationManager;
            _valvaTorpiService = valvaTorpiService;
            _overlay = overlay;
            _meetingPostProcessor = meetingPostProcessor;
            _localStorageService = localStorageService;
            _globalState = globalState;
            _exceptionHandler = exceptionHandler;

            CompleteRecordingCommand = ReactiveCommand.Create(ShowCompleteRecordingPopup);
            ClickLiveTranslationCommand = ReactiveCommand.Create(HandleLiveTranslation);
            // Flips only between FullScreen and Normal, so from Mirror the toggle goes to
            // FullScreen; the lambda returns the mode it set.
            ToggleFullScreenCommand = ReactiveCommand.Create<DisplayMode>(() =>
            {
                var nextMode = CurrentDisplayMode == DisplayMode.FullScreen ? DisplayMode.Normal : DisplayMode.FullScreen;
                CurrentDisplayMode = nextMode;
                return nextMode;
            });
            ChangeDisplayModeCommand = ReactiveCommand.Create<DisplayMode>(mode => { CurrentDisplayMode = mode; });
            // Clamped to the range: at 62 an increase gives 64, not 66; at 18 a decrease gives 16.
            IncreaseFontSizeCommand = ReactiveCommand.Create<double>(() => SubtitleFontSize = Math.Min(MaxSubtitleFontSize, SubtitleFontSize + FontSizeStep));
            DecreaseFontSizeCommand = ReactiveCommand.Create<double>(() => SubtitleFontSize = Math.Max(MinSubtitleFontSize, SubtitleFontSize - FontSizeStep));
            SwapSentencesCommand = ReactiveCommand.Create(SwapSentences);

            // IsTranslationVisible is computed from LiveTranslation.IsEnabled, so its change must
            // be raised by hand whenever that flag changes.
            LiveTranslation.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(LiveTranslation.IsEnabled))
                    this.RaisePropertyChanged(nameof(IsTranslationVisible));
            };
        }

        public float LiveStartTime
        {
            get => _liveStartTime;
            set => this.RaiseAndSetIfChanged(ref _liveStartTime, value);
        }

        public ICommand ToggleFullScreenCommand { get; }
        public ICommand ChangeDisplayModeCommand { get; }
        public ICommand IncreaseFontSizeCommand { get; }
        public ICommand DecreaseFontSizeCommand { get; }
        public ICommand CompleteRecordingCommand { get; }
        public ICommand ClickLiveTranslationCommand { get; }
        public ICommand SwapSentencesCommand { get; }

        public bool IsIxvetoMode => App.AppSettings.Mode == DeviceMode.Ixveto;

        public bool IsReadonlyMeetingTitleVisible
        {
            get => _isReadonlyMeetingTitleVisible;
            set => this.RaiseAndSetIfChanged(ref _isReadonlyMeetingTitleVisible, value);
        }

        public DisplayMode CurrentDisplayMode
        {
            get => _currentDisplayMode;
            set
            {
                // The lines below run on every assignment, even when the mode is unchanged.
                this.RaiseAndSetIfChanged(ref _currentDisplayMode, value);
                // The app version overlay is shown only in Normal mode.
                _overlay.AppVersionViewManager.ViewModel.IsVisible = value == DisplayMode.Normal;
                this.RaisePropertyChanged(nameof(MaxCharacterCount));
                // Re-trims the current live text to the budget of the new mode right away.
                UpdateLiveTextProperties();
            }
        }

        public IEnumerable<DisplayMode> AvailableDisplayModes
        {
            get
            {
                // Built on each read; Mirror is offered only in Bilingual mode.
                var modes = Enum.GetValues<DisplayMode>().ToList();
                if (SelectedLanguageMode != LanguageMode.Bilingual)
                    modes.Remove(DisplayMode.Mirror);
                return modes;
            }
        }

        /// <summary>
        /// The translation pane shows in bilingual mode, or in any other mode once live translation
        /// is enabled.
        /// </summary>
        public bool IsTranslationVisible => SelectedLanguageMode == LanguageMode.Bilingual || LiveTranslation.IsEnabled;
        public bool IsBilingualMode => SelectedLanguageMode == LanguageMode.Bilingual;
        public bool IsMonolingualMode => SelectedLanguageMode == LanguageMode.Monolingual;
        public bool IsLiveTranslationToggleVisible => !IsIxvetoMode && IsMonolingualMode;
        public bool IsLiveTranslationToggleVisibleInIxvetoMode => IsIxvetoMode && IsMonolingualMode;

        public int MaxCharacterCount
        {
            get
            {
                // Worked example at font 32: (32 − 16) × (300 − 120) / (64 − 16) = 60, and 300 −
                // 60 = 240 characters; the int cast truncates any fraction.
                return CurrentDisplayMode == DisplayMode.FullScreen || CurrentDisplayMode == DisplayMode.Mirror
                    ? (int)(FullScreenMaxCharacterCountMax - (SubtitleFontSize - MinSubtitleFontSize) * (FullScreenMaxCharacterCountMax - FullScreenMaxCharacterCountMin) / (MaxSubtitleFontSize - MinSubtitleFontSize))
                    : NormalMaxCharacterCount;
            }
        }

        public double SubtitleFontSize
        {
            get => _subtitleFontSize;
            set
            {
                this.RaiseAndSetIfChanged(ref _subtitleFontSize, value);
                // Only raises the new budget; existing live text is re-trimmed on the next message
                // or translation update.
                this.RaisePropertyChanged(nameof(MaxCharacterCount));
            }
        }

        public bool IsRecognizing
        {
            get => _isRecognizing;
            set => this.RaiseAndSetIfChanged(ref _isRecognizing, value);
        }

        public bool IsEditableMeetingTitleVisible
        {
            get => _isEditableMeetingTitleVisible;
            set
            {
                this.RaiseAndSetIfChanged(ref _isEditableMeetingTitleVisible, value);
                // Runs on every assignment of false, even when it was already false, and does not
                // wait for the rename to finish.
                if (!value)
                    Task.Run(RenameMeetingAsync);
            }
        }

        private async Task RenameMeetingAsync()
        {
            // Returns when there is no session to rename.
            if (_session?.MeetingId is null) return;
            string? apiAlias = _localStorageService.Data.WorkspaceAlias;
            try
            {
                await _valvaTorpiService.RenameMeetingAsync(_session.MeetingId,
                    new RenameMeetingRequestModel() { Name = MeetingTitle }, apiAlias);
            }
            catch (RefreshTokenException e)
            {
                // A refresh-token failure is logged at info level and ends in a forced logout, not
                // an error screen.
                SentrySdk.CaptureMessage(e.Message, SentryLevel.Info);
                await _navigationManager.ForceLogoutAsync();
            }
            catch (Exception e)
            {
                // Meeting id, title and workspace alias are added to the wrapped exception so the
                // report shows what was being renamed.
                string message = $"meeting ID: {_session.MeetingId}, name: {MeetingTitle}, workspace alias: {apiAlias}";
                var exception = new Exception(message, e);
                SentrySdk.CaptureException(exception);
                App.Logger.PrintExceptionDetails(exception);
                // The retry handler reruns the whole rename with the title current at retry time.
                _overlay.ErrorViewManager.OnRetry += async () =>
                {
                    await Task.Delay(1);
                    await RenameMeetingAsync();
                };
                _overlay.ErrorViewManager.Show(new AppException(e.Message + ". " + message,
                    ErrorCode.PageReviewMeetingRenameMeetingFail, e));
            }
        }

        public LanguageMode SelectedLanguageMode
        {
            get => _selectedLanguageMode;
            set
            {
                this.RaiseAndSetIfChanged(ref _selectedLanguageMode, value);
                this.RaisePropertyChanged(nameof(IsTranslationVisible));
                this.RaisePropertyChanged(nameof(IsBilingualMode));
                this.RaisePropertyChanged(nameof(IsMonolingualMode));
                this.RaisePropertyChanged(nameof(IsLiveTranslationToggleVisible));
                this.RaisePropertyChanged(nameof(IsLiveTranslationToggleVisibleInIxvetoMode));
                this.RaisePropertyChanged(nameof(AvailableDisplayModes));
                // Mirror is not offered outside bilingual mode, so leaving bilingual while in
                // Mirror falls back to Normal.
                if (value != LanguageMode.Bilingual && CurrentDisplayMode == DisplayMode.Mirror)
                    CurrentDisplayMode = DisplayMode.Normal;
            }
        }

        public string[] LiveSourceLanguages
        {
            get => _liveSourceLanguages;
            set
            {
                // The two derived language properties below are raised with it; each returns an
                // empty string when the array is too short.
                this.RaiseAndSetIfChanged(ref _liveSourceLanguages, value);
                this.RaisePropertyChanged(nameof(LiveSourceLanguage1));
                this.RaisePropertyChanged(nameof(LiveSourceLanguage2));
            }
        }

        public string LiveSourceLanguage1 => LiveSourceLanguages.Length > 0 ? LiveSourceLanguages[0] : string.Empty;
        public string LiveSourceLanguage2 => LiveSourceLanguages.Length > 1 ? LiveSourceLanguages[1] : string.Empty;

        public int Sentence1Column
        {
            get => _sentence1Column;
            set => this.RaiseAndSetIfChanged(ref _sentence1Column, value);
        }

        public int Sentence2Column
        {
            get => _sentence2Column;
            set => this.RaiseAndSetIfChanged(ref _sentence2Column, value);
        }

        public string MeetingTitle
        {
            get => _meetingTitle;
            set => this.RaiseAndSetIfChanged(ref _meetingTitle, value);
        }

        public int TimeRemainingSeconds
        {
            get => _timeRemainingSeconds;
            set => this.RaiseAndSetIfChanged(ref _timeRemainingSeconds, value);
        }

        public int TimeElapsedSeconds
        {
            get => _timeElapsedSeconds;
            set => this.RaiseAndSetIfChanged(ref _timeElapsedSeconds, value);
        }

        public AvaloniaList<SentenceModel> Sentences
        {
            get => _sentences;
            set => this.RaiseAndSetIfChanged(ref _sentences, value);
        }

        public string LiveTranscriptSentence
        {
            get => _liveTranscriptSentence;
            set => this.RaiseAndSetIfChanged(ref _liveTranscriptSentence, value);
        }

        public bool IsInputNoiseReduction
        {
            get => _isInputNoiseReduction;
            set
            {
                // Requires a live session; the value goes to the session before the bound field
                // changes.
                _session!.IsInputAudioDeviceDenoise = value;
                // The field updates only when the session's value after the write differs from the
                // old field value.
                if (_session.IsInputAudioDeviceDenoise != _isInputNoiseReduction)
                    this.RaiseAndSetIfChanged(ref _isInputNoiseReduction, value);
            }
        }

        public bool IsLoopbackNoiseReduction
        {
            get => _isLoopbackNoiseReduction;
            set
            {
                _session!.IsLoopbackAudioDeviceDenoise = value;
                if (_session.IsLoopbackAudioDeviceDenoise != _isLoopbackNoiseReduction)
                    this.RaiseAndSetIfChanged(ref _isLoopbackNoiseReduction, value);
            }
        }

        public string LiveTranslationSentence
        {
            get => _liveTranslationSentence;
            set => this.RaiseAndSetIfChanged(ref _liveTranslationSentence, value);
        }

        /// <summary>
        /// Shared by every concurrent translation task; any success resets it to zero, and each
        /// failure lengthens the next wait for all sentences.
        /// </summary>
        public int NumberOfConsecutiveFailures { get; private set; }

        public override void OnWillFocus(JObject? routeParams = null)
        {
            // With no route parameters the previous languages and modes are kept.
            if (routeParams != null)
            {
                SourceLanguage = (string)routeParams["sourceLanguage"]!;
                LiveTranslation.TargetLanguage = (string)routeParams["targetLanguage"]!;
                LiveTranslation.IsToggleEnabled = LiveTranslation.IsEnabled = (bool)routeParams["isLiveTranslationOpen"]!;
                SelectedLanguageMode = (LanguageMode)(int)routeParams["languageMode"]!;
                // When liveSourceLanguages is absent, the single source language is used, so
                // LiveSourceLanguage1 still has a value.
                if (routeParams["liveSourceLanguages"] != null)
                    LiveSourceLanguages = routeParams["liveSourceLanguages"]!.ToObject<string[]>() ?? Array.Empty<string>();
                else
                    LiveSourceLanguages = new[] { SourceLanguage };
            }
        }

        public override void OnFocus()
        {
            App.SleepInhibitor?.Enable("App is running");
            LiveTranscriptSentence = string.Empty;
            // The title must be set before StartRecord, because the audio file name is built from
            // it.
            MeetingTitle = StringHelper.CreateMeetingTitle();
            StartRecord();
        }

        public override void OnBlur()
        {
            App.SleepInhibitor?.Disable();
            // The timer is stopped before the session closes, so no tick can trigger
            // StopRecordAsync against a closed session.
            StopCountdown();
            CloseSession();
        }

        private void StartRecord()
        {
            App.Logger.Info("StartRecord");
            // Without a source language no session is created; the error overlay's retry navigates
            // back.
            if (string.IsNullOrEmpty(SourceLanguage))
            {
                _overlay.ErrorViewManager.OnRetry += _navigationManager.GoBack;
                _overlay.ErrorViewManager.Show(new AppException("page record miss source language in StartRecord",
                    ErrorCode.PageRecordMissSourceLanguage));
                return;
            }
            _overlay.LoadingViewManager.ToggleDisplay(true);
            // Clears the duration and the meeting cache from any earlier recording before the new
            // session begins.
            MeetingPostProcessor.CurrentDuration = 0;
            _localStorageService.SetData(currentMeetingInfo: new MeetingCacheModel());
            _overlay.LoadingViewManager.SetMessage("Creating ASR Session...");
            // Any earlier session is closed before it is replaced.
            CloseSession();
            string audioFileName = _meetingTitle + ".mp3";
            _session = new AsrSession(_inputDevice, audioFileName, LiveSourceLanguages, SelectedLanguageMode, _valvaTorpiService,
                _localStorageService, _globalState, _navigationManager, _exceptionHandler);
            // Handlers are attached before Start, so events raised from Start onward reach them.
            _session.OnMessageResult += OnMessage;
            _session.OnLoaded += OnAsrLoaded;
            _session.OnSpeechError += OnAsrError;
            App.CurrentAsrSession = _session;
            _session.Start(_overlay.LoadingViewManager);
        }

        private void OnMessage(JObject? message)
        {
            if (message == null)
            {
                App.Logger.Error("OnMessage message object is null.");
                return;
            }

            var idToken = message["id"];
            var textToken = message["txt"];
            var startToken = message["start"];
            var endToken = message["end"];

            string language = message["language"]?.ToString() ?? string.Empty;
            JObject? translations = message["translations"] as JObject;

            string speech = textToken?.ToString() ?? string.Empty;
            // Blank recognition text is ignored entirely, including for LiveStartTime and
            // IsRecognizing.
            if (speech.IsNullOrBlank())
                return;
            string id = idToken?.ToString() ?? "Unknown";

            int idx = -1;
            int sentenceIndex = 0;
            // Only messages carrying both start and end are stored as sentences; others are shown
            // as interim text only.
            if (startToken != null && endToken != null)
            {
                _isStartBilling = true;
                _globalState.IsStartBilling = true;
                if (id != "Unknown")
                {
                    // Speaker ids map to stable indexes: ids A, B, A give 0, 1, 0. An id of
                    // "Unknown" keeps index −1.
                    idx = _speakerIds.FindIndex(cId => cId == id);
                    if (idx == -1)
                    {
                        _speakerIds.Add(id);
                        idx = _speakerIds.Count - 1;
                    }
                }

                string textTranslation = "";
                string targetLanguage = "";

                if (SelectedLanguageMode == LanguageMode.Bilingual && translations != null)
                {
                    // The translation is the first property whose key differs from the sentence's
                    // language. For language "en-US" with keys "en-US" and "ja-JP", the "ja-JP"
                    // text is used.
                    var translation = translations.Properties().FirstOrDefault(p => p.Name != language);
                    textTranslation = translation?.Value?.ToString() ?? string.Empty;
                    targetLanguage = translation?.Name ?? string.Empty;
                }

                lock (_sentencesLock)
                {
                    // The index equals the list position; translation tasks later address the
                    // sentence by it, which holds only while the list is append-only.
                    sentenceIndex = Sentences.Count;
                    var sentence = new SentenceModel
                    {
                        Index = sentenceIndex,
                        SpeakerId = id,
                        SpeakerIndex = idx,
                        TextTranslation = textTranslation,
                        TextSpeech = speech,
                        Language = language,
                        TargetLanguage = targetLanguage,
                        StartTime = (float)startToken,
                        EndTime = (float)endToken,
                        IsTranslationSuccess = true,
                        IsLatestSentence = true
                    };
                    if (Sentences.Count > 0)
                    {
                        // Replacing the item, instead of editing it in place, makes the list raise
                        // a change notification for that slot, so views showing the
                        // latest-sentence flag refresh.
                        var lastSentence = Sentences[^1].Clone();
                        lastSentence.IsLatestSentence = false;
                        Sentences[^1] = lastSentence;
                    }
                    Sentences.Add(sentence);
                    UpdateLiveTextProperties();
                    // The end time is recorded in whole seconds; see UpdateMeetingCache for the
                    // duration push.
                    UpdateMeetingCache(MeetingCacheStatus.InProgress, (int?)endToken);
                }

                if (SelectedLanguageMode == LanguageMode.Monolingual && LiveTranslation.IsEnabled)
                {
                    // The translation request starts after the lock is released and runs off the
                    // calling thread.
                    Task.Run(async () => await UpdateTranslationOfSentenceBackoffAsync(speech, sentenceIndex));
                }
            }

            else
            {
                // In the interim branch nothing is stored; the interim text is appended to the
                // joined stored text for display only.
                string lang0 = LiveSourceLanguages.Length > 0 ? LiveSourceLanguages[0] : "";
                string lastSpeech = speech;
                string lastTranslation = "";

                if (SelectedLanguageMode == LanguageMode.Bilingual && LiveSourceLanguages.Length >= 2)
                {
                    string lang1 = LiveSourceLanguages[1];
                    var translationProp = translations?.Properties().FirstOrDefault(p => p.Name != language);
                    string translatedText = translationProp?.Value?.ToString() ?? string.Empty;

                    // Keeps each column in one language: if the interim text is in the second live
                    // language, its translation goes left and the original goes right. With
                    // languages [en, ja], a Japanese interim shows its English translation on the
                    // left.
                    if (language == lang1)
                    {
                        lastSpeech = translatedText;
                        lastTranslation = speech;
                    }
                    else
                    {
                        lastSpeech = speech;
                        lastTranslation = translatedText;
                    }
                }

                var displaySentences = Sentences.TakeLast(CountOfSentencesUsedToDisplay).ToList();

                string leftFlow;
                string rightFlow;
                if (SelectedLanguageMode == LanguageMode.Bilingual && LiveSourceLanguages.Length >= 2)
                {
                    // Stored sentences use the same column rule: text in the first language on the
                    // left, the other language on the right.
                    leftFlow = string.Join(" ", displaySentences.Select(s => s.Language == lang0 ? s.TextSpeech : s.TextTranslation));
                    rightFlow = string.Join(" ", displaySentences.Select(s => s.Language == lang0 ? s.TextTranslation : s.TextSpeech));
                }
                else
                {
                    leftFlow = string.Join(" ", displaySentences.Select(x => x.TextSpeech));
                    rightFlow = string.Join(" ", displaySentences.Select(x => x.TextTranslation));
                }

                string newSpeechText = string.IsNullOrEmpty(leftFlow) ? lastSpeech : leftFlow + " " + lastSpeech;
                // Trimming keeps the tail: a 130-character text with a 120 budget loses its first
                // 10 characters.
                LiveTranscriptSentence = newSpeechText.Length > MaxCharacterCount
                    ? newSpeechText.Substring(newSpeechText.Length - MaxCharacterCount)
                    : newSpeechText;

                // Interim translation text is shown only in bilingual mode; in monolingual live
                // translation the right pane changes only when a stored sentence's translation
                // arrives.
                if (SelectedLanguageMode == LanguageMode.Bilingual)
                {
                    string newTransText = string.IsNullOrEmpty(rightFlow) ? lastTranslation : rightFlow + " " + lastTranslation;
                    LiveTranslationSentence = newTransText.Length > MaxCharacterCount
                        ? newTransText.Substring(newTransText.Length - MaxCharacterCount)
                        : newTransText;
                }
            }

            // An interim message without a start time falls back to the last stored sentence's end
            // time.
            if (startToken != null)
                LiveStartTime = (float)startToken;
            else if (Sentences.Count > 0)
                LiveStartTime = Sentences[^1].EndTime;

            // True while there is no transcript text to show.
            IsRecognizing = string.IsNullOrWhiteSpace(LiveTranscriptSentence);
        }

        private void HandleLiveTranslation()
        {
            // With the toggle enabled, the popup receives TranslateSentencesWithEmptyTranslation
            // as a callback, so sentences captured earlier can be translated; otherwise
            // translation is switched off.
            if (LiveTranslation.IsToggleEnabled)
                _overlay.PopupEnableLiveTranslationViewManager.Show(LiveTranslation, _localStorageService, TranslateSentencesWithEmptyTranslation, LiveSourceLanguages);
            else
                LiveTranslation.IsEnabled = false;
        }

        private void TranslateSentencesWithEmptyTranslation()
        {
            // Skips sentences that already have a translation or a request in flight, and starts
            // one task per remaining sentence.
            foreach (var sentence in Sentences.Where(x => string.IsNullOrEmpty(x.TextTranslation) && x.IsWaitingForTranslationResponse == false))
            {
                Task.Run(async () => await UpdateTranslationOfSentenceBackoffAsync(sentence.TextSpeech, sentence.Index));
            }
        }

        private async Task UpdateTranslationOfSentenceBackoffAsync(string speech, int sentenceIndex, int retryCount = 0)
        {
            // A sentence gets at most three requests (retryCount 0, 1 and 2); after that it is
            // marked failed and no longer waiting.
            if (retryCount >= 3)
            {
                App.Logger.Info($"Max retries reached for sentence translation at index {sentenceIndex}");
                Sentences[sentenceIndex].IsTranslationSuccess = false;
                Sentences[sentenceIndex].IsWaitingForTranslationResponse = false;
                return;
            }

            // Marked as waiting before the backoff delay, so a backlog run started meanwhile skips
            // this sentence.
            Sentences[sentenceIndex].IsWaitingForTranslationResponse = true;
            if (NumberOfConsecutiveFailures > 0)
            {
                // The delay uses the shared failure count: with 3 consecutive failures it waits
                // 2^3 × 300 = 2400 ms.
                await Task.Delay((int)Math.Pow(2, Math.Min(NumberOfConsecutiveFailures, MaxNumberForDelayPenalty)) * BaseOfDelayMilliseconds);
            }

            var (translation, isSuccess) = await RequestTranslateAsync(speech);

            // Results are written under the same lock as appends, and the cache is rewritten with
            // the new translation.
            lock (_sentencesLock)
            {
                Sentences[sentenceIndex].TextTranslation = translation;
                Sentences[sentenceIndex].IsTranslationSuccess = isSuccess;
                Sentences[sentenceIndex].IsWaitingForTranslationResponse = false;
                UpdateMeetingCache(MeetingCacheStatus.InProgress);
            }

            if (isSuccess)
            {
                NumberOfConsecutiveFailures = 0;
                // Only a success resets the shared count and refreshes the live text.
                UpdateLiveTextProperties();
            }
            else
            {
                // A 429 response has already raised the count inside RequestTranslateAsync, so
                // that case raises it twice in total.
                NumberOfConsecutiveFailures++;
                await UpdateTranslationOfSentenceBackoffAsync(speech, sentenceIndex, retryCount + 1);
            }
        }

        private void UpdateMeetingCache(MeetingCacheStatus status, int? endSeconds = null)
        {
            // Without a session nothing is cached.
            if (_session is not null)
            {
                var endSecondsList = _localStorageService.Data.CurrentMeetingInfo.EndSecondsList;
                if (endSeconds != null)
                {
                    endSecondsList.Add(endSeconds.Value);
                    int maxSeconds = endSecondsList.Max();
                    // The server duration is pushed only when the newest end time is more than 5
                    // seconds past the last pushed value: with 10 pushed, an end of 16 pushes 16,
                    // while 15 does not.
                    if (maxSeconds > MeetingPostProcessor.CurrentDuration + 5)
                    {
                        Task.Run(async () => await UpdateMeetingDurationInProgressAsync(_session.MeetingId, maxSeconds));
                    }
                }

                // Stores a new cache model holding the live sentence list and the accumulated end
                // times.
                _localStorageService.SetData(
                    currentMeetingInfo: new MeetingCacheModel
                    {
                        Status = status,
                        MeetingId = _session.MeetingId,
                        RecordFileDuration = _session.RecordDuration,
                        Sentences = _sentences,
                        EndSecondsList = endSecondsList
                    });
            }
        }

        public async Task UpdateMeetingDurationInProgressAsync(int meetingId, int seconds)
        {
            // An update already in flight makes this call return at once; the next qualifying
            // sentence tries again.
            if (_isUpdating)
                return;

            _isUpdating = true;
            try
            {
                await _meetingPostProcessor.IncreaseMeetingDurationAsync(meetingId, seconds);
                // The recorded duration advances only after the server call succeeds.
                MeetingPostProcessor.CurrentDuration = seconds;
            }
            catch (RefreshTokenException e)
            {
                SentrySdk.CaptureMessage(e.Message, SentryLevel.Info);
                await _navigationManager.ForceLogoutAsync();
            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
                App.Logger.PrintExceptionDetails(e);
            }
            // Reached after success and after either handled failure, so a failed update does not
            // block later ones.
            _isUpdating = false;
        }

        private void OnAsrLoaded()
        {
            // The countdown starts only once the session reports it has loaded.
            StartCountdown();
            _overlay.LoadingViewManager.ToggleDisplay(false);
        }

        private void StartCountdown()
        {
            if (_timer is not null)
                return;
            // Starts from the full quota each time a countdown starts.
            TimeRemainingSeconds = _globalState.Quota.QuotaSeconds;
            TimeElapsedSeconds = 0;
            _timer = new Timer(1000);
            _timer.Elapsed += OnTimedEvent;
            _timer.AutoReset = true;
            _timer.Enabled = true;
            App.Logger.Info("StartCountdown timer running");
        }

        private void OnTimedEvent(object? source, ElapsedEventArgs e)
        {
            // Runs on a timer thread every second. With a quota of 3, three ticks bring it to 0,
            // and the fourth tick stops the recording.
            if (TimeRemainingSeconds > 0)
            {
                TimeElapsedSeconds += 1;
                TimeRemainingSeconds -= 1;
            }
            else
            {
                StopCountdown();
                // Blocks the timer thread until the stop and navigation finish.
                StopRecordAsync().Wait();
            }
        }

        private void OnAsrError(AppException appException)
        {
            SentrySdk.CaptureException(appException);
            App.Logger.Error($"OnAsrError errorCode = {(int)appException.Code} | message = {appException.Message}");
            // The loading overlay stays up behind the error until a retry succeeds or fails.
            _overlay.LoadingViewManager.ToggleDisplay(true);
            _overlay.ErrorViewManager.OnRetry += async () =>
            {
                try
                {
                    // A retry finishes the current meeting before starting a new session; a
                    // failure either forces logout or navigates back.
                    await StopMeetingAsync();
                    StartRecord();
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
                    _navigationManager.GoBack();
                }
            };
            _overlay.ErrorViewManager.Show(appException);
        }

        private void StopCountdown()
        {
            App.Logger.Info("StopCountdown");
            // With no timer both calls are skipped, so OnBlur and OnTimedEvent can both call this.
            _timer?.Stop();
            _timer?.Dispose();
            _timer = null;
        }

        private void ShowCompleteRecordingPopup()
        {
            _overlay.PopupViewManager.Show(new PopupProperty
            {
                CancelButtonTitle = Resources.CommonCancel,
                ConfirmButtonTitle = Resources.CommonCompleteRecording,
                Description = Resources.PopupCompleteRecordingDescription,
                Title = Resources.CommonCompleteRecording,
            }, null);
            // The stop runs only after the user confirms the popup.
            _overlay.PopupViewManager.OnConfirm += async () => await StopRecordAsync();
        }

        public async Task StopRecordAsync()
        {
            // Failures are routed to the exception handler under PageRecordStopMeetingFail, with
            // the meeting id as context.
            await _exceptionHandler.TryExecuteAsync(async () =>
            {
                await StopMeetingAsync();
                _navigationManager.GoBack();
                // Runs after navigating back, once the meeting has been stopped.
                IxvetoDeviceSwitcher.TrySetTargetDeviceAsDefaultOutputDevice(IxvetoOutputDeviceType.Stereo);
            }, ErrorCode.PageRecordStopMeetingFail, $"meeting ID: {_session?.MeetingId}");
        }

        private async Task StopMeetingAsync()
        {
            // Before any sentence has been stored, the session is not closed and post-processing
            // does not run.
            if (_isStartBilling)
            {
                CloseSession();
                // Runs after the session is closed, then resets the duration and clears the
                // meeting cache.
                await _meetingPostProcessor.StartAsync(false);
                MeetingPostProcessor.CurrentDuration = 0;
                _localStorageService.SetData(currentMeetingInfo: new MeetingCacheModel { });
            }
        }

        private void CloseSession()
        {
            _session?.Close();
            _session = null;
        }

        public async Task<(string, bool)> RequestTranslateAsync(string speech)
        {
            string tSpeech = string.Empty;
            bool isSuccess = false;
            string targetLanguage = LiveTranslation.TargetLanguage!;
            try
            {
                // A target equal to the source language returns the speech unchanged without a
                // request.
                if (targetLanguage == SourceLanguage)
                    tSpeech = speech;
                else
                    tSpeech = await _valvaTorpiService.TranslateTextAsync(new TranslateTextRequestModel() { Text = speech, LanguageCode = targetLanguage });
                // Any failure leaves an empty translation and false, which makes the caller retry.
                isSuccess = true;
            }
            catch (RefreshTokenException e)
            {
                SentrySdk.CaptureMessage(e.Message, SentryLevel.Info);
                await _navigationManager.ForceLogoutAsync();
            }
            catch (HttpRequestException e)
            {
                SentrySdk.CaptureException(new Exception($"speech: {speech}, target language: {targetLanguage}", e));
                // Only 429 responses raise the shared count here, and only while it is below the
                // cap of 5.
                if (e.StatusCode == HttpStatusCode.TooManyRequests && NumberOfConsecutiveFailures < MaxNumberForDelayPenalty)
                    NumberOfConsecutiveFailures++;
            }
            catch (Exception e)
            {
                var exception = new Exception($"speech: {speech}, target language: {targetLanguage}", e);
                SentrySdk.CaptureException(exception);
                App.Logger.PrintExceptionDetails(exception);
            }
            return (tSpeech, isSuccess);
        }

        private void SwapSentences()
        {
            int temp = Sentence1Column;
            Sentence1Column = Sentence2Column;
            Sentence2Column = temp;
        }

        private void UpdateLiveTextProperties()
        {
            // Rebuilds the live text from stored sentences only, so any interim text currently
            // shown is replaced.
            var displaySentences = _sentences.TakeLast(CountOfSentencesUsedToDisplay).ToList();
            string lang0 = LiveSourceLanguages.Length >= 1 ? LiveSourceLanguages[0] : "";

            string leftFlow;
            string rightFlow;
            if (SelectedLanguageMode == LanguageMode.Bilingual && LiveSourceLanguages.Length >= 2)
            {
                leftFlow = string.Join(" ", displaySentences.Select(s => s.Language == lang0 ? s.TextSpeech : s.TextTranslation));
                rightFlow = string.Join(" ", displaySentences.Select(s => s.Language == lang0 ? s.TextTranslation : s.TextSpeech));
            }
            else
            {
                leftFlow = string.Join(" ", displaySentences.Select(x => x.TextSpeech));
                rightFlow = string.Join(" ", displaySentences.Select(x => x.TextTranslation));
            }

            // Uses the same tail-trimming as the interim path, with the budget of the current mode
            // and font size.
            LiveTranscriptSentence = leftFlow.Length > MaxCharacterCount
                ? leftFlow.Substring(leftFlow.Length - MaxCharacterCount)
                : leftFlow;

            // The translation pane text is updated in bilingual mode or when live translation is
            // on; otherwise it keeps its last value.
            if (SelectedLanguageMode == LanguageMode.Bilingual || LiveTranslation.IsEnabled)
            {
                LiveTranslationSentence = rightFlow.Length > MaxCharacterCount
                    ? rightFlow.Substring(rightFlow.Length - MaxCharacterCount)
                    : rightFlow;
            }

            IsRecognizing = string.IsNullOrWhiteSpace(LiveTranscriptSentence);
        }
    }
}

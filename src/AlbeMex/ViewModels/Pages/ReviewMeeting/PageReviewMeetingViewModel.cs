/*
 * Drives a meeting review page. On focus it subscribes to audio player events and, off the UI
 * thread, downloads the meeting's audio, transcript, summaries and translation. Outside macOS it
 * converts the audio to WAV, then loads everything and fetches a shortened share link. Player
 * progress flows into Progress and CurrentTime, which mark the focused sentence in the speech and
 * translation tabs, while setting Progress from the view seeks the player. InitializeAsync reads
 * MeetingId, which OnWillFocus sets from the route parameters. Remote failures go to Sentry, and a
 * refresh token failure forces logout.
 */
using Avalonia.Collections;
using Flurl;
using AlbeMex.Assets;
using AlbeMex.Config;
using AlbeMex.Domain.Audio.Device;
using AlbeMex.Domain.Audio.Player;
using AlbeMex.Models;
using AlbeMex.Models.RequestModels;
using AlbeMex.Models.ResponseModels;
using AlbeMex.Services;
using AlbeMex.Services.ApiService;
using AlbeMex.Utils;
using AlbeMex.Utils.FileLoaders;
using AlbeMex.ViewModels.Overlays;
using Newtonsoft.Json.Linq;
using ReactiveUI;
using Sentry;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;

namespace AlbeMex.ViewModels.Pages.ReviewMeeting
{
    public partial class PageReviewMeetingViewModel : PageViewModelBase
    {
        /// <summary>
        /// Prefix for ids that AddParticipant creates, giving ids such as Guest-4 that GuestRegex
        /// recognises when the next number is picked.
        /// </summary>
        private const string DefaultSpeakerIdPrefix = "Guest";
        private readonly AudioConverter _audioConverter;
        private readonly OverlayModel _overlay;
        private readonly IAudioPlayer _audioPlayer;
        private readonly IDownloadFileService _downloadFileService;
        private readonly ILocalStorageService _localStorageService;
        private readonly IValvaTorpiService _valvaTorpiService;
        private readonly INavigationManager _navigationManager;
        private readonly IProcessHelper _processHelper;

        private ButtonEditParticipantsViewModel _buttonEditParticipantsControl;
        private PageViewModelBase _currentBody;
        private ReviewMeetingContentTab _currentTab;
        private DateTime _createDate;
        /// <summary>
        /// Shortened share link, filled in at the end of InitializeAsync and passed to the share
        /// popup; it stays null if initialization has not reached that step.
        /// </summary>
        private Uri? _shareLink;
        /// <summary>
        /// Result of _audioPlayer.LoadAudio; TogglePlayerStatus and StopAudio do nothing to the
        /// player while it is false.
        /// </summary>
        private bool _isAudioLoaded;
        private bool _isEditableMeetingTitleVisible;
        private bool _isNoiseReduction;
        private bool _isPlaying;
        private double _participantMaxWidth;
        private double _progress;
        private int _currentTime;
        private int _duration;
        /// <summary>
        /// Built once from the source-generated pattern and used by AddParticipant to read existing
        /// guest numbers.
        /// </summary>
        private readonly Regex _guestRegex = GuestRegex();
        private bool _isReadonlyMeetingTitleVisible = true;
        private string _meetingTitle = string.Empty;

        public PageReviewMeetingViewModel(
            INavigationManager navigationManager,
            IFileLoader<string> textFileLoader,
            IValvaTorpiService valvaTorpiService,
            IDownloadFileService downloadFileService,
            IAudioPlayer audioPlayer,
            OverlayModel overlay,
            IProcessHelper processHelper,
            ILocalStorageService localStorageService,
            ExceptionHandler exceptionHandler,
            GlobalStateModel globalState,
            AppConfigModel appConfig)
        {
            _navigationManager = navigationManager;
            _valvaTorpiService = valvaTorpiService;
            _overlay = overlay;
            // Each tab view model gets this page as its parent, along with the shared services.
            TabContents = new ReviewMeetingViewModels(this, textFileLoader, valvaTorpiService, audioPlayer, overlay, processHelper, localStorageService, navigationManager, exceptionHandler, globalState, appConfig);
            // The speech tab is the body shown until a tab command changes CurrentTab.
            _currentBody = TabContents.Speech;
            _buttonEditParticipantsControl = new ButtonEditParticipantsViewModel(this, overlay.PopupViewManager);

            _downloadFileService = downloadFileService;
            _audioPlayer = audioPlayer;
            _audioConverter = new AudioConverter(overlay.LoadingViewManager);
            _processHelper = processHelper;
            _localStorageService = localStorageService;

            GoBackCommand = ReactiveCommand.Create(_navigationManager.GoBack);
            // Task.Run lets the command return at once; the task is not awaited, so
            // OpenAudioFileDownloadLinkAsync handles its own errors.
            DownloadAudioFileCommand = ReactiveCommand.Create(() => Task.Run(async () => await OpenAudioFileDownloadLinkAsync()));
            DownloadDocumentCommand = ReactiveCommand.Create(ShowPopupDownloadDocument);
            // CreateFromTask keeps the command executing until the public flag is sent and the
            // share popup has been asked to show.
            ClickShareCommand = ReactiveCommand.CreateFromTask(ShowShareSettingPopupAsync);
            AddParticipantCommand = ReactiveCommand.Create(AddParticipant);
            ClickTabSpeechCommand = ReactiveCommand.Create(SetTabToSpeech);
            ClickTabSummaryCommand = ReactiveCommand.Create(SetTabSummary);
            ClickTabTranslationCommand = ReactiveCommand.Create(SetTabTranslation);
            TogglePlayerStatusCommand = ReactiveCommand.Create(TogglePlayerStatus);
        }

        public ReviewMeetingViewModels TabContents { get; }
        public ICommand GoBackCommand { get; }
        public ICommand DownloadAudioFileCommand { get; }
        public ICommand DownloadDocumentCommand { get; }
        public ICommand ClickShareCommand { get; }
        public ICommand AddParticipantCommand { get; }
        public ICommand ClickTabSpeechCommand { get; }
        public ICommand ClickTabSummaryCommand { get; }
        public ICommand ClickTabTranslationCommand { get; }
        public ICommand TogglePlayerStatusCommand { get; }

        /// <summary>
        /// Plain property without change notification; OnWillFocus sets it last, after the other
        /// route values.
        /// </summary>
        public int MeetingId { get; set; }

        public string MeetingTitle
        {
            get => _meetingTitle;
            set => this.RaiseAndSetIfChanged(ref _meetingTitle, value);
        }

        public int Duration
        {
            get => _duration;
            set => this.RaiseAndSetIfChanged(ref _duration, value);
        }

        public int CurrentTime
        {
            get => _currentTime;
            set => this.RaiseAndSetIfChanged(ref _currentTime, value);
        }

        public DateTime CreateDate
        {
            get => _createDate;
            set => this.RaiseAndSetIfChanged(ref _createDate, value);
        }

        public bool IsPlaying
        {
            get => _isPlaying;
            set => this.RaiseAndSetIfChanged(ref _isPlaying, value);
        }

        public double Progress
        {
            get => _progress;
            set
            {
                // Progress is a percentage of the player's length in milliseconds: 25 with a
                // player Duration of 120000 seeks to 30000 ms. The player-driven path writes
                // _progress directly, so only view-driven changes reach this seek.
                this.RaiseAndSetIfChanged(ref _progress, value);

                var seekMillisecond = (int)(0.01 * _progress * _audioPlayer.Duration);
                _audioPlayer.Seek(seekMillisecond);
                OnProgressChange(_progress);
            }
        }

        public PageViewModelBase CurrentBody
        {
            get => _currentBody;
            set => this.RaiseAndSetIfChanged(ref _currentBody, value);
        }

        public ReviewMeetingContentTab CurrentTab
        {
            get => _currentTab;
            set
            {
                this.RaiseAndSetIfChanged(ref _currentTab, value);

                // Any tab value other than Summary or Translation shows the speech tab.
                CurrentBody = value switch
                {
                    ReviewMeetingContentTab.Summary => TabContents.Summary,
                    ReviewMeetingContentTab.Translation => TabContents.Translation,
                    _ => TabContents.Speech,
                };
            }
        }

        public bool IsReadonlyMeetingTitleVisible
        {
            get => _isReadonlyMeetingTitleVisible;
            set => this.RaiseAndSetIfChanged(ref _isReadonlyMeetingTitleVisible, value);
        }

        public bool IsEditableMeetingTitleVisible
        {
            get => _isEditableMeetingTitleVisible;
            set
            {
                this.RaiseAndSetIfChanged(ref _isEditableMeetingTitleVisible, value);
                // Every assignment of false starts a rename in the background, even if the value
                // was already false, so hiding the editor saves the current MeetingTitle.
                if (!value)
                {
                    Task.Run(RenameMeetingAsync);
                }
            }
        }

        private async Task RenameMeetingAsync()
        {
            // Read before the try so the catch can put it into the error message; the
            // null-forgiving operator assumes a workspace alias is stored.
            var workspaceAlias = _localStorageService.Data.WorkspaceAlias!;
            try
            {
                await _valvaTorpiService.RenameMeetingAsync(MeetingId, new RenameMeetingRequestModel
                {
                    Name = MeetingTitle
                }, workspaceAlias);

            }
            catch (RefreshTokenException ex)
            {
                SentrySdk.CaptureMessage(ex.Message);
                await _navigationManager.ForceLogoutAsync();
            }
            catch (Exception ex)
            {
                var message = $"meeting ID: {MeetingId}, name: {MeetingTitle}, workspace alias: {workspaceAlias}";
                var finalException = new Exception(message, ex);
                SentrySdk.CaptureException(finalException);
                App.Logger.PrintExceptionDetails(finalException);

                // Retrying runs the whole rename again, sending whatever MeetingTitle holds at
                // that moment.
                _overlay.ErrorViewManager.OnRetry += async () =>
                {
                    // Avoid deadlock
                    await Task.Delay(1);
                    await RenameMeetingAsync();
                };

                _overlay.ErrorViewManager.Show(new AppException(
                    $"{ex.Message}. {message}",
                    ErrorCode.PageReviewMeetingRenameMeetingFail, ex));
            }
        }

        public ButtonEditParticipantsViewModel ButtonEditParticipantsControl
        {
            get => _buttonEditParticipantsControl;
            set => this.RaiseAndSetIfChanged(ref _buttonEditParticipantsControl, value);
        }

        /// <summary>
        /// Static and evaluated on each read from the app-wide settings.
        /// </summary>
        public static bool IsIxvetoMode => App.AppSettings.Mode == DeviceMode.Ixveto;

        public bool IsNoiseReduction
        {
            get => _isNoiseReduction;
            set
            {
                // Before the player's play task exists the assignment is ignored and the stored
                // flag keeps its value.
                if (_audioPlayer.IsPlayTaskInitialized)
                {
                    _audioPlayer.IsOutputAudioDeviceDenoise = value;

                    // In case the audio device denoise is not supported
                    if (_audioPlayer.IsOutputAudioDeviceDenoise != _isNoiseReduction)
                    {
                        // The flag changes only when the player reports a value different from the
                        // stored one, so a device that ignores the denoise request leaves the
                        // toggle as it was.
                        this.RaiseAndSetIfChanged(ref _isNoiseReduction, value);
                    }
                }
            }
        }

        /// <summary>
        /// Path of the downloaded audio; ConvertAudioFileAsync replaces it with the path returned
        /// by AudioFileLoader.
        /// </summary>
        public string? AudioFilePath { get; private set; }

        /// <summary>
        /// WAV copy used for playback on platforms other than macOS; null until
        /// ConvertAudioFileAsync runs.
        /// </summary>
        public string? WavFilePath { get; private set; }

        public double ParticipantsMaxWidth
        {
            get => _participantMaxWidth;
            set => this.RaiseAndSetIfChanged(ref _participantMaxWidth, value);
        }

        public override void OnWillFocus(JObject? routeParams = null)
        {
            if (routeParams != null)
            {
                // Expects meetingId, meetingTitle, duration and createDate keys and casts each
                // directly; MeetingId is assigned only after the others.
                var meetingId = (int)routeParams["meetingId"]!;
                App.Logger.Info($"PageReviewMeetingViewModel OnWillFocus meetingId = {meetingId}");
                MeetingTitle = (string)routeParams["meetingTitle"]!;
                Duration = (int)routeParams["duration"]!;
                CreateDate = (DateTime)routeParams["createDate"]!;
                MeetingId = meetingId;
            }
        }

        public override void OnFocus()
        {
            // These three subscriptions are removed again in OnBlur.
            _audioPlayer.OnProgress += OnAudioPlayerProgress;
            _audioPlayer.OnStateChanged += OnAudioPlayerStateChanged;
            _audioPlayer.OnError += OnAudioPlayerError;

            // Runs in the background, so OnFocus returns before downloads and loading finish.
            Task.Run(InitializeAsync);
        }

        private void OnAudioPlayerProgress(int timestamp)
        {
            // Player updates are dropped during a seek so they do not overwrite the position the
            // user chose.
            if (_audioPlayer.IsSeeking)
            {
                return;
            }

            // Writes the field and raises the notification without going through the setter, which
            // would seek the player back. A timestamp of 30000 with a player Duration of 120000
            // gives 25.
            _progress = (100.0 * timestamp) / _audioPlayer.Duration;
            this.RaisePropertyChanged(nameof(Progress));
            OnProgressChange(Progress);
        }

        private void OnAudioPlayerStateChanged(PlayerState state)
        {
            IsPlaying = state == PlayerState.Playing;
        }

        private void OnAudioPlayerError(Exception ex)
        {
            SentrySdk.CaptureException(ex);
            App.Logger.PrintExceptionDetails(ex);
            _overlay.PopupViewManager.Show(new PopupProperty
            {
                Description = Resources.PopupOutputDeviceInitializeFailedDescription,
                IsVisibleCancelButton = false,
                Title = Resources.PopupDeviceInitializeFailedTitle
            });
        }

        /// <summary>
        /// Converts a percentage to seconds: 25 percent of a 120000 ms player gives 30 seconds and
        /// CurrentTime 30.
        /// </summary>
        private void OnProgressChange(double percentage)
        {
            // In the float the sentences' start times are: a seek to a sentence's start lands on it.
            var seconds = (float)((0.01 * percentage) * _audioPlayer.Duration / 1000);
            CurrentTime = (int)Math.Round(seconds);
            SetSentenceFocus(seconds, TabContents.Speech.Sentences);
            SetSentenceFocus(seconds, TabContents.Translation.Sentences);
        }

        /// <summary>
        /// A sentence is focused from its own start time up to the next sentence's start. The first
        /// sentence starts its range at 0, and the last one runs to Duration + 1. With starts 0,
        /// 5.2 and 9 and a time of 6, only the second sentence is focused. An empty list changes
        /// nothing, and IsFocus is written only when it differs.
        /// </summary>
        private void SetSentenceFocus(double currentTime, AvaloniaList<SentenceModel> sentences)
        {
            for (int i = 0; i < sentences.Count; i++)
            {
                var sentence = sentences[i];
                var j = i + 1;
                var lowerRange = i == 0 ? 0 : sentence.StartTime;
                var upperRange = j < sentences.Count ? sentences[j].StartTime : Duration + 1;
                var isFocus = currentTime >= lowerRange && currentTime < upperRange;
                if (sentence.IsFocus != isFocus)
                {
                    sentence.IsFocus = isFocus;
                }
            }
        }

        /// <summary>
        /// Steps run in order: downloads, conversion outside macOS, loading, then the share link.
        /// The loading overlay is hidden on success and in both catch branches.
        /// </summary>
        private async Task InitializeAsync()
        {
            try
            {
                _overlay.LoadingViewManager.ToggleDisplay(true);

                await DownloadFilesAndUpdatePathsAsync(MeetingId);

                // macOS plays the downloaded file as is, so it skips conversion; LoadAudioAsync
                // makes the same platform choice.
                if (!RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                    await ConvertAudioFileAsync();

                await LoadFileAsync();

                // The link has the https scheme, the host from InkDomain and the path share
                // followed by MeetingId; a port of -1 leaves the port out of the URI.
                _shareLink = await _valvaTorpiService.GetReurlAsync(new ReurlRequestModel
                {
                    Uri = new UriBuilder("https", App.AppSettings.InkDomain, -1, "share")
                        .Uri.AppendPathSegments(MeetingId)
                        .ToUri()
                });
                App.Logger.Info("InitializeAsync done");

                _overlay.LoadingViewManager.ToggleDisplay(false);
            }
            catch (RefreshTokenException ex)
            {
                _overlay.LoadingViewManager.ToggleDisplay(false);

                SentrySdk.CaptureMessage(ex.Message);
                await _navigationManager.ForceLogoutAsync();
            }
            catch (Exception ex)
            {
                _overlay.LoadingViewManager.ToggleDisplay(false);

                SentrySdk.CaptureException(ex);
                App.Logger.PrintExceptionDetails(ex);

                // Retrying reruns the whole initialization, downloads included.
                _overlay.ErrorViewManager.OnRetry += async () =>
                {
                    // Avoid deadlock
                    await Task.Delay(1);
                    await InitializeAsync();
                };

                _overlay.ErrorViewManager.Show(new AppException(
                    ex.Message,
                    ErrorCode.PageReviewMeetingInitFail, ex));
            }
        }

        /// <summary>
        /// Downloads run one after another, audio first, and each updates the file path of its own
        /// tab.
        /// </summary>
        private async Task DownloadFilesAndUpdatePathsAsync(int meetingId)
        {
            await DownloadAudioAndUpdateAudioFilePathAsync(meetingId);
            await TabContents.Speech.DownloadTranscriptAndUpdateFilePathAsync(meetingId);
            await TabContents.Summary.DownloadSummariesAndUpdatePathsByIdAsync(meetingId);
            await TabContents.Translation.DownloadTranslationAndUpdateFilePathAsync(meetingId);
        }

        private async Task DownloadAudioAndUpdateAudioFilePathAsync(
            int meetingId)
        {
            // Meeting details are fetched again here to get the current audio download link.
            MeetingModel meeting = await _valvaTorpiService.GetMeetingAsync(meetingId, _localStorageService.Data.WorkspaceAlias!);
            AudioFilePath = await DownloadFileAsync(meetingId, meeting, FileType.Audio);
        }

        /// <summary>
        /// The local file name is the file type name plus the link's extension, so FileType.Audio
        /// with a link path ending in .m4a gives Audio.m4a. The file is stored under the stored
        /// uuid and the meeting id, with overwrite and postfix passed through unchanged.
        /// </summary>
        public async Task<string> DownloadFileAsync(
            int meetingId,
            MeetingModelBase meeting,
            FileType fileType,
            bool overwrite = false,
            int? postfix = null)
        {
            var downloadLink = meeting.DownloadLink;
            var extensionPath = Path.GetExtension(downloadLink.AbsolutePath)!;
            var fileName = fileType.ToString() + extensionPath;
            var uuid = _localStorageService.Data.Uuid!;
            var downloadedFilePath = await _downloadFileService.DownloadMeetingFileAsync(
                downloadLink.AbsoluteUri,
                fileName,
                uuid,
                meetingId.ToString(),
                overwrite,
                postfix
            );

            return downloadedFilePath;
        }

        private async Task ConvertAudioFileAsync()
        {
            // AudioFilePath is first replaced by the loader's result. The WAV path is then chosen
            // in order: an existing c-audio.wav in the same directory, the audio file itself if it
            // is already WAV, and otherwise a newly converted file.
            _overlay.LoadingViewManager.SetMessage(Resources.PageReviewMeetingConvertingFile);

            AudioFilePath = await new AudioFileLoader().LoadFileAsync(AudioFilePath!);

            var dir = PathConverter.GetFileDirectoryPath(AudioFilePath);
            WavFilePath = Path.Combine(dir, "c-audio.wav");
            if (File.Exists(WavFilePath))
            {
                return;
            }

            if (FileUtils.IsWavFile(AudioFilePath))
            {
                WavFilePath = AudioFilePath;
                return;
            }

            var generatedConvertedPath = PathConverter.GeneratePathWithExtension(AudioFilePath, ".wav", "c-audio");
            _audioConverter.ConvertMedia(AudioFilePath, generatedConvertedPath);
            WavFilePath = generatedConvertedPath;
        }

        private async Task LoadFileAsync()
        {
            _overlay.LoadingViewManager.SetMessage(Resources.PageReviewMeetingLoadingFiles);

            // Audio, transcript and summary load in parallel; the translation loads only after all
            // three finish.
            await Task.WhenAll(
                Task.Run(LoadAudioAsync),
                Task.Run(TabContents.Speech.LoadTranscriptAsync),
                Task.Run(TabContents.Summary.LoadSummaryAsync)
            );
            await TabContents.Translation.LoadTranslationAsync();
        }

        private async Task LoadAudioAsync()
        {
            // Same platform split as in InitializeAsync: macOS plays the original audio, other
            // platforms the WAV file.
            var filePath = RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? AudioFilePath : WavFilePath;
            var filePathToPlay = await new AudioFileLoader().LoadFileAsync(filePath!);
            // A false result leaves _isAudioLoaded false, so play, pause and stop requests are
            // skipped.
            _isAudioLoaded = _audioPlayer.LoadAudio(filePathToPlay!);
        }

        /// <summary>
        /// Undoes OnFocus: it stops playback, removes the player handlers, destroys the summary and
        /// translation timers and clears the output device change listener.
        /// </summary>
        public override void OnBlur()
        {
            StopAudio();
            _audioPlayer.OnProgress -= OnAudioPlayerProgress;
            _audioPlayer.OnStateChanged -= OnAudioPlayerStateChanged;
            _audioPlayer.OnError -= OnAudioPlayerError;
            TabContents.Summary.DestroySummaryTimer();
            TabContents.Translation.DestroyTranslationTimer();
            AudioDevice.ClearOutputDeviceChangeListener();
        }

        public void StopAudio()
        {
            if (_isAudioLoaded)
            {
                _audioPlayer.Stop();
            }
        }

        private async Task OpenAudioFileDownloadLinkAsync()
        {
            // The alias is read before the try so the catch can include it in the error message.
            var workspaceAlias = _localStorageService.Data.WorkspaceAlias!;
            try
            {
                MeetingModel meeting = await _valvaTorpiService.GetMeetingAsync(
                    MeetingId,
                    workspaceAlias);

                // Opens the meeting's download link through the process helper instead of saving
                // the file locally.
                _processHelper.OpenLink(meeting.DownloadLink);
            }
            catch (RefreshTokenException ex)
            {
                SentrySdk.CaptureMessage(ex.Message);
                await _navigationManager.ForceLogoutAsync();
            }
            catch (Exception ex)
            {
                var message = $"meeting ID: {MeetingId}, workspace alias: {workspaceAlias}";
                var finalException = new Exception(message, ex);
                SentrySdk.CaptureException(finalException);
                App.Logger.PrintExceptionDetails(finalException);

                _overlay.ErrorViewManager.OnRetry += async () =>
                {
                    // Avoid deadlock
                    await Task.Delay(1);
                    await OpenAudioFileDownloadLinkAsync();
                };

                _overlay.ErrorViewManager.Show(new AppException(
                    $"{ex.Message}. {message}",
                    ErrorCode.PageReviewMeetingDownloadAudioFileFail, ex));
            }
        }

        private void ShowPopupDownloadDocument()
        {
            // The translation flag tells the popup whether a translation file was downloaded.
            _overlay.PopupDownloadDocumentViewManager.Show(
                _meetingTitle,
                MeetingId,
                CreateDate,
                TabContents.Translation.FilePath != null,
                _overlay.ErrorViewManager,
                _navigationManager);
        }

        private void SetTabToSpeech()
        {
            // Returning early avoids setting CurrentTab again, since its setter always reassigns
            // CurrentBody.
            if (CurrentTab.Equals(ReviewMeetingContentTab.Speech))
            {
                return;
            }

            CurrentTab = ReviewMeetingContentTab.Speech;
        }

        private void SetTabSummary()
        {
            if (CurrentTab.Equals(ReviewMeetingContentTab.Summary))
            {
                return;
            }

            CurrentTab = ReviewMeetingContentTab.Summary;
        }

        public void SetTabTranslation()
        {
            if (CurrentTab.Equals(ReviewMeetingContentTab.Translation))
            {
                return;
            }

            CurrentTab = ReviewMeetingContentTab.Translation;
        }

        private async Task ShowShareSettingPopupAsync()
        {
            // The meeting is made public before the popup opens. If that call fails it is only
            // logged, and the popup still shows, with _shareLink null if initialization did not
            // get that far.
            await TryModifyPublicMeetingAsync(true);

            _overlay.PopupShareSettingViewManager.Show(
                _shareLink,
                _processHelper,
                _valvaTorpiService,
                MeetingId,
                _overlay.ErrorViewManager,
                _navigationManager);
        }

        /// <summary>
        /// Unlike the other remote calls here, a general failure only goes to Sentry and the log,
        /// with no error overlay or retry.
        /// </summary>
        private async Task TryModifyPublicMeetingAsync(
            bool isPublic)
        {
            try
            {
                await _valvaTorpiService.PublicMeetingAsync(MeetingId, new PublicMeetingRequestModel
                {
                    IsPublic = isPublic
                });
            }
            catch (RefreshTokenException ex)
            {
                SentrySdk.CaptureMessage(ex.Message);
                await _navigationManager.ForceLogoutAsync();
            }
            catch (Exception ex)
            {
                var finalException = new Exception($"meeting ID: {MeetingId}, is public: {isPublic}", ex);
                SentrySdk.CaptureException(finalException);
                App.Logger.PrintExceptionDetails(finalException);
            }
        }

        private void AddParticipant()
        {
            // The new guest number is one more than the highest one found: Guest-1 and Guest-3
            // give Guest-4, and no matches give Guest-1. The pattern is unanchored, so any speaker
            // id containing Guest- followed by digits counts.
            int latestGuestId = 0;
            var participants = TabContents.Speech.Participants;
            foreach (var p in participants)
            {
                var match = _guestRegex.Match(p.SpeakerId);
                if (match.Success)
                {
                    var id = int.Parse(match.Groups["Id"].Value);

                    if (id > latestGuestId)
                    {
                        latestGuestId = id;
                    }
                }
            }

            // SpeakerIndex is the participant count before the add, so it equals the new speaker's
            // position in the list.
            participants.Add(new SpeakerModel
            {
                SpeakerId = $"{DefaultSpeakerIdPrefix}-{latestGuestId + 1}",
                SpeakerIndex = participants.Count,
            });
        }

        /// <summary>
        /// IsPlaying follows the player's state events, so this pauses while the player reports
        /// Playing and plays in any other state.
        /// </summary>
        public void TogglePlayerStatus()
        {
            if (!_isAudioLoaded)
            {
                return;
            }

            if (IsPlaying)
            {
                _audioPlayer.Pause();
            }
            else
            {
                _audioPlayer.Play();
            }
        }

        /// <summary>
        /// The named group Id captures the digits after Guest-, which AddParticipant parses as an
        /// int.
        /// </summary>
        [GeneratedRegex("Guest-(?<Id>\\d+)")]
        public static partial Regex GuestRegex();

        /// <summary>
        /// Groups the three tab view models. Each one receives the parent page and the services the
        /// page was given.
        /// </summary>
        public class ReviewMeetingViewModels
        {
            public ReviewMeetingViewModels(
                PageReviewMeetingViewModel parentModel,
                IFileLoader<string> textFileLoader,
                IValvaTorpiService valvaTorpiService,
                IAudioPlayer audioPlayer,
                OverlayModel overlay,
                IProcessHelper processHelper,
                ILocalStorageService localStorageService,
                INavigationManager navigationManager,
                ExceptionHandler exceptionHandler,
                GlobalStateModel globalState,
                AppConfigModel appConfig)
            {
                Speech = new TabSpeechViewModel(parentModel, valvaTorpiService, textFileLoader, audioPlayer, localStorageService, overlay.ErrorViewManager, navigationManager);
                Summary = new TabSummaryViewModel(parentModel, textFileLoader, valvaTorpiService, overlay, processHelper, localStorageService, exceptionHandler, globalState, navigationManager);
                Translation = new TabTranslationViewModel(parentModel, textFileLoader, valvaTorpiService, overlay.PopupViewManager, localStorageService, navigationManager, appConfig.MeetingTranslationLanguageOptions);
            }

            public TabSpeechViewModel Speech { get; }
            public TabSummaryViewModel Summary { get; }
            public TabTranslationViewModel Translation { get; }
        }
    }
}

/*
 * Runs the speech tab of a meeting review page: it loads a transcript file into sentence and
 * speaker lists, lets the user reassign a sentence's speaker or edit its text, and sends each
 * change to the server. Loading needs a set call order: DownloadTranscriptAndUpdateFilePathAsync
 * sets Transcript and FilePath, and only then can LoadTranscriptAsync read the file at FilePath. A
 * speaker change takes two commands: ClickSpeakerLabelCommand stores a sentence index, and
 * SelectSpeakerCommand later uses it. After a successful upload the meeting ID is stored locally,
 * so the next download overwrites the cached file.
 */
using Avalonia.Collections;
using Avalonia;
using Avalonia.Controls;
using AlbeMex.Domain.Audio.Player;
using AlbeMex.Models;
using AlbeMex.Models.RequestModels;
using AlbeMex.Models.ResponseModels;
using AlbeMex.Services;
using AlbeMex.Services.ApiService;
using AlbeMex.Utils;
using AlbeMex.ViewModels.Overlays;
using ReactiveUI;
using Sentry;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace AlbeMex.ViewModels.Pages.ReviewMeeting;

public class TabSpeechViewModel : PageViewModelBase
{
    private readonly ErrorViewManager _errorViewManager;
    private readonly PageReviewMeetingViewModel _pageReviewMeetingViewModel;
    private readonly IAudioPlayer _audioPlayer;
    private readonly IFileLoader<string> _textFileLoader;
    private readonly ILocalStorageService _localStorageService;
    private readonly IValvaTorpiService _valvaTorpiService;
    private readonly INavigationManager _navigationManager;
    /// <summary>
    /// Holds the sentence index from the last clicked speaker label, matched against
    /// SentenceModel.Index rather than a list position; it stays 0 until a label is clicked.
    /// </summary>
    private int _indexOfClickedSpeakerLabel;

    private AvaloniaList<SpeakerModel> _participants = new AvaloniaList<SpeakerModel>();
    private AvaloniaList<SentenceModel> _sentences = new AvaloniaList<SentenceModel>();

    public TabSpeechViewModel(
        PageReviewMeetingViewModel pageReviewMeetingViewModel,
        IValvaTorpiService valvaTorpiService,
        IFileLoader<string> textFileLoader,
        IAudioPlayer audioPlayer,
        ILocalStorageService localStorageService,
        ErrorViewManager errorViewManager,
        INavigationManager navigationManager)
    {
        _valvaTorpiService = valvaTorpiService;
        _textFileLoader = textFileLoader;
        _audioPlayer = audioPlayer;
        _localStorageService = localStorageService;
        _pageReviewMeetingViewModel = pageReviewMeetingViewModel;
        _errorViewManager = errorViewManager;
        _navigationManager = navigationManager;

        SelectSpeakerCommand = ReactiveCommand.CreateFromTask<Button>(SelectSpeakerAsync);
        ClickSpeakerLabelCommand = ReactiveCommand.Create<int>(SetIndexOfClickedSpeakerLabel);
        EditTextSpeechCommand = ReactiveCommand.Create<SentenceModel>(SetSentenceEditing);
        CompleteEditingTextSpeechCommand = ReactiveCommand.CreateFromTask<SentenceModel>(CompleteEditingSentenceAsync);
        ClickTextSpeechCommand = ReactiveCommand.Create<SentenceModel>(SetSentenceFocused);
    }

    public ICommand SelectSpeakerCommand { get; }
    public ICommand ClickSpeakerLabelCommand { get; }
    public ICommand EditTextSpeechCommand { get; }
    public ICommand CompleteEditingTextSpeechCommand { get; }
    public ICommand ClickTextSpeechCommand { get; }

    public AvaloniaList<SentenceModel> Sentences
    {
        get => _sentences;
        set => this.RaiseAndSetIfChanged(ref _sentences, value);
    }

    public AvaloniaList<SpeakerModel> Participants
    {
        get => _participants;
        set => this.RaiseAndSetIfChanged(ref _participants, value);
    }

    public string? FilePath { get; set; }
    /// <summary>
    /// Stays unassigned until DownloadTranscriptAndUpdateFilePathAsync runs, yet
    /// ReloadTranscriptAsync reads Transcript.Id.
    /// </summary>
    public TranscriptModel Transcript { get; set; } = null!;

    private async Task SelectSpeakerAsync(Button button)
    {
        // Nothing changes and no server call is made if the button is not bound to a SpeakerModel,
        // if no sentence has the clicked index, or if the chosen speaker is already the sentence's
        // speaker.
        if (button.DataContext is SpeakerModel speaker)
        {
            var sentence = Sentences.FirstOrDefault(x => x.Index == _indexOfClickedSpeakerLabel);
            var speakerId = speaker.SpeakerId;

            if (sentence != null)
            {
                if (sentence.SpeakerId != speakerId)
                {
                    UpdateSpeakerOfSentences(sentence, speakerId);

                    // call api modify transcript
                    await ReloadTranscriptAsync();
                }
            }
        }
    }

    private void UpdateSpeakerOfSentences(SentenceModel sentence, string speakerId)
    {
        sentence.SpeakerId = speakerId;
        // First throws if speakerId is not in Participants, which LoadTranscriptAsync builds from
        // the loaded sentences.
        sentence.SpeakerIndex = Participants.First(x => x.SpeakerId == speakerId).SpeakerIndex;

        // The same index finds the matching sentence in the translation tab, so both tabs show the
        // same speaker; if that tab has no such sentence, only this tab changes.
        var sentenceInOtherTab = _pageReviewMeetingViewModel.TabContents.Translation.Sentences
            .FirstOrDefault(x => x.Index == _indexOfClickedSpeakerLabel);
        if (sentenceInOtherTab != null)
        {
            sentenceInOtherTab.SpeakerId = speakerId;
            sentenceInOtherTab.SpeakerIndex = sentence.SpeakerIndex;
        }
    }

    public async Task ReloadTranscriptAsync()
    {
        var meetingId = _pageReviewMeetingViewModel.MeetingId;
        var transcriptId = Transcript.Id;
        var workspaceAlias = _localStorageService.Data.WorkspaceAlias;
        try
        {
            // The whole sentence list is sent as the new content, not just the edited sentence.
            await _valvaTorpiService.ModifyTranscriptAsync(
                    meetingId,
                    transcriptId,
                    new ModifyTranscriptRequestModel
                    {
                        Content = Sentences.ToSpeechSegments()
                    },
                    workspaceAlias);

            // Runs only after the upload succeeds, so the next download replaces the locally
            // cached transcript file.
            UpdateMeetingIdsOfNeedReloadTranscript(meetingId);

            // The list instance is unchanged, so raising the notification by hand makes bindings
            // re-read the edited sentences.
            this.RaisePropertyChanged(nameof(Sentences));
        }
        catch (RefreshTokenException ex)
        {
            // A refresh token failure is only logged at Info level and ends in a forced logout,
            // with no error view.
            SentrySdk.CaptureMessage(ex.Message, SentryLevel.Info);
            await _navigationManager.ForceLogoutAsync();
        }
        catch (Exception ex)
        {
            var exMsg = $"meeting ID: {meetingId}, transcript ID: {transcriptId}, workspace alias: {workspaceAlias}";
            var exception = new Exception(exMsg, ex);
            SentrySdk.CaptureException(exception);
            App.Logger.PrintExceptionDetails(exception);

            var error = new AppException(ex.Message + ". " + exMsg, ErrorCode.PageReviewMeetingModifyTranscriptFail, ex);
            // Retrying calls this method again, which re-sends whatever Sentences holds at that
            // moment.
            _errorViewManager.OnRetry += async () =>
            {
                await Task.Delay(1);
                await ReloadTranscriptAsync();
            };
            _errorViewManager.Show(error);
        }
    }

    private void UpdateMeetingIdsOfNeedReloadTranscript(int meetingId)
    {
        _localStorageService.Data.MeetingIdsOfNeedReloadTranscript.Add(meetingId);
        // Passes the same collection that was just changed, so the added ID is written back to
        // storage.
        _localStorageService.SetData(meetingIdsOfNeedReloadTranscript: _localStorageService.Data.MeetingIdsOfNeedReloadTranscript);
    }

    public async Task DownloadTranscriptAndUpdateFilePathAsync(int meetingId)
    {
        var overwrite = false;
        // Remove returns true only if an earlier edit marked this meeting; the mark is consumed
        // here, so later downloads keep the cached file until the next edit.
        if (_localStorageService.Data.MeetingIdsOfNeedReloadTranscript.Remove(meetingId))
        {
            overwrite = true;
            _localStorageService.SetData(meetingIdsOfNeedReloadTranscript: _localStorageService.Data.MeetingIdsOfNeedReloadTranscript);
        }

        Transcript = await _valvaTorpiService.GetLatestTranscriptAsync(meetingId, _localStorageService.Data.WorkspaceAlias);
        FilePath = await _pageReviewMeetingViewModel.DownloadFileAsync(
            meetingId,
            Transcript,
            FileType.Transcript,
            overwrite);
    }

    public async Task LoadTranscriptAsync()
    {
        var sentences = new AvaloniaList<SentenceModel>();
        // FilePath must already be set by DownloadTranscriptAndUpdateFilePathAsync.
        var newSentences = (await _textFileLoader.LoadFileAsync(FilePath!)).GetSentences();
        foreach (var sen in newSentences)
        {
            sentences.Add(sen);
        }
        // Assigning a filled list through the setter raises one change notification instead of one
        // per added sentence.
        Sentences = sentences;

        Sentences.CalculateSpeakerIndex();

        // Adds one SpeakerModel per distinct SpeakerIndex, taking the SpeakerId of the first
        // sentence with that index; for speaker indexes 0, 1, 0, 2 it adds three participants: 0,
        // 1 and 2.
        foreach (var sentence in Sentences.DistinctBy(x => x.SpeakerIndex))
        {
            Participants.Add(new SpeakerModel
            {
                SpeakerIndex = sentence.SpeakerIndex,
                SpeakerId = sentence.SpeakerId
            });
        }
    }

    private void SetIndexOfClickedSpeakerLabel(int index)
    {
        _indexOfClickedSpeakerLabel = index;
    }

    private void SetSentenceEditing(SentenceModel sentence)
    {
        sentence.IsEditing = true;
    }

    private async Task CompleteEditingSentenceAsync(SentenceModel sentence)
    {
        // Editing mode ends before the upload, so it stays off even if the upload fails.
        sentence.IsEditing = false;
        await ReloadTranscriptAsync();
    }

    private void SetSentenceFocused(SentenceModel sentence)
    {
        // Clears every currently focused sentence so that only the clicked one stays focused.
        foreach (var focusedSentence in Sentences.Where(x => x.IsFocus))
        {
            focusedSentence.IsFocus = false;
        }

        sentence.IsFocus = true;
        // StartTime is scaled by 1000 and rounded for the player, so 12.3456 becomes 12346.
        _audioPlayer.Seek((int)Math.Round(sentence.StartTime * 1000));
    }
}

/*
 * Drives the record page end to end in a headless Avalonia app against the test backend, with a
 * real capture path: Speak renders SSML through espeak-ng and sox into the raw file that the ALSA
 * configuration reads as the default microphone. Each test resets the backend through its /test
 * routes, either directly or through SignInPaidAsync, signs in, and opens the record page through
 * the navigation manager. That page's gates show either a popup or the start dialog in
 * OverlayModel. StartLiveRecording and EnableLiveTranslation work through those dialogs the way a
 * user would, and the tests then wait with WaitUntil for view-model state, because transcripts and
 * translations arrive asynchronously. MeetingAsync and TranscriptTextAsync read back what the
 * backend stored. Tests that record write the speech they need first, because they all share the
 * one microphone file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using AlbeMex.Assets;
using AlbeMex.Domain.Audio.Device;
using AlbeMex.Models;
using AlbeMex.Models.RequestModels;
using AlbeMex.Models.ResponseModels;
using AlbeMex.Services;
using AlbeMex.Services.ApiService;
using AlbeMex.ViewModels.Overlays;
using AlbeMex.ViewModels.Pages;
using AlbeMex.ViewModels.Pages.Record;
using AlbeMex.Views;
using AlbeMex.Views.Overlays;
using AlbeMex.Views.Pages.Record;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Xunit;
using static AlbeMex.Tests.TestApp;

namespace AlbeMex.Tests;

/// <summary>
/// Live recording with the file microphone of stubs/alsa and the backend replacement's speech
/// stand-in, which names each speech segment it hears ("Segment 1, 2.5 seconds of speech").
/// </summary>
[Collection("App")]
public class RecordTests(Backend backend)
{
    // The capture file that ALSA_CONFIG_PATH's configuration reads as the default microphone.
    private static readonly string Microphone = Regex.Match(
        File.ReadAllText(Environment.GetEnvironmentVariable("ALSA_CONFIG_PATH")!),
        "infile \"([^\"]+)\"").Groups[1].Value;

    // PortAudio lists the devices when it is first initialized, before any test runs (each test's App initializes it
    // once more), so the microphone has to be there from the start; the tests change what it says.
    [ModuleInitializer]
    internal static void PlugInTheMicrophone()
    {
        // Speak is reached only when the variable is set, because Microphone is parsed from the
        // file that the variable names.
        if (Environment.GetEnvironmentVariable("ALSA_CONFIG_PATH") != null) Speak("Hello.");
    }

    // Unpaid → upgrade popup; no microphone, no quota, a recovery upload → their popups; then the dialog, whose
    // choices are remembered and whose Start needs a source language and, with live translation, a target.
    [AvaloniaFact]
    public async Task StartRecordingDialogOpensPastTheLevelDeviceQuotaAndRecoveryGatesAndRemembersItsChoices()
    {
        // The first gate asserted below is the level popup, so this test relies on the reset
        // leaving the account below the level that is set further down.
        backend.Post("/test/reset");
        await SignInAsync();
        // Each time the backend changes, the info is fetched again so that the page gates judge
        // the account as the backend now holds it.
        await Get<IAuthService>().FetchAllInfoAsync("en-US");
        var navigation = Get<INavigationManager>();
        var overlay = Get<OverlayModel>();
        var state = Get<GlobalStateModel>();
        var api = Get<IValvaTorpiService>();
        var popups = overlay.PopupViewManager;

        navigation.NavigateRecordPage();
        // Assert.Equal is used here and not WaitUntil, because the level gate's popup is expected
        // as soon as NavigateRecordPage returns, while the device check at the next gate is
        // awaited.
        Assert.Equal(Resources.PopupLevelTooLowTitle, popups.ViewModel?.Props.Title);
        popups.ForceDismiss();

        // Level 2 is the same value SignInPaidAsync sets to get past the level gate.
        backend.Post("/test/subscription", """{"level":2}""");
        await Get<IAuthService>().FetchAllInfoAsync("en-US");
        // Back to the program's one PortAudio initialization, so that the device check lists the devices again.
        while (PortAudioSharp.Native.Pa_Terminate() == PortAudioSharp.ErrorCode.NoError)
        {
        }
        PortAudioSharp.PortAudio.Initialize();
        // With the capture file gone, ALSA has no microphone input, and the next navigation is
        // expected to show the not-connected popup.
        File.Delete(Microphone);
        navigation.NavigateRecordPage();
        await WaitUntil(() => popups.ViewModel?.Props.Title == Resources.PopupDeviceNotConnectTitle);
        // The hint dismissed by something else (the start-up version check does so) shows again when asked.
        popups.ForceDismiss();
        navigation.NavigateRecordPage();
        await WaitUntil(() => popups.ViewModel?.Props.Title == Resources.PopupDeviceNotConnectTitle);
        popups.ForceDismiss();
        // The static hint flag is cleared by hand so that the hint's state does not carry into the
        // gates below or into later tests.
        AudioDevice.IsDeviceHintShowing = false;

        // The microphone file is written again so that the quota and recovery gates are not
        // stopped by the device check.
        Speak("Hello.");
        var meeting = await api.CreateMeetingAsync(new CreateMeetingRequestModel { Name = "Quota", UploadMethod = UploadMethod.Stream });
        // Adding the whole quota to one meeting uses it up; for example, with QuotaSeconds 3600
        // the meeting gets 3600 seconds, and the refetch below shows nothing left.
        await api.IncreaseMeetingDurationAsync(meeting!.Id, new IncreaseMeetingDurationRequestModel { Duration = state.Quota.QuotaSeconds });
        await Get<IAuthService>().FetchAllInfoAsync("en-US");
        navigation.NavigateRecordPage();
        Assert.Equal(Resources.PopupQuotaExhaustedTitle, popups.ViewModel?.Props.Title);
        popups.ForceDismiss();
        // Deleting the meeting and fetching the info again gives the quota back for the dialog
        // steps that follow.
        await api.DeleteMeetingAsync(meeting.Id);
        await Get<IAuthService>().FetchAllInfoAsync("en-US");

        state.IsUploadingForRecovery = true;
        navigation.NavigateRecordPage();
        Assert.Equal(Resources.PopupUploadingLockTitle, popups.ViewModel?.Props.Title);
        // Cancelling the upload-lock popup is expected to clear IsUploadingForRecovery, which the
        // next line checks.
        popups.Cancel();
        Assert.False(state.IsUploadingForRecovery);

        navigation.NavigateRecordPage();
        var dialog = overlay.PopupRecordMinutesViewManager.ViewModel!;
        // FindIndex gives the option's position in SourceLanguageOptions, which is what the index
        // property takes.
        dialog.SelectedSourceLanguageIndex = dialog.SourceLanguageOptions.FindIndex(option => option.Key == "zh-TW");
        dialog.IsLiveTranslateOpen = true;
        // With translation on and no target language chosen yet, Start must stay disabled until
        // the target index is set.
        dialog.IsLiveTranslationOpen = true;
        Assert.True(dialog.IsVisibleTranslationComboBox);
        Assert.False(dialog.IsEnabledStart);
        dialog.SelectedTargetLanguageIndex = dialog.TargetLanguageOptions.FindIndex(option => option.Key == "ja-JP");
        Assert.True(dialog.IsEnabledStart);
        dialog.ClickCloseButtonCommand.Execute(null);
        Assert.Null(overlay.PopupRecordMinutesViewManager.ViewModel);

        // The dialog is reopened after closing to show that the source and target chosen above
        // were remembered.
        navigation.NavigateRecordPage();
        dialog = overlay.PopupRecordMinutesViewManager.ViewModel!;
        Assert.Equal("zh-TW", Assert.Single(dialog.SelectedSourceLanguages).Key);
        Assert.Equal("ja-JP", dialog.TargetLanguageOptions[dialog.SelectedTargetLanguageIndex].Key);
        // Removing the only selected source language leaves Start disabled even though the
        // remembered target is still set.
        dialog.RemoveSourceLanguageCommand.Execute(dialog.SelectedSourceLanguages[0]);
        Assert.False(dialog.IsEnabledStart);
        // A background click is a second way to close the dialog, and it clears the view model the
        // same way the close button does.
        dialog.ClickBackgroundCommand.Execute(null);
        Assert.Null(overlay.PopupRecordMinutesViewManager.ViewModel);
    }

    // The microphone's speech comes back as partial then final sentences on the page (and in its view and the
    // appdata cache); font size, swap, display modes and rename work; closing the window asks first; Complete asks,
    // then saves the duration and the transcript and returns to the Lobby.
    [AvaloniaFact]
    public async Task LiveRecordingShowsPartialAndFinalSentencesAndCompleteSavesTheMeeting()
    {
        await SignInPaidAsync();
        var overlay = Get<OverlayModel>();
        var storage = Get<ILocalStorageService>();
        // The spoken sentence is recognised, and the backend answers with text in the form checked
        // below.
        var page = StartLiveRecording("Hello, this is the AlbeMex test microphone.");
        string? partial = null;
        page.PropertyChanged += (_, e) =>
        {
            // ??= keeps only the first live text seen while no final sentence exists yet, which is
            // the partial result.
            if (e.PropertyName == nameof(page.LiveTranscriptSentence) && page.Sentences.Count == 0) partial ??= page.LiveTranscriptSentence;
        };
        // A real MainWindow with PageRecordView is shown so that the bindings to the named
        // TextBlocks can be checked.
        var window = new MainWindow { Content = new PageRecordView { DataContext = page } };
        window.Show();

        await WaitUntil(() => page.Sentences.Count == 1);
        Assert.StartsWith("Segment 1, ", partial);
        // The final text has one digit, a point and one digit of seconds, for example "Segment 1,
        // 2.5 seconds of speech".
        Assert.Matches(@"^Segment 1, \d\.\d seconds of speech$", page.Sentences[0].TextSpeech);
        // After the final sentence arrives, the live line shows that sentence's text.
        Assert.Equal(page.Sentences[0].TextSpeech, page.LiveTranscriptSentence);
        Assert.Equal(page.LiveTranscriptSentence, window.GetLogicalDescendants().OfType<TextBlock>()
            .Single(block => block.Name == "MonolingualLiveTranscriptTextBlock").Text);
        Assert.Contains(window.GetLogicalDescendants().OfType<TextBlock>(), block => block.Text == page.Sentences[0].TextSpeech);
        // The appdata cache is expected to hold the running meeting and the same final sentence.
        var cache = storage.Data.CurrentMeetingInfo;
        Assert.Equal(MeetingCacheStatus.InProgress, cache.Status);
        Assert.Equal(page.Sentences[0].TextSpeech, Assert.Single(cache.Sentences).TextSpeech);
        await WaitUntil(() => page.TimeElapsedSeconds > 0);
        // Once time has passed, the remaining time falls below the account's quota.
        Assert.True(page.TimeRemainingSeconds < Get<GlobalStateModel>().Quota.QuotaSeconds);

        page.IsInputNoiseReduction = true;
        Assert.True(page.IsInputNoiseReduction);
        page.IncreaseFontSizeCommand.Execute(null);
        Assert.Equal(36, page.SubtitleFontSize);
        page.SwapSentencesCommand.Execute(null);
        // After the swap, the two sentence rows are in columns 2 and 0.
        Assert.Equal((2, 0), (page.Sentence1Column, page.Sentence2Column));
        // Mirror is offered only in bilingual mode, as the bilingual test shows.
        Assert.DoesNotContain(DisplayMode.Mirror, page.AvailableDisplayModes);
        page.ChangeDisplayModeCommand.Execute(DisplayMode.Minimize);
        Assert.Equal(DisplayMode.Minimize, page.CurrentDisplayMode);
        page.ChangeDisplayModeCommand.Execute(DisplayMode.Normal);
        page.MeetingTitle = "Weekly sync";
        // Showing and then hiding the title editor commits the new title; MeetingAsync then waits
        // for the backend to hold it.
        page.IsEditableMeetingTitleVisible = true;
        page.IsEditableMeetingTitleVisible = false;
        Assert.Equal("Weekly sync", (await MeetingAsync(cache.MeetingId, meeting => meeting.Name == "Weekly sync")).Name);

        window.Close();
        // The close request is held back: the window stays visible and the close hint popup opens.
        Assert.True(window.IsVisible);
        Assert.Equal(Resources.PageRecordAppCloseHintTitle, overlay.PopupViewManager.ViewModel?.Props.Title);
        overlay.PopupViewManager.Cancel();
        // Cancelling keeps the recording going, and Hide takes the window off screen for the rest
        // of the test.
        window.Hide();

        page.CompleteRecordingCommand.Execute(null);
        Assert.Equal(Resources.CommonCompleteRecording, overlay.PopupViewManager.ViewModel?.Props.Title);
        // After Confirm, navigation to the Lobby happens asynchronously, so it is awaited.
        overlay.PopupViewManager.Confirm();
        await WaitUntil(() => Get<INavigationManager>().CurrentPage.Name == PageName.Lobby);
        Assert.Equal(MeetingCacheStatus.Idle, storage.Data.CurrentMeetingInfo.Status);
        // The stored duration is checked against a wide range, because it depends on how long the
        // spoken phrase and its padding take to capture.
        Assert.InRange((await Get<IValvaTorpiService>().GetMeetingAsync(cache.MeetingId)).Duration, 3, 30);
        Assert.Contains(page.Sentences[0].TextSpeech, await TranscriptTextAsync(cache.MeetingId));
    }

    // Live translation, monolingual: the translate route translates each sentence; three failures in a row (with
    // growing waits) mark the sentence, and turning translation on again translates it; a target equal to the source
    // makes no call.
    [AvaloniaFact]
    public async Task LiveTranslationInMonolingualModeTranslatesSentencesAndBacksOffOnFailures()
    {
        await SignInPaidAsync();
        var overlay = Get<OverlayModel>();
        var page = StartLiveRecording("Hello, this is the AlbeMex test microphone.");
        await WaitUntil(() => page.Sentences.Count == 1);
        var sentence = page.Sentences[0];
        // Before translation is turned on, the translation line is hidden.
        Assert.False(page.IsTranslationVisible);

        // The payload names the translate route, status 500 and a count of 3, and the wait below
        // expects exactly three consecutive failures.
        backend.Post("/test/fail", """{"path":"/languages/translate","status":500,"count":3}""");
        EnableLiveTranslation(page, overlay, "zh-TW");
        await WaitUntil(() => page.NumberOfConsecutiveFailures == 3 && !sentence.IsWaitingForTranslationResponse);
        Assert.False(sentence.IsTranslationSuccess);
        // The translation area stays visible even though the sentence failed.
        Assert.True(page.IsTranslationVisible);

        // Turning translation on again retries the sentence that was marked as failed; the three
        // armed failures are used up by then.
        EnableLiveTranslation(page, overlay, "zh-TW");
        await WaitUntil(() => sentence.IsTranslationSuccess && sentence.TextTranslation != "");
        // The backend's translation is the text with a "[zh-TW] " prefix.
        Assert.Equal("[zh-TW] " + sentence.TextSpeech, sentence.TextTranslation);
        Assert.Equal(sentence.TextTranslation, page.LiveTranslationSentence);
        // A successful translation resets the consecutive failure count to zero.
        Assert.Equal(0, page.NumberOfConsecutiveFailures);

        backend.Post("/test/fail", """{"path":"/languages/translate","status":500,"count":1}""");
        page.LiveTranslation.TargetLanguage = page.SourceLanguage;
        // One failure is armed, so a real call would fail; getting back the same text with true
        // shows that a target equal to the source makes no request.
        Assert.Equal(("Same language", true), await page.RequestTranslateAsync("Same language"));
        await page.StopRecordAsync();
        // The reset clears the armed failure that the same-language call never used.
        backend.Post("/test/reset");
    }

    // Live translation, bilingual: with the workspace's bidirectional transcript the dialog takes two languages (Start
    // waits for the second), the meeting streams through stream-bidi and each speaker's sentence comes with its
    // translation; the mirror display mode is offered.
    [AvaloniaFact]
    public async Task LiveTranslationInBilingualModeShowsEachSentenceWithTheOtherLanguage()
    {
        backend.Post("/test/reset");
        // The bidirectional_transcript flag on the workspace is what makes the dialog offer the
        // language mode.
        backend.Post("/test/workspaces", """{"alias":"team","name":"Team","role":"owner","bidirectional_transcript":true}""");
        await SignInAsync("team");
        await Get<IAuthService>().FetchAllInfoAsync("en-US");
        // The two-second SSML break separates two utterances, which come back as the two sentences
        // awaited below.
        Speak("Good morning everyone.<break time=\"2s\"/>Thank you for joining.");
        var navigation = Get<INavigationManager>();
        navigation.NavigateRecordPage();
        var dialog = Get<OverlayModel>().PopupRecordMinutesViewManager.ViewModel!;
        dialog.SelectedSourceLanguageIndex = 0;
        dialog.IsLiveTranslateOpen = true;
        Assert.True(dialog.IsLanguageModeVisible);
        dialog.IsBilingual = true;
        Assert.False(dialog.IsEnabledStart);
        // Adding a second source language is what enables Start in bilingual mode.
        dialog.SelectedSourceLanguages.Add(dialog.SourceLanguageOptions.Single(option => option.Key == "zh-TW"));
        Assert.True(dialog.IsEnabledStart);
        var window = new Window { Content = new PopupRecordMinutesView { DataContext = dialog } };
        window.Show();
        // The dialog view is shown so that its remove buttons can be counted: one per selected
        // source language, two here.
        Assert.Equal(2, window.GetLogicalDescendants().OfType<Button>().Count(button => button.Command == dialog.RemoveSourceLanguageCommand));
        window.Close();
        // The second language and the bilingual mode have been stored in local storage, with
        // LanguageMode kept as an int.
        Assert.Equal(("zh-TW", (int)LanguageMode.Bilingual), (Get<ILocalStorageService>().Data.SecondarySourceLanguage, Get<ILocalStorageService>().Data.LanguageMode));
        dialog.ClickStartRecordingCommand.Execute(null);
        var page = (PageRecordViewModel)navigation.CurrentPage.ViewModel!;

        Assert.Contains(DisplayMode.Mirror, page.AvailableDisplayModes);
        await WaitUntil(() => page.Sentences.Count == 2);
        Assert.Equal(new[] { ("en-US", "[zh-TW] "), ("zh-TW", "[en-US] ") },
            page.Sentences.Select(sentence => (sentence.Language, sentence.TextTranslation[..8])));
        Assert.Equal(new[] { 0, 1 }, page.Sentences.Select(sentence => sentence.SpeakerIndex));
        Assert.Contains("[zh-TW] Segment 1", page.LiveTranslationSentence);
        page.ChangeDisplayModeCommand.Execute(DisplayMode.Mirror);
        Assert.Equal(DisplayMode.Mirror, page.CurrentDisplayMode);
        // Stopping the recording returns to the Lobby.
        await page.StopRecordAsync();
        Assert.Equal(PageName.Lobby, navigation.CurrentPage.Name);
    }

    // A recording whose session closed (AsrSession.Close wrote ReadyToSetDuration) is finished at the next start:
    // duration, then transcript; a cache with nothing to send is skipped.
    [AvaloniaFact]
    public async Task AnInterruptedRecordingIsFinishedFromTheCacheAtTheNextStart()
    {
        await SignInPaidAsync();
        var api = Get<IValvaTorpiService>();
        var storage = Get<ILocalStorageService>();
        var processor = Get<MeetingPostProcessor>();
        var meeting = await api.CreateMeetingAsync(new CreateMeetingRequestModel { Name = "Interrupted", UploadMethod = UploadMethod.Stream });
        // The sentence runs from 0.5 to 2.5 seconds, matching the two seconds named in its text.
        var sentence = new SentenceModel { SpeakerId = "1", SpeakerIndex = 0, TextSpeech = "Segment 1, 2.0 seconds of speech", Language = "en-US", StartTime = 0.5f, EndTime = 2.5f };
        storage.SetData(currentMeetingInfo: new MeetingCacheModel
        {
            Status = MeetingCacheStatus.ReadyToSetDuration, MeetingId = meeting!.Id, RecordFileDuration = 12400, MeetingDuration = 0, Sentences = [sentence]
        });

        processor.StartForRecovery(Get<INavigationManager>().CurrentPage);
        await WaitUntil(() => storage.Data.CurrentMeetingInfo.Status == MeetingCacheStatus.Done && !Get<GlobalStateModel>().IsUploadingForRecovery);
        // The cached RecordFileDuration of 12400 becomes a stored duration of 12, which fits
        // milliseconds turned into whole seconds.
        Assert.Equal(12, (await api.GetMeetingAsync(meeting.Id)).Duration);
        Assert.Contains(sentence.TextSpeech, await TranscriptTextAsync(meeting.Id));

        // A cache with no sentences and no file duration has nothing to send, so StartAsync
        // returns false.
        storage.SetData(currentMeetingInfo: new MeetingCacheModel { Status = MeetingCacheStatus.ReadyToSetDuration, MeetingId = meeting.Id });
        Assert.False(await processor.StartAsync());
        // A cache in the Idle status is skipped as well, even though it has a file duration.
        storage.SetData(currentMeetingInfo: new MeetingCacheModel { Status = MeetingCacheStatus.Idle, MeetingId = meeting.Id, RecordFileDuration = 5000 });
        Assert.False(await processor.StartAsync());
        // The duration is still 12, so neither skipped cache changed the meeting.
        Assert.Equal(12, (await api.GetMeetingAsync(meeting.Id)).Duration);
    }

    // The live recording's negotiation: a locked stream answer (423) is retried after a wait; another error shows the
    // error overlay, whose Retry starts the session again.
    [AvaloniaFact]
    public async Task NegotiationRetriesOnLockedAnswersAndOtherwiseShowsTheErrorWhoseRetryStartsAgain()
    {
        await SignInPaidAsync();
        var overlay = Get<OverlayModel>();
        // A single 423 on the stream route is expected to be retried, so the recording starts and
        // no error overlay appears.
        backend.Post("/test/fail", """{"path":"/transcripts/stream","status":423,"count":1}""");
        var page = StartLiveRecording("Hello.");
        await WaitUntil(() => page.TimeElapsedSeconds > 0);
        Assert.Null(overlay.ErrorViewManager.ViewModel);
        await page.StopRecordAsync();

        // A 400 is not retried; it produces the error overlay with the offer-service code.
        backend.Post("/test/fail", """{"path":"/transcripts/stream","status":400,"count":1}""");
        page = StartLiveRecording("Hello.");
        await WaitUntil(() => overlay.ErrorViewManager.ViewModel != null);
        Assert.Equal(ErrorCode.PageRecordCsdOfferService, overlay.ErrorViewManager.ViewModel!.Error.Code);
        // The failure was armed for one call only, so Retry's new session gets through.
        overlay.ErrorViewManager.OnClickRetry();
        await WaitUntil(() => page.TimeElapsedSeconds > 0);
        await page.StopRecordAsync();
        Assert.Equal(PageName.Lobby, Get<INavigationManager>().CurrentPage.Name);
    }

    /// <summary>
    /// The subscription is set before sign-in, so the paid level is in place when the app signs in.
    /// </summary>
    private async Task SignInPaidAsync()
    {
        backend.Post("/test/reset");
        backend.Post("/test/subscription", """{"level":2}""");
        await SignInAsync();
    }

    /// <summary>Speaks into the microphone, then starts a live recording in English from the dialog.</summary>
    private static PageRecordViewModel StartLiveRecording(string speech)
    {
        Speak(speech);
        var navigation = Get<INavigationManager>();
        navigation.NavigateRecordPage();
        var dialog = Get<OverlayModel>().PopupRecordMinutesViewManager.ViewModel!;
        dialog.SelectedSourceLanguageIndex = dialog.SourceLanguageOptions.FindIndex(option => option.Key == "en-US");
        // Only IsLiveTranslateOpen is set, not IsLiveTranslationOpen, so Start needs a source
        // language but no target.
        dialog.IsLiveTranslateOpen = true;
        dialog.ClickStartRecordingCommand.Execute(null);
        // The new page's view model is read right after the command, so the start is expected to
        // navigate synchronously.
        return (PageRecordViewModel)navigation.CurrentPage.ViewModel!;
    }

    private static void EnableLiveTranslation(PageRecordViewModel page, OverlayModel overlay, string language)
    {
        // The toggle is enabled by hand so that the command opens the language popup and is not
        // ignored.
        page.LiveTranslation.IsToggleEnabled = true;
        page.ClickLiveTranslationCommand.Execute(null);
        var popup = overlay.PopupEnableLiveTranslationViewManager.ViewModel!;
        popup.SelectedLanguageIndex = popup.LanguageOptions.FindIndex(option => option.Key == language);
        popup.ClickStartTranslationCommand.Execute(null);
    }

    private static async Task<MeetingModel> MeetingAsync(int meetingId, Func<MeetingModel, bool> condition)
    {
        // The delay acts as the loop step, so the backend is polled every 100 ms.
        for (var watch = Stopwatch.StartNew(); ; await Task.Delay(100))
        {
            var meeting = await Get<IValvaTorpiService>().GetMeetingAsync(meetingId);
            // After 20 seconds the last meeting is returned anyway, so the caller's assertion
            // reports the mismatch instead of hanging.
            if (condition(meeting) || watch.Elapsed.TotalSeconds > 20) return meeting;
        }
    }

    private static async Task<string> TranscriptTextAsync(int meetingId)
    {
        // The transcript is read in two steps: the API gives a download link, and a plain
        // HttpClient fetches its text.
        var transcript = await Get<IValvaTorpiService>().GetLatestTranscriptAsync(meetingId);
        using var client = new HttpClient();
        return await client.GetStringAsync(transcript!.DownloadLink);
    }

    /// <summary>Writes speech (SSML text) to the microphone file: 48 kHz stereo 16-bit, half a second of silence
    /// before it and two after.</summary>
    private static void Speak(string ssml)
    {
        var wav = Path.GetTempFileName();
        // -m makes espeak-ng read the SSML markup, including break tags, and -w writes a WAV file.
        Run("espeak-ng", "-m", "-w", wav, $"<speak>{ssml}</speak>");
        // The output is raw with no header, and each call writes over the speech the microphone
        // held before.
        Run("sox", wav, "-r", "48000", "-c", "2", "-b", "16", "-e", "signed-integer", "-t", "raw", Microphone, "pad", "0.5", "2");
        File.Delete(wav);
    }

    private static void Run(string file, params string[] arguments)
    {
        using var process = Process.Start(new ProcessStartInfo(file, arguments))!;
        process.WaitForExit();
        // A non-zero exit stops the test with the tool's name, so a missing or failing tool is not
        // mistaken for silence.
        if (process.ExitCode != 0) throw new InvalidOperationException($"{file} failed");
    }
}

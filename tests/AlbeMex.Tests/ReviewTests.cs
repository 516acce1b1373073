using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using AlbeMex.Domain.Audio.Device;
using AlbeMex.Models;
using AlbeMex.Models.RequestModels;
using AlbeMex.Models.ResponseModels;
using AlbeMex.Services;
using AlbeMex.Services.ApiService;
using AlbeMex.ViewModels.Overlays;
using AlbeMex.ViewModels.Pages;
using AlbeMex.ViewModels.Pages.ReviewMeeting;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Xunit;
using static AlbeMex.Tests.TestApp;

namespace AlbeMex.Tests;

/// <summary>
/// Tests in one xUnit collection never run in parallel with each other. MakeMeetingAsync resets the
/// shared backend, and that relies on no other test using it at the same time.
/// </summary>
[Collection("App")]
public class ReviewTests(Backend backend)
{
    private static INavigationManager Navigation => Get<INavigationManager>();
    private static IValvaTorpiService Api => Get<IValvaTorpiService>();
    private static OverlayModel Overlay => Get<OverlayModel>();

    // A finished meeting opens with its transcript and audio; play, pause, seek (the current sentence follows),
    // rename, back to the Lobby. Guard: an unfinished one doesn't open.
    [AvaloniaFact]
    public async Task AFinishedMeetingOpensPlaysSeeksAndIsRenamed()
    {
        var meeting = await MakeMeetingAsync();
        var pending = await Api.CreateMeetingAsync(new CreateMeetingRequestModel { Name = "Not transcribed" });
        // A meeting that is not transcribed is refused, so the Lobby stays current.
        Navigation.NavigateReviewMeetingPage(pending!);
        Assert.Equal(PageName.Lobby, Navigation.CurrentPage.Name);

        AudioDevice.CheckDevice(); // the device watch the main window starts: finds the default output device
        // The watch reads PortAudio's devices again while the page opens its player (here without its pause).
        using var watching = new CancellationTokenSource();
        // The false argument runs the check without its pause. The loop ends only through
        // watching.
        var watch = Task.Run(() => { while (!watching.IsCancellationRequested) AudioDevice.CheckDevice(false); });
        var page = await OpenAsync(meeting);
        // Each pause of 2 s or more hands the turn to the other speaker, so the four segments
        // alternate between speakers.
        Assert.Equal(["1", "2", "1", "2"], page.TabContents.Speech.Sentences.Select(sentence => sentence.SpeakerId));
        Assert.Equal(2, page.TabContents.Speech.Participants.Count);
        page.TogglePlayerStatusCommand.Execute(null);
        await WaitUntil(() => page.IsPlaying && page.CurrentTime >= 1);
        watching.Cancel();
        // Awaiting the watch ensures the loop has stopped before the player is paused, and any
        // exception thrown in it fails the test.
        await watch;
        page.TogglePlayerStatusCommand.Execute(null);
        await WaitUntil(() => !page.IsPlaying);
        page.Progress = 30;
        // Progress is a percentage of the 17 whole seconds: 17 × 30 / 100 = 5.1, shown as 5. That
        // is after the second burst at 3.5 s and before the third at 6.44 s, so the second
        // sentence has the focus.
        Assert.Equal(5, page.CurrentTime);
        Assert.True(page.TabContents.Speech.Sentences[1].IsFocus);

        page.MeetingTitle = "Weekly sync";
        page.IsEditableMeetingTitleVisible = false;
        Assert.Equal("Weekly sync", (await PollAsync(() => Api.GetMeetingAsync(meeting.Id), m => m.Name == "Weekly sync")).Name);
        page.GoBackCommand.Execute(null);
        Assert.Equal(PageName.Lobby, Navigation.CurrentPage.Name);
    }

    // A click on a sentence seeks to it; an edited text and a changed speaker are saved and shown on reopening.
    // Guard: choosing the speaker a sentence already has makes no call.
    [AvaloniaFact]
    public async Task TranscriptEditsAndSpeakerChangesAreSavedAndShownOnReopening()
    {
        var meeting = await MakeMeetingAsync();
        var page = await OpenAsync(meeting);
        var speech = page.TabContents.Speech;
        speech.ClickTextSpeechCommand.Execute(speech.Sentences[2]);
        Assert.True(speech.Sentences[2].IsFocus);
        // The start of 6.44 s is held as a bit more, so rounding may land on 6 or 7.
        Assert.InRange(page.CurrentTime, 6, 7);
        speech.ClickTextSpeechCommand.Execute(speech.Sentences[3]);
        Assert.True(speech.Sentences[3].IsFocus);
        // The start of 16.06 s is held as a bit less, which still gives 16 whole seconds.
        Assert.Equal(16, page.CurrentTime);

        // Each save marks the meeting's transcript for downloading again at the next opening.
        var saved = Get<ILocalStorageService>().Data.MeetingIdsOfNeedReloadTranscript;
        speech.ClickSpeakerLabelCommand.Execute(0);
        speech.SelectSpeakerCommand.Execute(new Button { DataContext = speech.Participants[0] });
        // Participants[0] already is sentence 0's speaker, so nothing is saved and the id is not
        // added.
        Assert.DoesNotContain(meeting.Id, saved);

        speech.EditTextSpeechCommand.Execute(speech.Sentences[0]);
        speech.Sentences[0].TextSpeech = "Hello team";
        speech.CompleteEditingTextSpeechCommand.Execute(speech.Sentences[0]);
        // Remove returns true only once the id is present. Removing it here lets the next wait see
        // the speaker change add it again.
        await WaitUntil(() => saved.Remove(meeting.Id));
        speech.ClickSpeakerLabelCommand.Execute(2);
        speech.SelectSpeakerCommand.Execute(new Button { DataContext = speech.Participants[1] });
        await WaitUntil(() => saved.Contains(meeting.Id));

        page.GoBackCommand.Execute(null);
        speech = (await OpenAsync(meeting)).TabContents.Speech;
        Assert.Equal("Hello team", speech.Sentences[0].TextSpeech);
        Assert.Equal(["1", "2", "2", "2"], speech.Sentences.Select(sentence => sentence.SpeakerId));
    }

    // Rename a speaker, add a guest, merge speakers after the confirm popup; saved for the next opening.
    [AvaloniaFact]
    public async Task ParticipantsAreRenamedAddedAndMerged()
    {
        var meeting = await MakeMeetingAsync();
        var page = await OpenAsync(meeting);
        var speech = page.TabContents.Speech;
        var participants = page.ButtonEditParticipantsControl;
        await RenameAsync(participants, speech.Participants[0], "Alice");
        // Renaming "1" relabels every sentence that speaker had, here the first and the third.
        Assert.Equal(["Alice", "2", "Alice", "2"], speech.Sentences.Select(sentence => sentence.SpeakerId));

        page.AddParticipantCommand.Execute(null);
        Assert.Equal("Guest-1", speech.Participants[2].SpeakerId);

        // Participants[1] is merged into Participants[0], so after reopening every sentence
        // belongs to Alice.
        Merge(participants, speech.Participants[0], speech.Participants[1]);
        Overlay.PopupViewManager.Confirm();
        await WaitUntil(() => speech.Participants.Count == 2 && !participants.IsMergingParticipants);
        page.GoBackCommand.Execute(null);
        speech = (await OpenAsync(meeting)).TabContents.Speech;
        Assert.All(speech.Sentences, sentence => Assert.Equal("Alice", sentence.SpeakerId));
    }

    // Participant rules: an empty name or another participant's name reverts; Merge waits for a ticked participant and
    // the confirm popup's Cancel keeps everyone; a rename after a merge still finds its participant.
    [AvaloniaFact]
    public async Task ParticipantRenameAndMergeRules()
    {
        var page = await OpenAsync(await MakeMeetingAsync());
        var speech = page.TabContents.Speech;
        var participants = page.ButtonEditParticipantsControl;
        await RenameAsync(participants, speech.Participants[1], "");
        // "1" is another participant's name, so it reverts just as the empty name did.
        await RenameAsync(participants, speech.Participants[1], "1");
        Assert.Equal(["1", "2"], speech.Participants.Select(participant => participant.SpeakerId));

        page.AddParticipantCommand.Execute(null);
        participants.MergeCommand.Execute(speech.Participants[0]);
        // The cast reaches ICommand.CanExecute. Nothing is ticked yet, so Merge is disabled.
        Assert.False(((System.Windows.Input.ICommand)participants.MergeParticipantsCommand).CanExecute(null));
        Merge(participants, speech.Participants[0], speech.Participants[1]);
        Overlay.PopupViewManager.Cancel();
        Assert.Equal(3, speech.Participants.Count);
        // The tick from Merge is still set after Cancel, so Merge can run again and the popup
        // opens again.
        participants.MergeParticipantsCommand.Execute().Subscribe();
        Overlay.PopupViewManager.Confirm();
        await WaitUntil(() => speech.Participants.Count == 2);

        // Index 1 now holds the added guest, because the merged participant is gone.
        await RenameAsync(participants, speech.Participants[1], "Bob");
        Assert.Equal(["1", "Bob"], speech.Participants.Select(participant => participant.SpeakerId));
    }

    // The summary-setting popup (template applied from the template editor, language, per-participant option)
    // generates a summary, polled until its Markdown is shown; a second version; switching versions; pin as main.
    [AvaloniaFact]
    public async Task SummariesAreGeneratedInVersionsAndPinned()
    {
        var meeting = await MakeMeetingAsync();
        var page = await OpenAsync(meeting);
        var summary = page.TabContents.Summary;
        page.ClickTabSummaryCommand.Execute(null);
        Assert.Same(summary, page.CurrentBody);
        Assert.False(summary.IsSummariesFull);
        Assert.NotNull(summary.SummaryRoles);

        summary.SetSummaryCommand.Execute(null);
        var setting = Overlay.PopupSummarySettingViewManager.ViewModel!;
        // Templates must be loaded before the template editor can open.
        await WaitUntil(() => setting.IsSummaryTemplatesLoaded);
        setting.ShowTemplateEditorCommand();
        Assert.NotNull(Overlay.PopupTemplateEditorViewManager.ViewModel);
        Overlay.PopupTemplateEditorViewManager.InvokeOnTemplateApplied(new TemplateContent
        {
            Title = "Product review", TemplateType = TemplateType.Default, OriginId = 3
        });
        Overlay.PopupTemplateEditorViewManager.Dismiss();
        setting.SelectLanguageCommand(setting.SummaryLanguages.First(language => language.Key == "ja-JP"));
        setting.IsGenerateSummaryByEachParticipants = true;
        await setting.GenerateSummaryCommand();
        Assert.Null(Overlay.PopupSummarySettingViewManager.ViewModel);
        await WaitUntil(() => summary.SummaryContent.Contains("Product review · ja-JP"));
        // This part comes from the per-participant option set above.
        Assert.Contains("Speaker dialogue", summary.SummaryContent);

        summary.SetSummaryCommand.Execute(null);
        setting = Overlay.PopupSummarySettingViewManager.ViewModel!;
        await WaitUntil(() => setting.IsSummaryTemplatesLoaded);
        await setting.GenerateSummaryCommand();
        await WaitUntil(() => summary.SummaryContent.Contains("Meeting minutes"));
        // Generating again with the popup's defaults adds version 2.
        Assert.Equal(string.Format(AlbeMex.Assets.Resources.CommonVersionWithNumber, 2), summary.CurrentVersion);

        // Summaries[0] is the first version, the one made with the template.
        summary.ClickVersionOptionCommand.Execute(summary.Summaries[0]);
        await WaitUntil(() => summary.SummaryContent.Contains("Product review"));
        summary.CurrentSummary.IsPinned = true;
        summary.ToggleIsMainSummaryCommand.Execute(null);
        Assert.True((await PollAsync(() => Api.GetSummaryAsync(meeting.Id, summary.Summaries[0].Id), s => s.IsPinned)).IsPinned);
    }

    // Summary rule: at the summary quota (3 in the seed) adding is blocked and the roles and purposes are not fetched.
    [AvaloniaFact]
    public async Task TheSummaryQuotaBlocksAdding()
    {
        var meeting = await MakeMeetingAsync();
        // The summaries are made through the API before the page opens, so the quota is already
        // used up when it loads.
        for (var i = 0; i < Get<GlobalStateModel>().Quota.TotalSummaryQuotaCount; i++)
        {
            await Api.CreateSummaryAsync(meeting.Id, new CreateSummaryRequestModel { Language = "en-US" });
        }

        var summary = (await OpenAsync(meeting)).TabContents.Summary;
        Assert.True(summary.IsSummariesFull);
        // The text shows used and total as 3 and 3.
        Assert.Equal(string.Format(AlbeMex.Assets.Resources.PageReviewMeetingAddSummaryWithQuota, 3, 3), summary.AddSummaryText);
        Assert.Null(summary.SummaryRoles);
    }

    // Thumbs down with a comment is sent and hides the rating prompt; closing puts it back.
    // Guard: Submit stays disabled for a blank comment.
    [AvaloniaFact]
    public async Task SummaryFeedbackIsSentWithItsComment()
    {
        var meeting = await MakeMeetingAsync();
        var created = await Api.CreateSummaryAsync(meeting.Id, new CreateSummaryRequestModel { Language = "en-US" });
        // The rating prompt shows only for a finished summary.
        await PollAsync(() => Api.GetSummaryAsync(meeting.Id, created!.Id), s => s.Status == Status.Finished);
        var summary = (await OpenAsync(meeting)).TabContents.Summary;
        await WaitUntil(() => summary.NeedShowEvaluation);

        // A thumbs up also opens the feedback popup; closing it brings the prompt back.
        summary.EvaluateCommand.Execute(true);
        Assert.False(summary.NeedShowEvaluation);
        Overlay.PopupSummaryFeedbackViewManager.ViewModel!.CloseCommand.Execute(null);
        Assert.True(summary.NeedShowEvaluation);

        summary.EvaluateCommand.Execute(false);
        var feedback = Overlay.PopupSummaryFeedbackViewManager.ViewModel!;
        // A comment of only spaces counts as blank.
        feedback.FeedbackComment = "  ";
        Assert.False(feedback.SubmitCommand.CanExecute(null));
        feedback.FeedbackComment = "Missing action items";
        feedback.SubmitCommand.Execute(null);
        await WaitUntil(() => Overlay.PopupSummaryFeedbackViewManager.ViewModel == null);
        Assert.False(summary.NeedShowEvaluation);
        var sent = await Api.GetSummaryAsync(meeting.Id, created!.Id);
        // false is the thumbs down.
        Assert.Equal((false, "Missing action items"), (sent.FeedbackSentiment, sent.FeedbackComment));
    }

    // A language chosen and confirmed translates the meeting, polled until the sentences show with the
    // transcript's speakers. Guard: Cancel in the confirm popup resets the choice.
    [AvaloniaFact]
    public async Task TheMeetingIsTranslatedAfterTheConfirmPopup()
    {
        var page = await OpenAsync(await MakeMeetingAsync());
        var translation = page.TabContents.Translation;
        Assert.Equal(TranslationStatus.PendingTranslation, translation.TranslationStatus);
        var japanese = translation.LanguageOptions.FindIndex(language => language.Key == "ja-JP");
        translation.SelectedIndex = japanese;
        // Choosing a language opens the confirm popup.
        Overlay.PopupViewManager.Cancel();
        Assert.Equal(-1, translation.SelectedIndex);

        translation.SelectedIndex = japanese;
        Overlay.PopupViewManager.Confirm();
        await WaitUntil(() => translation.TranslationStatus == TranslationStatus.Finished && translation.Sentences.Count == 4);
        Assert.All(translation.Sentences, sentence => Assert.StartsWith("[ja-JP] Segment", sentence.TextSpeech));
        Assert.Equal(["1", "2", "1", "2"], translation.Sentences.Select(sentence => sentence.SpeakerId));
    }

    // Translation error path: a translation request that fails shows the failed state and clears the choice, without
    // asking again.
    [AvaloniaFact]
    public async Task AFailedTranslationRequestShowsTheFailedState()
    {
        var meeting = await MakeMeetingAsync();
        var translation = (await OpenAsync(meeting)).TabContents.Translation;
        // Deleting the meeting makes the translation request fail.
        await Api.DeleteMeetingAsync(meeting.Id);
        translation.SelectedIndex = 0;
        Overlay.PopupViewManager.Confirm();
        await WaitUntil(() => translation.TranslationStatus == TranslationStatus.Failed);
        Assert.Equal(-1, translation.SelectedIndex);
        // No popup is open, so the choice is not offered again.
        Assert.Null(Overlay.PopupViewManager.ViewModel);
    }

    // Transcript+summary as txt under the chosen name, saved to the temp folder.
    // Guard: Download is disabled until an item, a format and a name are set.
    [AvaloniaFact]
    public async Task ADocumentIsDownloadedUnderItsName()
    {
        var page = await OpenAsync(await MakeMeetingAsync());
        page.DownloadDocumentCommand.Execute(null);
        var document = Overlay.PopupDownloadDocumentViewManager.ViewModel!;
        Assert.Single(document.DownloadItems);
        document.SelectedIndexOfDownloadItem = 0;
        document.SelectedIndexOfFileExtension = document.FileExtensions.IndexOf("txt");
        document.FileName = "";
        Assert.False(document.DownloadDocumentCommand.CanExecute(null));
        document.FileName = "weekly-notes";
        var path = Path.Combine(Path.GetTempPath(), "weekly-notes.txt");
        // The old file is deleted so that the checks below pass only for this download.
        File.Delete(path);
        document.DownloadDocumentCommand.Execute(null);
        // The file can exist before it is written, so its length must be above zero as well.
        await WaitUntil(() => File.Exists(path) && new FileInfo(path).Length > 0);
        Assert.Contains("Segment 3", File.ReadAllText(path));
        Assert.Null(Overlay.PopupDownloadDocumentViewManager.ViewModel);
    }

    // Document options: with a translation the translation item is offered; srt is not offered for it and the
    // translation is not offered for srt.
    [AvaloniaFact]
    public async Task TheDocumentOptionsExcludeSrtForTheTranslation()
    {
        var meeting = await MakeMeetingAsync();
        var created = await Api.CreateTranslationAsync(meeting.Id, new CreateTranslationRequestModel { Language = "de-DE" });
        await PollAsync(() => Api.GetTranslationAsync(meeting.Id, created!.Id), t => t.Status == Status.Finished);
        var page = await OpenAsync(meeting);
        page.DownloadDocumentCommand.Execute(null);
        var document = Overlay.PopupDownloadDocumentViewManager.ViewModel!;
        // One item is transcript+summary and the other is the translation.
        Assert.Equal(2, document.DownloadItems.Count);

        document.SelectedIndexOfDownloadItem = 1;
        Assert.DoesNotContain("srt", document.FileExtensions);
        document.SelectedIndexOfDownloadItem = 0;
        document.SelectedIndexOfFileExtension = document.FileExtensions.IndexOf("srt");
        Assert.DoesNotContain(PopupDownloadDocumentViewModel.TranslationKeyValuePair, document.DownloadItems);
        // Choosing another format offers the translation again.
        document.SelectedIndexOfFileExtension = 0;
        Assert.Equal(2, document.DownloadItems.Count);
    }

    // The original audio's link is opened (through xdg-open, here to $BROWSER).
    // Guard: when the meeting can't be fetched the error overlay offers Retry.
    [AvaloniaFact]
    public async Task TheOriginalAudioLinkIsOpened()
    {
        var meeting = await MakeMeetingAsync();
        var page = await OpenAsync(meeting);
        var opened = await OpenLinksThroughBrowserAsync(() => page.DownloadAudioFileCommand.Execute(null));
        Assert.Equal(meeting.DownloadLink!.AbsoluteUri, opened);

        // With the meeting deleted, fetching its link fails.
        await Api.DeleteMeetingAsync(meeting.Id);
        page.DownloadAudioFileCommand.Execute(null);
        await WaitUntil(() => Overlay.ErrorViewManager.ViewModel != null);
        Assert.Equal(ErrorCode.PageReviewMeetingDownloadAudioFileFail, Overlay.ErrorViewManager.ViewModel!.Error.Code);
        // The overlay is dismissed so that it is not left over for the next test.
        Overlay.ErrorViewManager.Dismiss();
    }

    // Share makes the meeting public and shows its short link; the view-page button opens it and Copy puts it on
    // the clipboard; the toggle makes it private. Guard: setting the value it already has makes no call.
    [AvaloniaFact]
    public async Task ShareMakesTheMeetingPublicWithAShortLink()
    {
        var meeting = await MakeMeetingAsync();
        var page = await OpenAsync(meeting);
        page.ClickShareCommand.Execute(null);
        await WaitUntil(() => Overlay.PopupShareSettingViewManager.ViewModel != null);
        var share = Overlay.PopupShareSettingViewManager.ViewModel!;
        // Opening Share alone makes the meeting public.
        Assert.True((await Api.GetMeetingAsync(meeting.Id)).IsPublic);
        Assert.Equal(share.ShareLink, await OpenLinksThroughBrowserAsync(() => share.ViewPageCommand.Execute(null)));
        share.CopyCommand.Execute(null);
        var window = ((IClassicDesktopStyleApplicationLifetime)Avalonia.Application.Current!.ApplicationLifetime!).MainWindow!;
        Assert.Equal(share.ShareLink, await window.Clipboard!.GetTextAsync());

        share.IsPublic = false;
        Assert.False((await PollAsync(() => Api.GetMeetingAsync(meeting.Id), m => !m.IsPublic)).IsPublic);
        // The meeting is made public behind the popup's back, while the popup still holds false.
        await Api.PublicMeetingAsync(meeting.Id, new PublicMeetingRequestModel { IsPublic = true });
        share.IsPublic = false;
        // This call sets the value the popup already holds. The delay would give a wrongly sent
        // call time to land, so the meeting is expected to stay public.
        await Task.Delay(500);
        Assert.True((await Api.GetMeetingAsync(meeting.Id)).IsPublic);
    }

    /// <summary>
    /// Signs in afresh and makes a finished meeting as an upload does: a WAV of four tone bursts, 2 s apart or more (the
    /// backend finds four segments; each pause hands the turn to the other speaker), uploaded and transcribed.
    /// It lasts 17.4 s, a meeting of 17 whole seconds; the third burst starts at 6.44 s, which a float holds as a bit more,
    /// the fourth at 16.06 s, whose milliseconds a float holds as a bit less.
    /// The program's cache of earlier meetings of the same id (ids start again after a reset) is cleared.
    /// </summary>
    private async Task<MeetingModel> MakeMeetingAsync()
    {
        // Ids start again after a reset, so the cached files of the last meeting would match the
        // new one.
        backend.Post("/test/reset");
        await SignInAsync();
        var storage = Get<ILocalStorageService>();
        // The cache lives under the download folder, in a subfolder named after the stored Uuid.
        var cache = Path.Combine(((AppDataBase)Get<IDownloadFileService>()).BaseFolderPath, storage.Data.Uuid!);
        if (Directory.Exists(cache)) Directory.Delete(cache, true);
        // Clearing the set keeps ids from earlier tests from matching the new meeting.
        storage.Data.MeetingIdsOfNeedReloadTranscript.Clear();

        var wav = Path.Combine(Path.GetTempPath(), "albemex-review-meeting.wav");
        // -y overwrites the WAV left by an earlier run. The commas inside between() are escaped so
        // that ffmpeg does not split the filter graph there. WaitForExit makes sure the file is
        // complete before it is read for upload.
        Process.Start("ffmpeg", ["-y", "-v", "error", "-f", "lavfi", "-i",
            "aevalsrc=if(between(t\\,0.5\\,1.5)+between(t\\,3.5\\,4.5)+between(t\\,6.44\\,7.5)+between(t\\,16.06\\,17)\\,0.3*sin(2*PI*440*t)\\,0):s=16000:d=17.4", wav])!.WaitForExit();
        var file = await Api.CreateFilesAsync(new CreateFilesRequestModel { FileName = "weekly.wav" });
        using (var client = new HttpClient())
        {
            (await client.PutAsync(file.UploadLink, new ByteArrayContent(await File.ReadAllBytesAsync(wav)))).EnsureSuccessStatusCode();
        }

        // The file is completed only after the PUT succeeds. Only then can the meeting and its
        // transcript refer to it.
        await Api.CompleteFilesAsync(file.Id, new CompleteFilesRequestModel());
        var meeting = await Api.CreateMeetingAsync(new CreateMeetingRequestModel { Name = "Weekly plan", FileId = file.Id });
        await Api.CreateTranscriptAsync(meeting!.Id, new CreateTranscriptRequestModel());
        // The meeting is returned only once it has finished. Otherwise PollAsync gives up and
        // returns the last value it fetched.
        return await PollAsync(() => Api.GetMeetingAsync(meeting.Id), m => m.Status == Status.Finished);
    }

    private static async Task<PageReviewMeetingViewModel> OpenAsync(IMeetingModel meeting)
    {
        Navigation.NavigateReviewMeetingPage(meeting);
        var page = (PageReviewMeetingViewModel)Navigation.CurrentPage.ViewModel!;
        // The page is ready only when the sentences have loaded and the loading overlay has
        // closed.
        await WaitUntil(() => page.TabContents.Speech.Sentences.Count > 0 && Overlay.LoadingViewManager.ViewModel == null);
        return page;
    }

    // As the participants view does: the clicked name becomes a text box, Enter saves or restores it.
    private static async Task RenameAsync(ButtonEditParticipantsViewModel participants, SpeakerModel participant, string name)
    {
        // The name is recorded before the edit so that an empty or duplicate name can be restored
        // to it.
        participants.OriginalSpeakerIdForEditing = participant.SpeakerId;
        participant.Editing = true;
        participant.SpeakerId = name;
        await participants.UpdateOrRestoreParticipantAsync();
    }

    // As the participants view does: the merge icon of the target, then a tick on the other one, then Merge.
    private static void Merge(ButtonEditParticipantsViewModel participants, SpeakerModel target, SpeakerModel merged)
    {
        participants.MergeCommand.Execute(target);
        merged.IsChecked = true;
        // The view sets this flag when a box is ticked; here it is set by hand.
        participants.HasCheckedParticipant = true;
        // A ReactiveCommand's Execute() does nothing until it is subscribed.
        participants.MergeParticipantsCommand.Execute().Subscribe();
    }

    private static async Task<T> PollAsync<T>(Func<Task<T>> get, Func<T, bool> done)
    {
        var value = await get();
        // Up to 100 tries 200 ms apart, about 20 s. The last value is returned even when done()
        // never held, so callers assert on it.
        for (var i = 0; i < 100 && !done(value); i++)
        {
            await Task.Delay(200);
            value = await get();
        }

        return value;
    }

    // Links open through xdg-open, which hands them to $BROWSER: here a script that writes the link down.
    private static async Task<string> OpenLinksThroughBrowserAsync(Action open)
    {
        var links = CaptureOpenedLinks();
        try
        {
            open();
            await WaitUntil(() => new FileInfo(links).Length > 0);
            // The script ends the link with a newline, which Trim removes.
            return (await File.ReadAllTextAsync(links)).Trim();
        }
        finally
        {
            // BROWSER is cleared so that links opened later are not written to this file.
            Environment.SetEnvironmentVariable("BROWSER", null);
        }
    }
}

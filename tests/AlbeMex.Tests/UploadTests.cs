/*
 * Drives the offline recorder and the audio upload flow through the running app's view models
 * against the backend replacement. Each test first resets the backend and sets a subscription
 * level through its test routes, then signs in and reaches the popups through OverlayModel. Audio
 * inputs are generated by ffmpeg into one temp folder that all tests share. Recording, uploading
 * and transcription run asynchronously, so the tests poll with WaitUntil instead of awaiting them
 * directly.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using AlbeMex.Models;
using AlbeMex.Models.ResponseModels;
using AlbeMex.Services;
using AlbeMex.Services.ApiService;
using AlbeMex.ViewModels.Overlays;
using AlbeMex.ViewModels.Pages;
using AlbeMex.ViewModels.Pages.Lobby;
using Avalonia.Headless.XUnit;
using Xunit;
using static AlbeMex.Tests.TestApp;

namespace AlbeMex.Tests;

/// <summary>
/// xUnit injects the Backend collection fixture through the primary constructor, so every class in
/// the "App" collection talks to one backend process.
/// </summary>
[Collection("App")]
public class UploadTests(Backend backend)
{
    /// <summary>
    /// Created once per test run; tests reuse file names here because ffmpeg overwrites them.
    /// </summary>
    private static readonly string s_folder = Directory.CreateTempSubdirectory("albemex-upload-").FullName;

    // Live transcribe off → the offline bar records the microphone to MP3 (elapsed time, waveform, pause and
    // resume, the paused time left out); Done asks first, then the process popup uploads it, the meeting is transcribed and the file deleted.
    [AvaloniaFact]
    public async Task RecordsOfflineThenUploadsTheRecording()
    {
        var (overlay, lobby) = await SignInAsync(level: 1);
        // Writes four seconds of a 440 Hz tone as raw 48 kHz stereo 16-bit samples into the file
        // named after infile in the ALSA configuration, which is what the recorder captures.
        Ffmpeg("-f lavfi -i sine=frequency=440:duration=4 -f s16le -ar 48000 -ac 2",
            Regex.Match(File.ReadAllText(Environment.GetEnvironmentVariable("ALSA_CONFIG_PATH")!), "infile \"([^\"]+)\"").Groups[1].Value);

        Get<INavigationManager>().NavigateRecordPage();
        overlay.PopupRecordMinutesViewManager.ViewModel!.ClickStartRecordingCommand.Execute(null);
        var recorder = overlay.PopupRecordNonRealtimeMeetingViewManager.ViewModel!;
        // Ordinal comparison works because the string is zero-padded and fixed-width: "00:00:03"
        // sorts after "00:00:02".
        await WaitUntil(() => string.CompareOrdinal(recorder.RecordedSecondsString, "00:00:02") >= 0);
        recorder.PauseCommand.Execute(null);
        // While paused, the normal-mode label shows the pause text instead of a time.
        Assert.Equal(Assets.Resources.CommonRecordPause, recorder.RecordedSecondsStringForNormalMode);
        // Four paused seconds that must not count. If they did, the duration checked below would
        // be about 8 instead of 3 to 6.
        await Task.Delay(4000);
        recorder.StartCommand.Execute(null);
        await WaitUntil(() => string.CompareOrdinal(recorder.RecordedSecondsString, "00:00:04") >= 0);
        // A level above -40 shows that the tone was captured rather than silence.
        Assert.Contains(recorder.DbValues, db => db > -40);

        recorder.ClickDoneCommand.Execute(null);
        // Done only opens a confirmation; the recorder popup stays until Confirm.
        Assert.NotNull(overlay.PopupRecordNonRealtimeMeetingViewManager.ViewModel);
        overlay.PopupViewManager.Confirm();
        Assert.Null(overlay.PopupRecordNonRealtimeMeetingViewManager.ViewModel);

        // The null-conditional and SingleOrDefault cover the time before the process popup and its
        // file exist.
        await WaitUntil(() => overlay.PopupUploadAudioFilesProcessViewManager.ViewModel?.UploadAudioFiles.SingleOrDefault()?.UploadStatus == UploadStatus.Finished);
        var file = overlay.PopupUploadAudioFilesProcessViewManager.ViewModel!.UploadAudioFiles.Single();
        // The recording is deleted once it is uploaded, unlike a picked file.
        Assert.False(File.Exists(file.FilePath));
        Assert.InRange(file.Duration, 3, 6);
        // Transcription gets 30 seconds instead of the default 20.
        await WaitUntil(() => lobby.TabContents.MeetingList.Meetings.Any(m => m.Name == file.MeetingTopic && m.Status == Status.Finished), 30);
    }

    // The offline recording's guard: Cancel asks first; going on keeps recording, confirming discards the recording.
    [AvaloniaFact]
    public async Task CancelOfTheOfflineRecordingAsksFirstThenDiscardsIt()
    {
        var (overlay, _) = await SignInAsync(level: 1);
        Get<INavigationManager>().NavigateRecordPage();
        overlay.PopupRecordMinutesViewManager.ViewModel!.ClickStartRecordingCommand.Execute(null);
        var recorder = overlay.PopupRecordNonRealtimeMeetingViewManager.ViewModel!;
        await WaitUntil(() => string.CompareOrdinal(recorder.RecordedSecondsString, "00:00:01") >= 0);

        recorder.ClickCancelCommand.Execute(null);
        // In this confirmation, Confirm means go on recording, so the same recorder stays open.
        overlay.PopupViewManager.Confirm();
        Assert.Same(recorder, overlay.PopupRecordNonRealtimeMeetingViewManager.ViewModel);
        recorder.ClickCancelCommand.Execute(null);
        overlay.PopupViewManager.Cancel();
        Assert.Null(overlay.PopupRecordNonRealtimeMeetingViewManager.ViewModel);
        Assert.False(Get<GlobalStateModel>().IsRecorderRunning);
        // The recordings folder sits under the per-run XDG_CONFIG_HOME, so an empty folder means
        // the discarded file left nothing behind.
        Assert.Empty(Directory.GetFiles(Path.Combine(Environment.GetEnvironmentVariable("XDG_CONFIG_HOME")!, "GalvoRio", "recordings")));
    }

    // The Lobby's upload entry → pick a file, set its topic and language, upload: a file over 5 MB goes up in
    // chunks that the server puts together byte for byte, and the meeting appears in the list, transcribed.
    [AvaloniaFact]
    public async Task UploadsAPickedFileInChunksAndTheMeetingIsTranscribed()
    {
        var (overlay, lobby) = await SignInAsync(level: 2);
        var popup = OpenUploadPopup(overlay, lobby);
        // With ffmpeg's default 16-bit PCM for wav, 60 s × 48000 Hz × 2 channels × 2 bytes =
        // 11,520,000 bytes. That is over 5 MB, so the upload is chunked.
        var path = Audio("meeting.wav", 60);
        await popup.AddAudioFilesAsync([path]);

        Assert.True(popup.IsShowFileList);
        var file = popup.ValidUploadAudioFilesCollection.Single();
        file.MeetingTopic = "Upload test";
        file.SelectedIndexOfLanguage = popup.SourceLanguages.FindIndex(x => x.Key == "fr-FR");
        // The selected index maps back to the language key.
        Assert.Equal(["fr-FR"], file.SourceLanguages);
        popup.ClickUploadCommand.Execute(null);
        // Uploading closes the select popup and hands the file to the process popup.
        Assert.Null(overlay.PopupUploadAudioFilesViewManager.ViewModel);

        await WaitUntil(() => file.UploadStatus == UploadStatus.Finished);
        await WaitUntil(() => lobby.TabContents.MeetingList.Meetings.Any(m => m.Name == "Upload test" && m.Status == Status.Finished), 30);
        var meeting = lobby.TabContents.MeetingList.Meetings.Single(m => m.Name == "Upload test");
        var stored = await Get<IValvaTorpiService>().GetMeetingAsync(meeting.Id);
        using var http = new HttpClient();
        // Byte-for-byte equality with the stored download shows the server joined the chunks in
        // order.
        Assert.Equal(File.ReadAllBytes(path), await http.GetByteArrayAsync(stored.DownloadLink));
        Assert.Single(await Get<IValvaTorpiService>().GetTranscriptsAsync(meeting.Id));
        Assert.True(File.Exists(path));
    }

    // The select step checks extension, size and duration (wav, mp3 and m4a) against the available quota; Confirm
    // goes on with the valid files, and removing the last one goes back to picking.
    [AvaloniaFact]
    public async Task ChecksExtensionSizeAndDurationAgainstTheQuota()
    {
        var (overlay, lobby) = await SignInAsync(level: 2);
        var popup = OpenUploadPopup(overlay, lobby);
        var huge = Path.Combine(s_folder, "huge.wav");
        // A sparse file of 1,073,741,825 bytes, one byte past 1 GiB, without writing that data.
        using (var stream = File.Create(huge)) stream.SetLength(1024L * 1024 * 1024 + 1);
        File.WriteAllText(Path.Combine(s_folder, "notes.txt"), "not audio");
        var longer = Path.Combine(s_folder, "longer.wav");
        // Mono unsigned 8-bit samples at 1000 Hz cost 1000 bytes a second, so a file one second
        // longer than the quota stays small.
        Ffmpeg($"-f lavfi -i anullsrc=r=1000:cl=mono -t {Get<GlobalStateModel>().Quota.AvailableQuotaSeconds + 1} -c:a pcm_u8", longer);

        await popup.AddAudioFilesAsync([Path.Combine(s_folder, "notes.txt"), huge, longer,
            Audio("short.wav", 2), Audio("short.mp3", 2), Audio("short.m4a", 2)]);

        Assert.True(popup.IsFileSelected);
        // The invalid entries keep the order in which the files were passed in.
        Assert.Equal([UploadFileInvalidStatus.NotSupportedExtension, UploadFileInvalidStatus.ExceedLimitOfFileSize,
            UploadFileInvalidStatus.ExceedAvailableSeconds], popup.InvalidUploadAudioFilesCollection.Select(x => x.Status));
        Assert.Equal(["short.wav", "short.mp3", "short.m4a"], popup.ValidUploadAudioFilesCollection.Select(x => x.FileName));
        // The range leaves room for the small duration differences between the wav, mp3 and m4a
        // encodings.
        Assert.All(popup.ValidUploadAudioFilesCollection, x => Assert.InRange(x.Duration, 1.9, 2.2));

        popup.ClickConfirmCommand.Execute(null);
        Assert.True(popup.IsShowFileList);
        // Confirm drops the invalid files and keeps the valid ones.
        Assert.Empty(popup.InvalidUploadAudioFilesCollection);
        foreach (var file in popup.ValidUploadAudioFilesCollection.ToList()) popup.RemoveAudioFileCommand.Execute(file);
        Assert.False(popup.IsShowFileList || popup.IsFileSelected);
    }

    // A failed upload (its file is gone) shows Failed; Retry uploads it once the file is back.
    [AvaloniaFact]
    public async Task AFailedUploadIsRetried()
    {
        var (overlay, lobby) = await SignInAsync(level: 2);
        var popup = OpenUploadPopup(overlay, lobby);
        var path = Audio("retry.mp3", 2);
        await popup.AddAudioFilesAsync([path]);
        // With the file moved away, reading it fails and the upload ends as Failed.
        File.Move(path, path + ".away");
        popup.ClickUploadCommand.Execute(null);
        var process = overlay.PopupUploadAudioFilesProcessViewManager.ViewModel!;
        var file = process.UploadAudioFiles.Single();
        await WaitUntil(() => file.UploadStatus == UploadStatus.Failed);

        File.Move(path + ".away", path);
        process.RetryCommand.Execute(file);
        await WaitUntil(() => file.UploadStatus == UploadStatus.Finished);
        // The default topic is the file name without its extension.
        await WaitUntil(() => lobby.TabContents.MeetingList.Meetings.Any(m => m.Name == "retry"));
    }

    // Cancel one and cancel all ask first while files are uploading (their files still being read).
    [AvaloniaFact]
    public async Task CancelOneAndCancelAllAskFirst()
    {
        var (overlay, lobby) = await SignInAsync(level: 2);
        var popup = OpenUploadPopup(overlay, lobby);
        string[] paths = [Audio("first.wav", 1), Audio("second.wav", 1)];
        await popup.AddAudioFilesAsync(paths);
        foreach (var path in paths)
        {
            // Each checked file is swapped for a named pipe after the select step has read the
            // real audio. Reads block until a writer opens the pipe, which holds both uploads in
            // Uploading.
            File.Delete(path);
            Process.Start("mkfifo", [path])!.WaitForExit();
        }

        popup.ClickUploadCommand.Execute(null);
        var process = overlay.PopupUploadAudioFilesProcessViewManager.ViewModel!;
        await WaitUntil(() => process.UploadAudioFiles.All(x => x.UploadStatus == UploadStatus.Uploading));
        var first = process.UploadAudioFiles.Single(x => x.FileName == "first.wav");

        // Asking hides the process popup; Confirm means keep uploading and shows it again.
        process.CloseUploadingCommand.Execute(first);
        Assert.False(process.IsVisible);
        overlay.PopupViewManager.Confirm();
        Assert.True(process.IsVisible);
        process.CloseUploadingCommand.Execute(first);
        // Cancel here cancels that file's token and removes it from the list.
        overlay.PopupViewManager.Cancel();
        Assert.True(first.CancellationTokenSource.IsCancellationRequested);
        Assert.Equal(["second.wav"], process.UploadAudioFiles.Select(x => x.FileName));

        process.CancelCommand.Execute(null);
        Assert.NotNull(overlay.PopupUploadAudioFilesProcessViewManager.ViewModel);
        overlay.PopupViewManager.Cancel();
        Assert.Null(overlay.PopupUploadAudioFilesProcessViewManager.ViewModel);

        // Let the readers that wait on the pipes go.
        foreach (var path in paths) Assert.True(Task.Run(() => File.OpenWrite(path).Dispose()).Wait(10000));
    }

    private async Task<(OverlayModel, PageLobbyViewModel)> SignInAsync(int level)
    {
        // Resets the backend to its seed so that a quota or meetings left by earlier tests do not
        // carry over. The doubled braces produce literal JSON, for example {"level":2}.
        backend.Post("/test/reset");
        backend.Post("/test/subscription", $"{{\"level\":{level}}}");
        await TestApp.SignInAsync();
        // The cast holds because TestApp.SignInAsync asserts that the Lobby is current.
        return (Get<OverlayModel>(), (PageLobbyViewModel)Get<INavigationManager>().CurrentPage.ViewModel!);
    }

    private static PopupUploadAudioFilesViewModel OpenUploadPopup(OverlayModel overlay, PageLobbyViewModel lobby)
    {
        // The command puts a new view model into the manager, and that view model is returned.
        lobby.UploadAudioFilesCommand.Execute(null);
        return overlay.PopupUploadAudioFilesViewManager.ViewModel;
    }

    private static string Audio(string name, int seconds)
    {
        var path = Path.Combine(s_folder, name);
        // ffmpeg picks the container and codec from the extension, so .wav, .mp3 and .m4a each get
        // their own encoding.
        Ffmpeg($"-f lavfi -i sine=frequency=440:duration={seconds} -ar 48000 -ac 2", path);
        return path;
    }

    private static void Ffmpeg(string arguments, string output)
    {
        // The argument string is split on spaces, so no single argument may contain one. The
        // output path is appended whole, so it may. The -y flag overwrites existing files.
        var startInfo = new ProcessStartInfo("ffmpeg", $"-v error -y {arguments}".Split(' ').Append(output));
        using var ffmpeg = Process.Start(startInfo)!;
        ffmpeg.WaitForExit();
        // A nonzero exit fails the calling test at once instead of leaving it with a missing
        // input.
        Assert.Equal(0, ffmpeg.ExitCode);
    }
}

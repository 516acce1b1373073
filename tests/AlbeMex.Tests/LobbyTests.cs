/*
 * Headless Avalonia tests that drive the Lobby page's view models and views against a running test
 * backend, reaching app services through the statically imported Get. Each test first puts the
 * backend back to its seed and signs in again. Some tests then create meetings through the
 * program's API client and wait for their transcriptions to settle. They exercise commands on the
 * Lobby, its tabs and its popups, poll with WaitUntil for results that arrive asynchronously, and
 * check both the view-model state and what the backend stores. All tests share one backend fixture
 * and one set of app services, so each relies on the reset and sign-in at its start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using AlbeMex.Assets;
using AlbeMex.Models;
using AlbeMex.Models.RequestModels;
using AlbeMex.Services;
using AlbeMex.Services.ApiService;
using AlbeMex.ViewModels.Overlays;
using AlbeMex.ViewModels.Pages;
using AlbeMex.ViewModels.Pages.Lobby;
using AlbeMex.Views.Overlays;
using AlbeMex.Views.Pages.Lobby;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Xunit;
using static AlbeMex.Tests.TestApp;

namespace AlbeMex.Tests;

/// <summary>
/// Tests in the same xUnit collection never run in parallel and share the Backend fixture, which
/// matters because every test resets and changes that one backend and the static app services.
/// </summary>
[Collection("App")]
public class LobbyTests(Backend backend)
{
    /// <summary>
    /// Read anew on each use, because signing in or switching language replaces the current page;
    /// the cast throws if the current page is not the Lobby.
    /// </summary>
    private static PageLobbyViewModel Lobby => (PageLobbyViewModel)Get<INavigationManager>().CurrentPage.ViewModel!;

    private static PopupViewManager Popup => Get<OverlayModel>().PopupViewManager;

    // The seeded account (the backend back to its seed) signed in afresh: the Launch page fetches its info again.
    private async Task SignInAfreshAsync()
    {
        // Resetting before signing in gives every test the seed nickname, quota, password and an
        // empty meeting list, whatever earlier tests changed.
        backend.Post("/test/reset");
        await SignInAsync();
    }

    // The seeded account signed in afresh, with the meetings named (created through the program's API client, in
    // order): "*" before a name gives it audio, so it ends Finished; without audio its transcription ends Failed.
    // Returns the meeting list once every meeting has settled.
    private async Task<TabMeetingListViewModel> SignInWithMeetingsAsync(params string[] names)
    {
        await SignInAfreshAsync();
        var api = Get<IValvaTorpiService>();
        foreach (var name in names)
        {
            // Stays null for names without the marker, so the meeting is created with no file.
            int? fileId = null;
            if (name.StartsWith('*'))
            {
                // One-chunk upload: create the file record, PUT the bytes to its upload link, then
                // complete it with the same chunk count.
                var file = await api.CreateFilesAsync(new CreateFilesRequestModel { StorageType = "AZURE_BLOB", FileName = "a.wav", NumberOfChunks = 1 });
                // The upload link is passed to a bare HttpClient with no base address, so it must
                // be an absolute URI.
                using var client = new HttpClient();
                (await client.PutAsync(file.UploadLink, new ByteArrayContent(SilentWav()))).EnsureSuccessStatusCode();
                await api.CompleteFilesAsync(file.Id, new CompleteFilesRequestModel { NumberOfChunks = 1 });
                fileId = file.Id;
            }
            // TrimStart strips the marker, so the stored name is the plain name that Meeting()
            // looks up later.
            var meeting = await api.CreateMeetingAsync(new CreateMeetingRequestModel { Name = name.TrimStart('*'), FileId = fileId });
            // A transcript is requested for every meeting, with or without audio; that request is
            // what drives each meeting to Finished or Failed.
            await api.CreateTranscriptAsync(meeting!.Id, new CreateTranscriptRequestModel { SourceLanguages = ["en-US"] });
        }
        var lobby = Lobby;
        // The meeting list is read from the list tab after switching to it.
        lobby.OnClickTabList();
        var list = lobby.TabContents.MeetingList;
        // Both conditions are needed: a full count alone could still include meetings that are
        // Pending or Processing.
        await WaitUntil(() => list.Meetings.Count == names.Length && list.Meetings.All(m => m.Status is Status.Finished or Status.Failed), 30);
        return list;
    }

    /// <summary>
    /// Builds a standard PCM WAV file holding one second of silence, which is why the finished
    /// meeting later reports a Duration of 1.
    /// </summary>
    private static byte[] SilentWav()
    {
        var stream = new MemoryStream();
        var writer = new BinaryWriter(stream);
        writer.Write("RIFF"u8);
        // The RIFF size counts the bytes after this field: 4 for "WAVE", 24 for the fmt chunk and
        // 8 for the data header make 36, plus 32000 bytes of samples.
        writer.Write(36 + 32000);
        writer.Write("WAVEfmt "u8);
        // fmt chunk of 16 bytes: format 1 (PCM), 1 channel, 16000 Hz, byte rate 16000 × 1 × 2 =
        // 32000, block align 2 and 16 bits per sample.
        writer.Write(16);
        writer.Write((short)1);
        writer.Write((short)1);
        writer.Write(16000);
        writer.Write(32000);
        writer.Write((short)2);
        writer.Write((short)16);
        writer.Write("data"u8);
        writer.Write(32000);
        // 32000 zero bytes are 16000 two-byte samples, which is exactly one second at 16000 Hz.
        writer.Write(new byte[32000]);
        return stream.ToArray();
    }

    /// <summary>
    /// Single throws when no meeting or more than one has the name, so the meetings in a test need
    /// distinct names.
    /// </summary>
    private static MeetingContentModel Meeting(TabMeetingListViewModel list, string name) => list.Meetings.Single(m => m.Name == name);

    /// <summary>
    /// Names keep the order of list.Meetings, so assertions on them also check the order.
    /// </summary>
    private static IEnumerable<string> VisibleNames(TabMeetingListViewModel list) => list.Meetings.Where(m => m.IsVisible).Select(m => m.Name);

    // A mouse click on the middle of the button, in the window or popup that shows it.
    private static void Click(Button button)
    {
        // Flushes pending UI jobs so the button's bounds are current before its middle is
        // computed.
        Dispatcher.UIThread.RunJobs();
        var topLevel = TopLevel.GetTopLevel(button)!;
        // TranslatePoint gives null when the button is not in the top level's visual tree, and
        // then Value throws.
        var middle = button.TranslatePoint(new Point(button.Bounds.Width / 2, button.Bounds.Height / 2), topLevel)!.Value;
        // A press followed by a release at the same point is what the button treats as a click.
        topLevel.MouseDown(middle, MouseButton.Left);
        topLevel.MouseUp(middle, MouseButton.Left);
    }

    private static IEnumerable<Type> Shown(Window window)
    {
        // Pending jobs and a layout pass run first, so views created by a just-changed property
        // are already in the tree.
        Dispatcher.UIThread.RunJobs();
        window.UpdateLayout();
        // ToList takes a snapshot, so later changes to the window do not change the result.
        return window.GetVisualDescendants().Select(visual => visual.GetType()).ToList();
    }

    // Home shows the quota, the plan, the news and the no-record card; with meetings, the two newest as cards.
    // Its redeem entry leads to the redeem code on the Settings tab.
    [AvaloniaFact]
    public async Task HomeShowsQuotaNewsAndTheTwoNewestMeetingsOrTheNoRecordCard()
    {
        await SignInAfreshAsync();
        var lobby = Lobby;
        var home = lobby.TabContents.Home;
        // Waiting on the level name and the news makes sure the user info and the news have both
        // arrived before anything is asserted.
        await WaitUntil(() => lobby.AppNews.Data?.Any() == true && lobby.UserLevelName != "");
        Assert.Equal("Test User", lobby.Nickname);
        Assert.Equal(string.Format(Resources.CommonQuotaRemaining, 10, Resources.CommonQuotaUnitOfHour), lobby.QuotaContent);
        // A freshly seeded account has no meetings, so Home shows the no-record card.
        Assert.IsType<TabHomeMeetingCardsNoRecordTypeViewModel>(home.MeetingCardsViewModel);

        // Signing in again replaces the Lobby, so Home is read again from the new one.
        await SignInWithMeetingsAsync("First", "Second", "Third");
        home = Lobby.TabContents.Home;
        Lobby.OnClickTabHome();
        await WaitUntil(() => home.MeetingCardsViewModel is TabHomeMeetingCardsRecentlyTypeViewModel);
        var cards = (TabHomeMeetingCardsRecentlyTypeViewModel)home.MeetingCardsViewModel;
        // The meetings were created in the order First, Second, Third, so the two newest are
        // Third, then Second.
        Assert.Equal(["Third", "Second"], new[] { cards.FirstMeeting!.Name, cards.SecondMeeting!.Name });

        home.ClickStartRedeemCommand.Execute(null);
        Assert.Equal(LobbyContentTab.Settings, Lobby.CurrentTab);
        Assert.Same(Lobby.TabContents.Settings, Lobby.CurrentBody);
    }

    // The Lobby shows its menu and every tab through their views, and the popups of the tabs through theirs. The user
    // menu's Settings entry leads to Settings, whose menu leads to the template list.
    [AvaloniaFact]
    public async Task TheLobbyTabsAndPopupsShowThroughTheirViews()
    {
        var list = await SignInWithMeetingsAsync("Budget review");
        var lobby = Lobby;
        // The window's content is the view model, so each view asserted below comes from the view
        // that Avalonia's data templates resolve for it.
        var window = new Window { Content = lobby };
        window.Show();
        // The first layout pass is needed before the user button can be found among the visual
        // descendants.
        Shown(window);
        var userButton = window.GetVisualDescendants().OfType<Button>().First(button => button.Name == "UserInfoButton");
        userButton.Flyout!.ShowAt(userButton);
        // The flyout content is searched through its logical tree, and the Settings entry is found
        // by matching its TextBlock text to the resource string.
        Click(((Control)((Flyout)userButton.Flyout).Content!).GetLogicalDescendants().OfType<Button>()
            .First(button => button.Content is TextBlock { Text: var text } && text == Resources.LobbyFlyoutButtonSettings));
        Assert.Equal(LobbyContentTab.Settings, lobby.CurrentTab);
        Assert.False(userButton.Flyout.IsOpen);
        Assert.Contains(typeof(TabSettingsView), Shown(window));
        // The template entry is found by its bound command, not by its text.
        Click(window.GetVisualDescendants().OfType<Button>().First(button => button.Command == ((MenuSettingsViewModel)lobby.CurrentMenu).ClickSettingTemplateCommand));
        Assert.Contains(typeof(TabSettingTemplateView), Shown(window));
        // With one finished meeting, Home is expected to show the recent-meetings card view; the
        // Settings and ChangePassword tabs share the settings menu.
        var tabs = new (LobbyContentTab Tab, Type Menu, Type Body)[]
        {
            (LobbyContentTab.Home, typeof(MenuCommonView), typeof(TabHomeMeetingCardsRecentlyTypeView)),
            (LobbyContentTab.MeetingList, typeof(MenuCommonView), typeof(TabMeetingListView)),
            (LobbyContentTab.Settings, typeof(MenuSettingsView), typeof(TabSettingsView)),
            (LobbyContentTab.ChangePassword, typeof(MenuSettingsView), typeof(TabChangePasswordView)),
        };
        foreach (var (tab, menu, body) in tabs)
        {
            // The tab is set directly, and Shown then flushes and lays out the view that follows
            // from it.
            lobby.CurrentTab = tab;
            var shown = Shown(window);
            Assert.Contains(menu, shown);
            Assert.Contains(body, shown);
        }

        // A temporary picture file is needed because the edit-picture popup is built from a file
        // URI.
        var picture = Path.Combine(Path.GetTempPath(), "lobby-tests.png");
        await File.WriteAllBytesAsync(picture, Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg=="));
        // The popup view models are built directly with no-op callbacks; this part only checks
        // which view shows each of them.
        var popups = new (object ViewModel, Type View)[]
        {
            (new PopupFilterMeetingsViewModel(new PopupFilterMeetingsViewManager(), list.Meetings), typeof(PopupFilterMeetingsView)),
            (new PopupEditPictureViewModel(() => { }, new Uri(picture), Get<IFilesService>(), _ => { }), typeof(PopupEditPictureView)),
            (new PopupErrorViewModel("error", () => { }), typeof(PopupErrorView)),
        };
        foreach (var (viewModel, view) in popups)
        {
            window.Content = viewModel;
            Assert.Contains(view, Shown(window));
        }
        window.Close();
    }

    // The list refreshes while a meeting is pending or processing (both were when it first loaded) and searches by
    // name in any letter case; a failed meeting gets ticked instead of opening, a finished one opens.
    [AvaloniaFact]
    public async Task MeetingListRefreshesSearchesAndOpensOnlyFinishedMeetings()
    {
        var list = await SignInWithMeetingsAsync("Budget review", "*Weekly planning");
        // "Budget review" had no audio, so its transcription failed.
        Assert.Equal(Status.Failed, Meeting(list, "Budget review").Status);
        // One second of silent WAV gives a duration of 1.
        Assert.Equal(1, Meeting(list, "Weekly planning").Duration);

        // "BUDGET" still finds "Budget review", so the list search ignores letter case.
        list.SearchText = "BUDGET";
        Assert.Equal(["Budget review"], VisibleNames(list));
        list.SearchText = "zzz";
        // A search that matches nothing sets the empty-search state and hides the list.
        Assert.True(list.IsMeetingsSearchEmpty);
        Assert.False(list.ShouldShowList);
        list.SearchText = "";
        Assert.True(list.ShouldShowList);

        // The command is given the meeting's Index, not the meeting object.
        list.ClickMeetingCommand.Execute(Meeting(list, "Budget review").Index);
        Assert.True(Meeting(list, "Budget review").IsChecked);
        Assert.True(list.IsAnyOptionChecked);
        // Ticking a failed meeting leaves the app on the Lobby page.
        Assert.Equal(PageName.Lobby, Get<INavigationManager>().CurrentPage.Name);

        list.ClickMeetingCommand.Execute(Meeting(list, "Weekly planning").Index);
        Assert.Equal(PageName.ReviewMeeting, Get<INavigationManager>().CurrentPage.Name);
    }

    // The filter popup opens from the list; ticking only Failed and applying shows only the failed meeting, and
    // Reset shows every meeting again.
    [AvaloniaFact]
    public async Task FilterPopupShowsOnlyTheTickedStatus()
    {
        var list = await SignInWithMeetingsAsync("Budget review", "*Weekly planning");
        var manager = Get<OverlayModel>().PopupFilterMeetingsViewManager;
        // FilterCommand opens the popup by setting the manager's ViewModel.
        list.FilterCommand.Execute(null);
        manager.ViewModel.ClickFailedButtonCommand.Execute(null);
        manager.ViewModel.ApplyCommand.Execute(null);
        // Applying closes the popup, and the manager's ViewModel becomes null again.
        Assert.Null(manager.ViewModel);
        Assert.Equal(["Budget review"], VisibleNames(list));

        list.FilterCommand.Execute(null);
        // Reset is a command on the manager itself, not on the popup's view model.
        manager.ResetCommand.Execute(null);
        Assert.Null(manager.ViewModel);
        Assert.Equal(list.Meetings.Select(m => m.Name), VisibleNames(list));
    }

    // The filter's rules: the name matches in its own letter case, the dates bound the creation day, and with no
    // status ticked the status is not filtered.
    [AvaloniaFact]
    public void FilterMatchesNameCaseDatesAndOnlyTickedStatuses()
    {
        // Built in memory, with no backend and no sign-in, so only the filter's own rules are
        // exercised.
        var meetings = new AvaloniaList<MeetingContentModel>
        {
            new() { Name = "Budget review", Status = Status.Failed, CreatedAt = DateTime.Today },
            new() { Name = "Weekly planning", Status = Status.Finished, CreatedAt = DateTime.Today.AddDays(-3) },
        };
        var filter = new PopupFilterMeetingsViewModel(new PopupFilterMeetingsViewManager(), meetings);
        // With no search text, no dates and no status ticked, both meetings stay visible.
        filter.FilterMeetings();
        Assert.All(meetings, m => Assert.True(m.IsVisible));

        // Lowercase "budget" hides "Budget review", so this filter matches case-sensitively,
        // unlike the list search.
        filter.SearchText = "budget";
        filter.FilterMeetings();
        Assert.All(meetings, m => Assert.False(m.IsVisible));

        filter.SearchText = "";
        // With the start date set to yesterday, today's "Budget review" stays visible and "Weekly
        // planning", created three days ago, is hidden.
        filter.SelectedStartDate = DateTime.Today.AddDays(-1);
        filter.FilterMeetings();
        Assert.Equal([true, false], meetings.Select(m => m.IsVisible));
    }

    // Delete asks first (Cancel clears the ticks); ticking all ticks only the meetings the search shows; after
    // Confirm the ticked meetings are deleted, and one that fails to delete stays, unticked, named in the error popup.
    [AvaloniaFact]
    public async Task DeleteAsksFirstAndReportsTheMeetingsItCouldNotDelete()
    {
        var list = await SignInWithMeetingsAsync("Budget review", "Customer call", "Weekly planning");
        // The search shows only "Weekly planning", so checking all ticks only that meeting and the
        // title is the single-meeting one.
        list.SearchText = "planning";
        list.IsCheckedAll = true;
        list.ClickDeleteCommand.Execute(null);
        Assert.Equal(Resources.PopupDeleteSingleMeetingTitle, Popup.ViewModel!.Props.Title);
        Popup.Cancel();
        // The search is cleared so the next check-all covers every meeting.
        list.SearchText = "";

        list.IsCheckedAll = true;
        list.ClickDeleteCommand.Execute(null);
        // All three meetings are ticked, so the title carries the count 3.
        Assert.Equal(string.Format(Resources.PopupDeleteMultipleMeetingsTitle, 3), Popup.ViewModel!.Props.Title);
        Popup.Cancel();
        Assert.All(list.Meetings, m => Assert.False(m.IsChecked));
        Assert.False(list.IsAnyOptionChecked);

        Meeting(list, "Budget review").IsChecked = true;
        Meeting(list, "Customer call").IsChecked = true;
        // The meeting is deleted on the backend behind the list's back, so the list's own delete
        // of it fails.
        await Get<IValvaTorpiService>().DeleteMeetingAsync(Meeting(list, "Customer call").Id);
        list.ClickDeleteCommand.Execute(null);
        Popup.Confirm();
        await WaitUntil(() => Popup.ViewModel?.Props.Title == Resources.ErrorTitleDeleteMeeting);
        Assert.Contains(string.Format(Resources.ErrorSubtitleDeleteMeeting, "Customer call"), Popup.ViewModel!.Props.Description);
        // "Budget review" is gone, and the list keeps the newest first.
        Assert.Equal(["Weekly planning", "Customer call"], list.Meetings.Select(m => m.Name));
        Assert.False(Meeting(list, "Customer call").IsChecked);
        Popup.Confirm();
        // The synchronous GetAllMeetings call runs off the UI thread on a pool task.
        Assert.Equal(["Weekly planning"], await Task.Run(() => Get<IValvaTorpiService>().GetAllMeetings().Select(m => m.Name).ToList()));
    }

    // Retry confirms only when a ticked meeting failed; confirming re-transcribes it, and the list shows it
    // processing again.
    [AvaloniaFact]
    public async Task RetryReTranscribesTheTickedFailedMeetings()
    {
        var list = await SignInWithMeetingsAsync("Budget review", "*Weekly planning");
        // Only the finished meeting is ticked, so the Retry popup cannot confirm.
        Meeting(list, "Weekly planning").IsChecked = true;
        list.RetryCommand.Execute(null);
        Assert.False(Popup.ViewModel!.ClickConfirmCommand.CanExecute(null));
        Popup.Cancel();

        // With the failed meeting ticked as well, confirming becomes possible.
        Meeting(list, "Budget review").IsChecked = true;
        list.RetryCommand.Execute(null);
        Assert.True(Popup.ViewModel!.ClickConfirmCommand.CanExecute(null));
        Popup.Confirm();
        // Re-transcription sends the meeting back to Pending or Processing.
        await WaitUntil(() => Meeting(list, "Budget review").Status is Status.Pending or Status.Processing);
        Assert.False(list.IsAnyOptionChecked);
    }

    // Save shows only for a non-blank, changed nickname; saving stores it and shows it in the Lobby.
    [AvaloniaFact]
    public async Task NicknameSavesOnlyANonBlankChangedName()
    {
        await SignInAfreshAsync();
        var lobby = Lobby;
        var settings = lobby.TabContents.Settings;
        // The wait covers both the settings' nickname and the Lobby's expiry text, so the account
        // info has loaded before any edit.
        await WaitUntil(() => settings.Nickname == "Test User" && lobby.ExpiredContent != "");
        // A nickname of only spaces counts as blank.
        settings.Nickname = "  ";
        Assert.False(settings.IsVisibleSave);
        // The seed nickname counts as unchanged, so Save stays hidden.
        settings.Nickname = "Test User";
        Assert.False(settings.IsVisibleSave);
        settings.Nickname = "Tester";
        Assert.True(settings.IsVisibleSave);

        settings.ClickSaveCommand.Execute(null);
        await WaitUntil(() => lobby.Nickname == "Tester");
        // Once the name is stored it becomes the unchanged value, so Save hides again.
        Assert.False(settings.IsVisibleSave);
        Assert.Equal("Tester", (await Get<IValvaTorpiService>().GetUserInfoAsync()).Name);
    }

    // The edit-picture popup zooms between 1.0 and 3.0 and crops the picked image to a file that becomes the
    // avatar; Save uploads it; Delete and Save remove it.
    [AvaloniaFact]
    public async Task AvatarIsCroppedSavedAndDeleted()
    {
        await SignInAfreshAsync();
        var settings = Lobby.TabContents.Settings;
        var picture = Path.Combine(Path.GetTempPath(), "lobby-tests.png");
        await File.WriteAllBytesAsync(picture, Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg=="));
        var dismissed = false;
        // The dismiss callback records that the popup closed, and the save callback puts the
        // cropped file's path into the settings.
        var editor = new PopupEditPictureViewModel(() => dismissed = true, new Uri(picture), Get<IFilesService>(), path => settings.ProfilePicture = path);
        // Twenty-five presses are enough to reach the top bound, and the scale is expected to stop
        // at 3.0.
        for (var i = 0; i < 25; i++) editor.ClickPlusButtonCommand.Execute(null);
        Assert.Equal(3.0, editor.ImageScale, 3);
        // Pressing minus just as often brings the scale back down to its floor of 1.0.
        for (var i = 0; i < 25; i++) editor.ClickMinusButtonCommand.Execute(null);
        Assert.Equal(1.0, editor.ImageScale, 3);

        // Cropping writes a file, dismisses the popup and hands the file's path to the settings,
        // which shows Save.
        editor.CropAndSaveCommand.Execute(null);
        Assert.True(dismissed);
        Assert.True(File.Exists(settings.ProfilePicture));
        Assert.True(settings.IsVisibleSave);
        settings.ClickSaveCommand.Execute(null);
        await WaitUntil(() => !settings.IsVisibleSave);
        Assert.NotNull((await Get<IValvaTorpiService>().GetUserInfoAsync()).Image);

        // Deleting only changes the local settings; the image is removed on the backend when Save
        // is run.
        settings.DeleteProfilePictureCommand.Execute(null);
        settings.ClickSaveCommand.Execute(null);
        await WaitUntil(() => !settings.IsVisibleSave);
        Assert.Null((await Get<IValvaTorpiService>().GetUserInfoAsync()).Image);
    }

    // The password rules, the wrong current password (code 107) and, after a change, the popup whose
    // confirmation logs out.
    [AvaloniaFact]
    public async Task ChangePasswordValidatesRejectsTheWrongPasswordAndLogsOut()
    {
        await SignInAfreshAsync();
        var change = Lobby.TabContents.ChangePassword;
        // An empty current password gets the required-field message.
        change.CurrentPassword = "";
        Assert.Equal(Resources.CommonFiledIsRequired, change.CurrentPasswordErrorMessage);
        // "wrong!" breaks the password rule; "wrong1" passes the rule but is not the account's
        // password.
        change.CurrentPassword = "wrong!";
        Assert.Equal(Resources.TabChangePasswordRule, change.CurrentPasswordErrorMessage);
        change.CurrentPassword = "wrong1";
        change.NewPassword = "Abcdef12";
        // "Abcdef12" is expected to rate a strength of 3.
        Assert.Equal(3u, change.PasswordStrength);
        change.ConfirmationOfNewPassword = "Abcdef13";
        Assert.Equal(Resources.TabChangePasswordNotMatch, change.ConfirmationOfNewPasswordErrorMessage);
        // Save stays disabled while the confirmation does not match the new password.
        Assert.False(change.SaveChangeCommand.CanExecute(null));
        change.ConfirmationOfNewPassword = "Abcdef12";
        Assert.True(change.SaveChangeCommand.CanExecute(null));

        change.SaveChangeCommand.Execute(null);
        var popupError = Get<OverlayModel>().PopupErrorViewManager;
        await WaitUntil(() => popupError.ViewModel != null);
        Assert.Equal(Resources.TabChangePasswordIncorrect, popupError.ViewModel.ErrorMessage);
        popupError.ViewModel.CloseCommand.Execute(null);

        // The seeded account's password, so this change succeeds.
        change.CurrentPassword = "iamatest";
        change.SaveChangeCommand.Execute(null);
        await WaitUntil(() => Popup.ViewModel?.Props.Title == Resources.PopupChangePasswordSuccessTitle);
        Popup.Confirm();
        await WaitUntil(() => Get<INavigationManager>().CurrentPage.Name == PageName.Login);
        // Logging out clears the stored access token.
        Assert.Equal("", Get<ILocalStorageService>().Data.AccessToken);
    }

    // An empty code does nothing; a good code shows its days and is cleared; 824, 825 and an unreachable
    // server have their own messages.
    [AvaloniaFact]
    public async Task RedeemShowsTheDaysOrTheErrorOfTheCode()
    {
        await SignInAfreshAsync();
        var settings = Lobby.TabContents.Settings;
        // Any open popup is dismissed first, so the wait sees only the popup this redemption
        // opens.
        async Task<string> Redeem(string code)
        {
            Popup.ForceDismiss();
            settings.Code = code;
            settings.ClickRedeemCommand.Execute(null);
            await WaitUntil(() => Popup.ViewModel != null);
            return Popup.ViewModel!.Props.Description;
        }

        // With an empty code no popup appears; the delay gives an asynchronous popup the chance to
        // show before the null check.
        settings.ClickRedeemCommand.Execute(null);
        await Task.Delay(300);
        Assert.Null(Popup.ViewModel);
        // A good code reports 7 days and clears the code field.
        Assert.Equal(string.Format(Resources.PopupCouponRedemptionSuccessDescription, 7), await Redeem("TRIAL7"));
        Assert.Equal("", settings.Code);
        // Redeeming the same code again hits the receipt limit.
        Assert.Equal(Resources.ErrorCouponRedemptionFailedReceiptLimit, await Redeem("TRIAL7"));
        Assert.Equal(Resources.ErrorCouponRedemptionFailedNotFound, await Redeem("NOPE"));
        // With the backend stopped, the error carries empty status, error code and message fields.
        backend.Stop();
        try
        {
            Assert.Equal(string.Format(Resources.ErrorUnknownWithCode, "[StatusCode =  | ErrorCode =  | Message = ]"), await Redeem("NOPE"));
        }
        finally
        {
            // The backend is started again even when the assertion fails, so later tests in the
            // collection still have it.
            backend.Start();
            Popup.ForceDismiss();
        }
    }

    // Choosing a language the settings offer stores it and rebuilds every page in it; the current language and
    // one the settings don't offer change nothing.
    [AvaloniaFact]
    public async Task LanguageSwitchRebuildsThePagesInTheChosenLanguage()
    {
        await SignInAfreshAsync();
        var navigation = Get<INavigationManager>();
        var lobby = Lobby;
        // The settings offer only these two languages, in this order.
        Assert.Equal(["en-US", "zh-TW"], lobby.LanguageOptions.Select(option => option.Key));
        try
        {
            lobby.SelectLanguageCommand.Execute("zh-TW");
            // The Lobby must be a new instance to count as rebuilt in the new language.
            await WaitUntil(() => navigation.CurrentPage.ViewModel != lobby && navigation.CurrentPage.Name == PageName.Lobby);
            Assert.Equal("zh-TW", Resources.Culture.Name);
            Assert.Equal("zh-TW", (await Get<IValvaTorpiService>().GetUserInfoAsync()).Language);
            Lobby.SwitchIntoSettingsTab();
            // Only the text before the first placeholder is compared, since the rest depends on
            // the formatted value.
            Assert.StartsWith(Resources.TabSettingsSystemLanguage.Split('{')[0], Lobby.TabContents.Settings.LanguageText);
            Assert.NotEqual("Home", Resources.TabHomeTitle);

            var zhLobby = Lobby;
            // The current language and one the settings don't offer both leave the Lobby instance
            // unchanged.
            await navigation.SetLanguageAndResetRouterAsync("zh-TW");
            await navigation.SetLanguageAndResetRouterAsync("ja-JP");
            await Task.Delay(300);
            Assert.Same(zhLobby, Lobby);
        }
        finally
        {
            // English is restored whatever happened, so later tests see English resources and a
            // fresh Lobby.
            var before = navigation.CurrentPage;
            await navigation.SetLanguageAndResetRouterAsync("en-US");
            await WaitUntil(() => navigation.CurrentPage != before && navigation.CurrentPage.Name == PageName.Lobby);
        }
    }
}

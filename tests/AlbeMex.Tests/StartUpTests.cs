using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AlbeMex.Assets;
using AlbeMex.Models;
using AlbeMex.Services;
using AlbeMex.Utils;
using AlbeMex.ViewModels.Overlays;
using AlbeMex.ViewModels.Pages;
using AlbeMex.ViewModels.Pages.Intro;
using AlbeMex.ViewModels.Pages.Lobby;
using AlbeMex.Views.Pages.Intro;
using Avalonia.Controls;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Xunit;
using static AlbeMex.Tests.TestApp;

namespace AlbeMex.Tests;

/// <summary>
/// Same collection as the other App tests, so it shares their App and never runs beside them.
/// </summary>
[Collection("App")]
public class StartUpTests(Backend backend)
{
    // The Launch page checks the version, then routes: first start → Intro; Skip → Login (remembered);
    // stored tokens with the backend down → retries, then the error overlay, whose Retry carries on.
    [AvaloniaFact]
    public async Task LaunchRoutesToIntroThenLoginAndShowsTheErrorOverlayWhenTheBackendIsDown()
    {
        var navigation = Get<INavigationManager>();
        var storage = Get<ILocalStorageService>();
        var overlay = Get<OverlayModel>();
        var state = Get<GlobalStateModel>();
        await SettledAsync();
        // No tokens and onboarding not skipped: the route a first start takes.
        storage.SetData(accessToken: "", refreshToken: "", isSkipOnboarding: false);
        // Cleared so Launch checks the version again; the wait below relies on it turning true.
        state.IsVersionVerified = false;

        navigation.ResetRouterAndOnFocus();
        await WaitUntil(() => state.IsVersionVerified && navigation.CurrentPage.Name == PageName.Intro);

        ((PageIntroViewModel)navigation.CurrentPage.ViewModel!).OnClickSkip();
        // Skip navigates at once, so no wait is needed.
        Assert.Equal(PageName.Login, navigation.CurrentPage.Name);
        Assert.True(storage.Data.IsSkipOnboarding);

        // try/finally restarts the backend even if the wait fails; later tests need it.
        backend.Stop();
        try
        {
            // Tokens present make Launch try to load the user, which fails while the backend is
            // down.
            storage.SetData(accessToken: "stored", refreshToken: "stored");
            state.IsVersionVerified = false;
            navigation.ResetRouterAndOnFocus();
            await WaitUntil(() => overlay.ErrorViewManager.ViewModel != null);
            // The overlay shows over the Launch page; nothing navigated away.
            Assert.Equal(PageName.Launch, navigation.CurrentPage.Name);
        }
        finally
        {
            backend.Start();
        }

        // The stored tokens are unknown to the backend: after Retry the launch ends in the forced logout.
        overlay.ErrorViewManager.OnClickRetry();
        // The forced logout clears the stored access token.
        await WaitUntil(() => navigation.CurrentPage.Name == PageName.Login && storage.Data.AccessToken == "");
        Assert.Null(overlay.ErrorViewManager.ViewModel);
    }

    // With stored tokens the Launch page loads the user info: in the personal studio the quota and the
    // (unpaid) subscription, in a workspace the workspace, its features and the member name; then the Lobby.
    [AvaloniaFact]
    public async Task StoredTokensLeadThroughUserInfoToTheLobbyOfTheStoredSpace()
    {
        backend.Post("/test/reset");
        backend.Post("/test/workspaces", """{"alias":"acme","name":"Acme","role":"member"}""");
        await SignInAsync();
        var state = Get<GlobalStateModel>();
        // Level 0 in the personal studio: the unpaid subscription.
        Assert.Equal(0, state.UserLevel);
        Assert.NotNull(state.Quota);
        Assert.Null(state.Workspace);

        var navigation = Get<INavigationManager>();
        // The stored alias makes the next start open that workspace.
        Get<ILocalStorageService>().SetData(workspaceAlias: "acme");
        // Both flags are cleared so the restart runs the whole Launch path.
        Get<IAuthService>().IsInit = false;
        state.IsVersionVerified = false;
        navigation.ResetRouterAndOnFocus();
        await WaitUntil(() => navigation.CurrentPage.ViewModel is PageLobbyViewModel { IsUsingWorkspace: true });
        Assert.Equal("acme", state.Workspace.WorkspaceAlias);
        Assert.NotNull(state.FeatureToggles);
        // In a workspace the nickname shown is the member name.
        Assert.Equal(state.Workspace.MemberName, state.Nickname);
    }

    // The intro view's arrows move the slides and the dots; Prev is hidden on the first slide, Next and Skip
    // on the last, whose Start goes to Login and is remembered.
    [AvaloniaFact]
    public async Task IntroSlidesMoveWithTheArrowsAndStartLeadsToLogin()
    {
        var navigation = Get<INavigationManager>();
        var storage = Get<ILocalStorageService>();
        // No tokens and onboarding not skipped send the start to Intro.
        storage.SetData(accessToken: "", refreshToken: "", isSkipOnboarding: false);
        navigation.ResetRouterAndOnFocus();
        await WaitUntil(() => navigation.CurrentPage.Name == PageName.Intro);
        var intro = (PageIntroViewModel)navigation.CurrentPage.ViewModel!;
        var view = new PageIntroView { DataContext = intro };
        new Window { Content = view }.Show();
        Dispatcher.UIThread.RunJobs();
        Assert.True(intro.IsFirstPageOfSlide);

        // Five slides: four steps from the first (index 0) reach the last (index 4).
        for (var i = 0; i < 4; i++) view.Next(view, new RoutedEventArgs());
        Assert.True(intro.IsLastPageOfSlide);
        // Only the dot of the current slide takes the primary colour.
        Assert.Equal(App.AppSettings.ThemeColor.PrimaryMain, intro.DotColors[4]);
        Assert.Equal(App.AppSettings.ThemeColor.DisabledMain, intro.DotColors[0]);
        // Back one and forward again, so leaving and returning to the last slide is covered.
        view.Previous(view, new RoutedEventArgs());
        Assert.False(intro.IsLastPageOfSlide);
        view.Next(view, new RoutedEventArgs());

        // Lays out the fifth slide's view before it is searched.
        Dispatcher.UIThread.RunJobs();
        var start = view.GetVisualDescendants().OfType<IntroContentFifthView>().Single()
            .GetVisualDescendants().OfType<Button>().Single();
        // Raises Click as a press does, so a handler on the event runs, not only a bound command.
        start.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Assert.Equal(PageName.Login, navigation.CurrentPage.Name);
        Assert.True(storage.Data.IsSkipOnboarding);
    }

    // A mandatory update can't be dismissed; Update downloads the installer to Downloads, and "restart and
    // install" runs it.
    [AvaloniaFact]
    public async Task AMandatoryUpdateDownloadsTheInstallerAndRunsIt()
    {
        // 99.0.0 is above the app's version, so the update is required.
        backend.Post("/test/app-version", """{"version_mandatory":"99.0.0","version_recommend":"0.0.0","is_maintenance":false}""");
        var overlay = Get<OverlayModel>();
        try
        {
            // false: the start does not go on.
            Assert.False(await Get<IVersionChecker>().CheckAppVersionAsync());
            var popup = overlay.PopupViewManager.ViewModel!;
            Assert.Equal(Resources.PopupCheckVersionMandatoryUpdateTitle, popup.Props.Title);
            overlay.PopupViewManager.ClickBackground();
            // A background click leaves the mandatory popup as it was.
            Assert.Same(popup, overlay.PopupViewManager.ViewModel);

            popup.ClickConfirmCommand.Execute(null);
            await WaitUntil(() => overlay.PopupDownloadInstallerViewManager.ViewModel is { IsDownloading: false });
            // The update popup has closed once the download has finished.
            Assert.Null(overlay.PopupViewManager.ViewModel);
            // The command closes the main window, which ends the program: the shared App keeps its own window.
            var lifetime = (IClassicDesktopStyleApplicationLifetime)Application.Current!.ApplicationLifetime!;
            var mainWindow = lifetime.MainWindow;
            var window = lifetime.MainWindow = new Window();
            window.Show();
            try
            {
                overlay.PopupDownloadInstallerViewManager.ViewModel!.RestartAndInstallCommand.Execute(null);
            }
            finally
            {
                lifetime.MainWindow = mainWindow;
            }

            Assert.False(window.IsVisible);
            var installer = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads", "AlbeMex-Setup");
            await WaitUntil(() => File.Exists(installer + ".ran"));
            // Both files are removed so later runs don't find them.
            File.Delete(installer);
            File.Delete(installer + ".ran");
        }
        finally
        {
            // Clears the popup and the 99.0.0 version so later starts aren't blocked.
            overlay.PopupDownloadInstallerViewManager.ViewModel = null;
            backend.Post("/test/reset");
        }
    }

    // Maintenance blocks the start with a notice that stays, shown again by each start, whose button opens the
    // site once; a recommended update lets the start go on and Later dismisses it.
    [AvaloniaFact]
    public async Task MaintenanceStopsTheStartAndARecommendedUpdateCanWait()
    {
        var overlay = Get<OverlayModel>();
        var checker = Get<IVersionChecker>();
        var links = CaptureOpenedLinks();
        try
        {
            backend.Post("/test/app-version", """{"version_mandatory":"0.0.0","version_recommend":"0.0.0","is_maintenance":true}""");
            // Three starts, each blocked, with the notice shown again each time.
            for (var start = 0; start < 3; start++) Assert.False(await checker.CheckAppVersionAsync());
            Assert.Equal(Resources.PopupCheckVersionServerInMaintenanceTitle, overlay.PopupViewManager.ViewModel!.Props.Title);
            overlay.PopupViewManager.Confirm();
            // Confirm opens the site but leaves the notice up.
            Assert.NotNull(overlay.PopupViewManager.ViewModel);
            await WaitUntil(() => File.ReadAllText(links).Length > 0);
            // Gives a second opening time to reach the file before checking that there is only one
            // line.
            await Task.Delay(1000);
            Assert.Equal(["https://localhost/"], File.ReadAllLines(links));

            backend.Post("/test/app-version", """{"version_mandatory":"0.0.0","version_recommend":"99.0.0","is_maintenance":false}""");
            // A recommended update lets the start go on.
            Assert.True(await checker.CheckAppVersionAsync());
            Assert.Equal(Resources.PopupCheckVersionRecommendUpdateTitle, overlay.PopupViewManager.ViewModel!.Props.Title);
            overlay.PopupViewManager.ViewModel.ClickCancelCommand.Execute(null);
            Assert.Null(overlay.PopupViewManager.ViewModel);
        }
        finally
        {
            // ForceDismiss, as the maintenance notice stays through Confirm.
            overlay.PopupViewManager.ForceDismiss();
            backend.Post("/test/reset");
        }
    }

    // The version comparison, part by part; a part that isn't a number means no update.
    [Theory]
    [InlineData("1.0.1", "1.0.0", true)]
    [InlineData("1.0.0", "1.0.0", false)]
    [InlineData("0.9.9", "1.0.0", false)]
    [InlineData("1.x.0", "1.0.0", false)]
    public void AnUpdateIsRequiredOnlyForAHigherNumericVersion(string serverVersion, string appVersion, bool required)
    {
        // E.g. "1.0.1" over "1.0.0" differs only in its third part, 1 > 0; "1.x.0" has a
        // non-numeric part, so false.
        Assert.Equal(required, VersionChecker.RequireUpdate(serverVersion, appVersion));
    }
}

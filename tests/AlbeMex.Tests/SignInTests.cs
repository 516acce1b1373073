using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using AlbeMex.Assets;
using AlbeMex.Models;
using AlbeMex.Services;
using AlbeMex.Services.ApiService;
using AlbeMex.Utils;
using AlbeMex.ViewModels.Overlays;
using AlbeMex.ViewModels.Pages;
using AlbeMex.ViewModels.Pages.Lobby;
using AlbeMex.ViewModels.Pages.Login;
using AlbeMex.ViewModels.Pages.SelectWorkspace;
using AlbeMex.Views.Overlays;
using AlbeMex.Views.Pages.Login;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using ReactiveUI;
using Xunit;
using static AlbeMex.Tests.TestApp;

namespace AlbeMex.Tests;

/// <summary>
/// Tests in one xUnit collection run one after another, never side by side; they share one App and
/// its services, so each test sets up the state it needs.
/// </summary>
[Collection("App")]
public class SignInTests(Backend backend)
{
    private static INavigationManager Navigation => Get<INavigationManager>();

    // The Login page's button opens the accounts login link in the browser; the callback URL the sign-in
    // page answers with signs the program in.
    [AvaloniaFact]
    public async Task TheLoginButtonOpensTheSignInPageWhoseCallbackSignsIn()
    {
        // Clears what earlier tests left on the backend before signing out.
        backend.Post("/test/reset");
        // A previous test may have left the program signed in; the Login page has to be current
        // before its view is built.
        await SignOutAsync();
        // After SignOutAsync the current page is Login, so this is the Login view model.
        var view = new PageLoginView { DataContext = Navigation.CurrentPage.ViewModel };
        new Window { Content = view }.Show();
        // Showing the window and running the queued jobs applies the template, so the button
        // exists in the visual tree.
        Dispatcher.UIThread.RunJobs();
        // Opened links are checked by reading the file at this path.
        var links = CaptureOpenedLinks();
        // Relies on the Login button being the first Button in the view's visual tree.
        view.GetVisualDescendants().OfType<Button>().First().Command!.Execute(null);
        // Waited for, not asserted at once: the link can reach the file after Execute returns.
        await WaitUntil(() => File.ReadAllText(links).Contains("https://localhost/login?from=albemex"));

        await Navigation.ProcessReceivedUrlAsync(await SignInPageCallbackAsync());
        await WaitUntil(() => Navigation.CurrentPage.Name == PageName.Lobby);
    }

    // A second start hands its URL through the named pipe and the first instance signs in; a URL without
    // tokens is ignored (the pipe takes the next message only once the last one is done).
    [AvaloniaFact]
    public async Task ASecondStartHandsItsUrlThroughThePipe()
    {
        backend.Post("/test/reset");
        await SignOutAsync();
        // The listener has to run before anything is sent, or the messages have no reader.
        IpcService.ReadDataViaPipeListener();
        // A link with no tokens in it; the empty argument list after it carries no URL at all.
        IpcService.SendDataViaPipe(["albemex://app/lobby"]);
        IpcService.SendDataViaPipe([]);
        // Neither message signs in: the page stays Login and no access token is stored.
        Assert.Equal(PageName.Login, Navigation.CurrentPage.Name);
        Assert.Equal("", Get<ILocalStorageService>().Data.AccessToken);

        // Sent as a string, the way a second start passes its command-line arguments.
        IpcService.SendDataViaPipe([(await SignInPageCallbackAsync()).AbsoluteUri]);
        await WaitUntil(() => Navigation.CurrentPage.Name == PageName.Lobby);
    }

    // An account that may create a workspace gets the SelectWorkspace page; a list with nothing in it hides
    // its section; a new install closed there starts again in the personal studio; picking a workspace opens its Lobby.
    [AvaloniaFact]
    public async Task SelectWorkspaceOpensThePickedWorkspace()
    {
        backend.Post("/test/reset");
        // An owned workspace shows under CreatedWorkspaces; none is joined, hence
        // HasJoinedWorkspaces is false.
        backend.Post("/test/workspaces", """{"alias":"acme","name":"Acme","role":"owner"}""");
        backend.Post("/test/eligibilities", """{"to_create_workspace":true,"to_get_personal_studio":true}""");
        var storage = Get<ILocalStorageService>();
        // Replaces the whole stored model, not single fields as SetData does, so only
        // IsSkipOnboarding differs from StorageModel's defaults.
        storage.GetType().GetProperty(nameof(storage.Data))!.SetValue(storage, new StorageModel { IsSkipOnboarding = true });
        await Navigation.ProcessReceivedUrlAsync(await SignInPageCallbackAsync());
        var select = Assert.IsType<PageSelectWorkspaceViewModel>(Navigation.CurrentPage.ViewModel);
        Assert.Equal("acme", Assert.Single(select.CreatedWorkspaces!).WorkspaceAlias);
        Assert.False(select.HasJoinedWorkspaces);
        Assert.True(select.Eligibilities!.ToGetPersonalStudio);

        // Both flags are cleared so the restart runs the full start, version check included, as a
        // new launch does.
        Get<IAuthService>().IsInit = false;
        Get<GlobalStateModel>().IsVersionVerified = false;
        Navigation.ResetRouterAndOnFocus();
        await WaitUntil(() => Navigation.CurrentPage.ViewModel is PageLobbyViewModel { IsUsingWorkspace: false });
        // Signing in again brings the SelectWorkspace page back for the pick.
        await Navigation.ProcessReceivedUrlAsync(await SignInPageCallbackAsync());
        select = Assert.IsType<PageSelectWorkspaceViewModel>(Navigation.CurrentPage.ViewModel);
        select.ClickWorkspaceCommand.Execute("acme");
        await WaitUntil(() => Navigation.CurrentPage.ViewModel is PageLobbyViewModel { IsUsingWorkspace: true });
        Assert.Equal("acme", Get<GlobalStateModel>().Workspace.WorkspaceAlias);
    }

    // The user menu switches to a workspace (a failed switch switches on the error overlay's Retry) and back to
    // the personal studio; picking the current one does nothing; the create-workspace link opens in the browser.
    [AvaloniaFact]
    public async Task TheUserMenuSwitchesTheSpace()
    {
        backend.Post("/test/reset");
        backend.Post("/test/workspaces", """{"alias":"acme","name":"Acme","role":"member"}""");
        await SignInAsync();
        // Count 1 fails only the first call, so the Retry below gets through.
        backend.Post("/test/fail", """{"path":"/acme/members/me","status":500,"count":1}""");
        await SwitchAsync(Menu().ClickWorkspaceCommand, "acme");
        var error = Get<OverlayModel>().ErrorViewManager;
        Assert.NotNull(error.ViewModel);
        // Retry repeats the switch, which now succeeds.
        error.OnClickRetry();
        await WaitUntil(() => Navigation.CurrentPage.ViewModel is PageLobbyViewModel { IsUsingWorkspace: true });
        Assert.Equal("acme", Get<GlobalStateModel>().Workspace.WorkspaceAlias);

        var lobby = Navigation.CurrentPage.ViewModel;
        await SwitchAsync(Menu().ClickWorkspaceCommand, "acme");
        // Picking the workspace already in use keeps the same Lobby view model.
        Assert.Same(lobby, Navigation.CurrentPage.ViewModel);

        // Cast so the execution can be awaited; ICommand.Execute returns nothing to wait on.
        await ((ReactiveCommand<Unit, Unit>)Menu().ClickPersonalStudioCommand).Execute();
        await WaitUntil(() => Navigation.CurrentPage.ViewModel is PageLobbyViewModel { IsUsingWorkspace: false });
        Assert.Null(Get<GlobalStateModel>().Workspace);

        var links = CaptureOpenedLinks();
        Menu().CreateWorkspaceCommand.Execute(null);
        await WaitUntil(() => File.ReadAllText(links).Contains("https://localhost/workspace/create"));
    }

    // Log out from the user menu forgets the tokens (the backend too) and shows the Login page without a hint.
    [AvaloniaFact]
    public async Task LogOutForgetsTheTokens()
    {
        backend.Post("/test/reset");
        await SignInAsync();
        // As a user does, once the Lobby has loaded (a call still on its way would meet the logged-out tokens).
        await WaitUntil(() => Navigation.CurrentPage.ViewModel is PageLobbyViewModel { Eligibilities: not null, AppNews.Data: not null });
        var storage = Get<ILocalStorageService>();
        // Kept to show after logout that the backend refuses it.
        var refreshToken = storage.Data.RefreshToken;
        await ((ReactiveCommand<Unit, Unit>)Menu().ClickLogoutCommand).Execute();
        await WaitUntil(() => Navigation.CurrentPage.Name == PageName.Login);
        Assert.Equal("", storage.Data.AccessToken);
        // An empty hint tells a chosen logout apart from a forced one.
        Assert.Equal("", ((PageLoginViewModel)Navigation.CurrentPage.ViewModel!).ErrorHint);

        // Putting the old token back and refreshing must fail: the logout revoked it on the
        // backend too.
        storage.SetData(refreshToken: refreshToken);
        await Assert.ThrowsAsync<RefreshTokenException>(() => Get<IValvaTorpiService>().RefreshTokenAsync());
        // Cleared again so later tests don't start with a revoked token.
        storage.SetData(refreshToken: "");
    }

    // A 401 is retried with a refreshed access token; when the refresh token is refused too, the program logs
    // out by force and the Login page shows the hint.
    [AvaloniaFact]
    public async Task ARefusedRefreshTokenForcesTheLogoutWithItsHint()
    {
        backend.Post("/test/reset");
        await SignInAsync();
        var storage = Get<ILocalStorageService>();
        // A stale access token makes the next call get a 401 and refresh.
        storage.SetData(accessToken: "stale");
        Assert.Equal("iamatest", (await Get<IValvaTorpiService>().GetUserAsync("me")).Account);
        Assert.NotEqual("stale", storage.Data.AccessToken);

        // From here the backend refuses the refresh token.
        backend.Post("/test/revoke");
        // The restart has to run the full start to meet the refused token.
        Get<IAuthService>().IsInit = false;
        Navigation.ResetRouterAndOnFocus();
        await WaitUntil(() => Navigation.CurrentPage.Name == PageName.Login);
        Assert.Equal(Resources.ErrorForceLogoutHint, ((PageLoginViewModel)Navigation.CurrentPage.ViewModel!).ErrorHint);
        Assert.Equal("", storage.Data.RefreshToken);
    }

    // An outside link goes to the browser through xdg-open; where no opener can start, the error overlay
    // shows, and its Retry button opens the link.
    [AvaloniaFact]
    public async Task ALinkThatCannotBeOpenedShowsTheErrorOverlay()
    {
        var links = CaptureOpenedLinks();
        var overlay = Get<OverlayModel>();
        // Clears any error left by an earlier test, so the assertions see this one.
        overlay.ErrorViewManager.Dismiss();
        var path = Environment.GetEnvironmentVariable("PATH");
        // With only the temp directory on PATH, the opener can't be found and the start fails.
        Environment.SetEnvironmentVariable("PATH", Path.GetTempPath());
        try
        {
            Get<IProcessHelper>().OpenLink(App.AppSettings.PricingLink);
        }
        finally
        {
            // Restored in finally; otherwise later tests and the Retry below would find no opener
            // either.
            Environment.SetEnvironmentVariable("PATH", path);
        }

        Assert.Equal(ErrorCode.Unknown, overlay.ErrorViewManager.ViewModel!.Error.Code);
        var view = new ErrorView { DataContext = overlay.ErrorViewManager.ViewModel };
        new Window { Content = view }.Show();
        Dispatcher.UIThread.RunJobs();
        // The error view's first button is Retry; it closes the overlay before the link opens.
        view.GetVisualDescendants().OfType<Button>().First().Command!.Execute(null);
        Assert.Null(overlay.ErrorViewManager.ViewModel);
        await WaitUntil(() => File.ReadAllText(links).Contains("https://localhost/pricing"));
    }

    /// <summary>
    /// Valid only while the current page is the Lobby.
    /// </summary>
    private static ButtonUserInfoViewModel Menu() => ((PageLobbyViewModel)Navigation.CurrentPage.ViewModel!).ButtonUserInfoControl;

    /// <summary>
    /// The menu exposes ICommand; the cast lets the execution with the alias be awaited.
    /// </summary>
    private static async Task SwitchAsync(System.Windows.Input.ICommand command, string workspaceAlias) =>
        await ((ReactiveCommand<string, Unit>)command).Execute(workspaceAlias);

    private static async Task SignOutAsync()
    {
        // With onboarding skipped, the logout lands on Login, not Intro.
        Get<ILocalStorageService>().SetData(isSkipOnboarding: true);
        await Navigation.LogoutAsync();
        await WaitUntil(() => Navigation.CurrentPage.Name == PageName.Login);
    }

    /// <summary>
    /// Signs in on the sign-in stand-in's page as a user does in the browser; returns the callback URL it shows.
    /// </summary>
    private static async Task<Uri> SignInPageCallbackAsync()
    {
        using var client = new HttpClient();
        // The account later asserted as "iamatest" by GetUserAsync.
        var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["account"] = "iamatest", ["password"] = "iamatest" });
        var page = await (await client.PostAsync("https://localhost/login?from=albemex", form)).Content.ReadAsStringAsync();
        return new Uri(Regex.Match(page, "albemex://[^\"<]+").Value);
    }
}

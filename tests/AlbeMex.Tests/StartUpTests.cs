using System.Threading.Tasks;
using AlbeMex.Models;
using AlbeMex.Services;
using AlbeMex.ViewModels.Overlays;
using AlbeMex.ViewModels.Pages;
using AlbeMex.ViewModels.Pages.Intro;
using Avalonia.Headless.XUnit;
using Xunit;
using static AlbeMex.Tests.TestApp;

namespace AlbeMex.Tests;

[Collection("App")]
public class StartUpTests(Backend backend)
{
    // J01: the Launch page checks the version, then routes: first start → Intro; Skip → Login (remembered);
    // stored tokens with the backend down → retries, then the error overlay, whose Retry carries on.
    [AvaloniaFact]
    public async Task LaunchRoutesToIntroThenLoginAndShowsTheErrorOverlayWhenTheBackendIsDown()
    {
        var navigation = Get<INavigationManager>();
        var storage = Get<ILocalStorageService>();
        var overlay = Get<OverlayModel>();
        var state = Get<GlobalStateModel>();
        await SettledAsync();
        storage.SetData(accessToken: "", refreshToken: "", isSkipOnboarding: false);
        state.IsVersionVerified = false;

        navigation.ResetRouterAndOnFocus();
        await WaitUntil(() => state.IsVersionVerified && navigation.CurrentPage.Name == PageName.Intro);

        ((PageIntroViewModel)navigation.CurrentPage.ViewModel!).OnClickSkip();
        Assert.Equal(PageName.Login, navigation.CurrentPage.Name);
        Assert.True(storage.Data.IsSkipOnboarding);

        backend.Stop();
        try
        {
            storage.SetData(accessToken: "stored", refreshToken: "stored");
            state.IsVersionVerified = false;
            navigation.ResetRouterAndOnFocus();
            await WaitUntil(() => overlay.ErrorViewManager.ViewModel != null);
            Assert.Equal(PageName.Launch, navigation.CurrentPage.Name);
        }
        finally
        {
            backend.Start();
        }

        // The stored tokens are unknown to the backend: after Retry the launch ends in the forced logout.
        overlay.ErrorViewManager.OnClickRetry();
        await WaitUntil(() => navigation.CurrentPage.Name == PageName.Login && storage.Data.AccessToken == "");
        Assert.Null(overlay.ErrorViewManager.ViewModel);
    }
}

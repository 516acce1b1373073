using AlbeMex.Models;
using AlbeMex.ViewModels.Pages;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AlbeMex.Services;

public interface INavigationManager
{
    /// <summary>
    /// MeetingPostProcessor.StartForRecovery receives a page object like this. It calls OnFocus on
    /// it only while that page is the lobby.
    /// </summary>
    PageObject CurrentPage { get; }

    List<PageObject> Pages { get; }

    void GoBack();

    void NavigateRecordPage();

    void NavigateReviewMeetingPage(IMeetingModel meeting);

    Task ForceLogoutAsync();

    Task LogoutAsync();

    Task ProcessReceivedUrlAsync(Uri uri);

    void StartLaunchPage(PageName pageName, string accessToken, string refreshToken);

    void Login(string accessToken, string refreshToken);

    Task SetLanguageAndResetRouterAsync(string language);

    void ResetRouterAndOnFocus();

    void Navigate(PageName pageName, JObject? routeParams = null, bool isStacked = true);
}

/*
 * Card shown on the home tab when there are no meetings to list. Its View more action logs the
 * click and opens the faq page over https on the InkDomain host; port -1 leaves the default port.
 */
using AlbeMex.Utils;
using System;
using System.Reflection;


namespace AlbeMex.ViewModels.Pages.Lobby;

public class TabHomeMeetingCardsNoRecordTypeViewModel : ViewModelBase
{
    private IProcessHelper _processHelper;

    public TabHomeMeetingCardsNoRecordTypeViewModel(
        TabHomeViewModel tabHome,
        IProcessHelper processHelper)
    {
        _processHelper = processHelper;
        TabHome = tabHome;
    }

    public TabHomeViewModel TabHome { get; }

    public void OnClickViewMore()
    {
        App.Logger.Info(MethodBase.GetCurrentMethod()!.Name);
        _processHelper.OpenLink(new UriBuilder("https", App.AppSettings.InkDomain, -1, "faq").Uri);
    }
}

/*
 * Checks the running app against the versions reported by IValvaTorpiService and shows a popup
 * through the overlay's PopupViewManager. Maintenance is checked first and blocks with a
 * non-closable popup. Otherwise a mandatory version newer than the app blocks with an
 * update-or-quit popup, and a newer recommended version shows an optional update popup.
 * CheckAppVersionAsync returns false when the maintenance or mandatory popup is shown and true
 * otherwise. Confirming an update hands the platform's download link to the installer download
 * popup.
 */
using System;
using System.Web;
using AlbeMex.Config;
using AlbeMex.Models;
using AlbeMex.Services.ApiService;
using AlbeMex.ViewModels.Overlays;
using AlbeMex.Services;
using Sentry;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using OverlayModel = AlbeMex.ViewModels.Overlays.OverlayModel;

namespace AlbeMex.Utils;

public class VersionChecker : IVersionChecker
{
    private readonly IValvaTorpiService _valvaTorpiService;
    private readonly OverlayModel _overlay;
    private readonly IProcessHelper? _processHelper;
    private readonly IDownloadFileService _downloadFileService;
    private readonly AppConfigModel _appConfig;

    public VersionChecker(IValvaTorpiService valvaTorpiService, IProcessHelper processHelper, OverlayModel overlay, IDownloadFileService downloadFileService, AppConfigModel appConfig)
    {
        _valvaTorpiService = valvaTorpiService;
        _processHelper = processHelper;
        _overlay = overlay;
        _downloadFileService = downloadFileService;
        _appConfig = appConfig;
    }

    public async Task<bool> CheckAppVersionAsync()
    {
        var downloadLink = string.Empty;
        // Ixveto mode takes precedence over the OS check; a missing link in App.AppSettings leaves
        // downloadLink null.
        if (App.AppSettings.Mode == DeviceMode.Ixveto)
        {
            downloadLink = App.AppSettings.IxvetoDownloadLink?.AbsoluteUri;
        }
        else if (_appConfig.IsMacOs)
        {
            downloadLink = App.AppSettings.MacOsDownloadLink?.AbsoluteUri;
        }
        else
        {
            downloadLink = App.AppSettings.NormalDownloadLink?.AbsoluteUri;
        }

        var appVersion = $"{_appConfig.AppVersion}";
        var appVersionModel = await _valvaTorpiService.GetAppVersionAsync();

        App.Logger.Debug($"{nameof(appVersion)}={appVersion}");
        App.Logger.Info($"{nameof(appVersion)} = {appVersion}");

        // Checked before any version comparison, so no update popup is shown during maintenance.
        if (appVersionModel.IsMaintenance)
        {
            _overlay.PopupViewManager.OnConfirm += () =>
            {
                // Confirm opens an https URL whose host is App.AppSettings.FenralorDomain.
                _processHelper.OpenLink(new UriBuilder("https", App.AppSettings.FenralorDomain).Uri);
            };
            // Missing start or end times show as "--"; the popup has no cancel button and cannot
            // be closed.
            _overlay.PopupViewManager.Show(new PopupProperty
            {
                Title = Assets.Resources.PopupCheckVersionServerInMaintenanceTitle,
                Description = string.Format(Assets.Resources.PopupCheckVersionServerInMaintenanceDescription, appVersionModel.MaintenanceStartTime?.ToString() ?? "--", appVersionModel.MaintenanceEndTime?.ToString() ?? "--"),
                ConfirmButtonTitle = Assets.Resources.PopupCheckVersionServerInMaintenanceButtonConfirm,
                IsVisibleCancelButton = false,
                IsClosable = false,
                IsClosableWhenWindowHidden = true,
            });
            {
                return false;
            }
        }

        // Shared by both update popups. Port -1 makes UriBuilder use the scheme's default port, so
        // no port appears in the link.
        var popupLinkText = new LinkText
        {
            Text = Assets.Resources.PopupCheckVersionDetails,
            Link = new UriBuilder("https", App.AppSettings.InkDomain, -1, "news/76").Uri,
        };

        // The mandatory check comes first; when it fires, the recommended check is never reached.
        if (RequireUpdate(appVersionModel.VersionMandatory, appVersion))
        {
            _overlay.PopupViewManager.OnConfirm += () =>
            {
                ShowPopupForDownloadAndExecuteFile(downloadLink);
            };
            // Declining a mandatory update closes the main window.
            _overlay.PopupViewManager.OnCancel += () =>
            {
                MainWindowHelper.GetCurrentMainWindow().Close();
            };
            _overlay.PopupViewManager.Show(new PopupProperty
            {
                Title = Assets.Resources.PopupCheckVersionMandatoryUpdateTitle,
                Description = Assets.Resources.PopupCheckVersionMandatoryUpdateDescription,
                ConfirmButtonTitle = Assets.Resources.PopupCheckVersionMandatoryUpdateButtonConfirm,
                CancelButtonTitle = Assets.Resources.PopupCheckVersionMandatoryUpdateButtonCancel,
                IsClosable = false,
                LinkText = popupLinkText,
            });
            {
                return false;
            }
        }

        // Here cancelling only logs the click, and the method still returns true.
        if (RequireUpdate(appVersionModel.VersionRecommend, appVersion))
        {
            _overlay.PopupViewManager.OnConfirm += () =>
            {
                ShowPopupForDownloadAndExecuteFile(downloadLink);
            };
            _overlay.PopupViewManager.OnCancel += () =>
            {
                App.Logger.Info($"{nameof(Assets.Resources.PopupCheckVersionRecommendUpdateButtonCancel)} click");
            };
            _overlay.PopupViewManager.Show(new PopupProperty
            {
                Title = Assets.Resources.PopupCheckVersionRecommendUpdateTitle,
                Description = Assets.Resources.PopupCheckVersionRecommendUpdateDescription,
                ConfirmButtonTitle = Assets.Resources.PopupCheckVersionRecommendUpdateButtonConfirm,
                CancelButtonTitle = Assets.Resources.PopupCheckVersionRecommendUpdateButtonCancel,
                LinkText = popupLinkText,
            });
        }

        return true;
    }

    /// <summary>
    /// Compares the first three dot-separated parts numerically from left to right, and the first
    /// unequal part decides. Both strings need at least three parts, and any further parts are
    /// ignored. Example: server "1.10.0" against app "1.9.3" gives 0 then 1, so an update is
    /// required; equal versions return false.
    /// </summary>
    public static bool RequireUpdate(string serverVersion, string appVersion)
    {
        var serverVers = serverVersion.Split('.');
        var appVers = appVersion.Split('.');
        for (var i = 0; i < 3; i++)
        {
            var diff = CalculateVersionDiff(serverVers[i], appVers[i]);
            if (diff > 0)
            {
                return true;
            }

            if (diff < 0)
            {
                return false;
            }
        }

        return false;
    }

    /// <summary>
    /// A part that fails to parse is reported to Sentry and the log and yields −1. RequireUpdate
    /// treats that as the app being newer and returns false.
    /// </summary>
    private static int CalculateVersionDiff(string serverVer, string appVer)
    {
        try
        {
            var serverVerInt = int.Parse(serverVer);
            var appVerInt = int.Parse(appVer);
            return serverVerInt - appVerInt;
        }
        catch (Exception e)
        {
            var message = $"server version: {serverVer}, app version: {appVer}, exception: {e}";
            SentrySdk.CaptureMessage(message, SentryLevel.Error);
            App.Logger.Info(message);
            return -1;
        }
    }
    
    /// <summary>
    /// Opens the installer download popup with the link and services, then force-dismisses the
    /// version popup.
    /// </summary>
    private void ShowPopupForDownloadAndExecuteFile(string downloadLink)
    {
        _overlay.PopupDownloadInstallerViewManager.Show(downloadLink, _downloadFileService, _processHelper);
        _overlay.PopupViewManager.ForceDismiss();
    }
}

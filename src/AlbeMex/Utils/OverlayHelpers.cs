/*
 * Shows the quota-exhausted popup and subscribes its confirm action to open the app's pricing link
 * through the given process helper.
 */
using AlbeMex.Assets;
using AlbeMex.ViewModels.Overlays;

namespace AlbeMex.Utils;

internal static class OverlayHelpers
{
    public static void ShowPopupQuotaExhausted(PopupViewManager popupViewManager, IProcessHelper processHelper)
    {
        popupViewManager.OnConfirm += () => { processHelper.OpenLink(App.AppSettings.PricingLink); };

        popupViewManager.Show(new PopupProperty
        {
            Title = Resources.PopupQuotaExhaustedTitle,
            Description = Resources.PopupQuotaExhaustedDescription,
            ConfirmButtonTitle = Resources.CommonGoToUpgrade
        });
    }
}

/*
 * Pairs a page name with its optional view model and forwards lifecycle calls to it; focus and
 * blur are logged by name even when there is no view model.
 */
using Newtonsoft.Json.Linq;

namespace AlbeMex.ViewModels.Pages;

public class PageObject
{
    public PageName Name { get; init; }

    public PageViewModelBase? ViewModel { get; init; }

    public void OnWillFocus(JObject? routeParams = null)
    {
        ViewModel?.OnWillFocus(routeParams);
    }

    public void OnFocus()
    {
        App.Logger.Info($"OnFocus PageName = {Name}");
        ViewModel?.OnFocus();
    }

    public void OnBlur()
    {
        App.Logger.Info($"OnBlur PageName = {Name}");
        ViewModel?.OnBlur();
    }
}

/*
 * Provides the common view model base, plus empty page lifecycle hooks that pages override as
 * needed.
 */
using Newtonsoft.Json.Linq;
using ReactiveUI;

namespace AlbeMex.ViewModels;

public class ViewModelBase : ReactiveObject { }

public abstract class PageViewModelBase : ViewModelBase
{
    public virtual void OnWillFocus(JObject? routeParams = null) { }

    public virtual void OnFocus() { }

    public virtual void OnBlur() { }
}

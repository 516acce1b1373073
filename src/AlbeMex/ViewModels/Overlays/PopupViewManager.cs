using AlbeMex.Utils;
using ReactiveUI;
using System;

namespace AlbeMex.ViewModels.Overlays;

/// <summary>
/// The common popup: a title, a description, an optional link, and confirm / cancel buttons.
/// </summary>
public class PopupViewManager : ViewModelBase
{
    private readonly IProcessHelper _processHelper;
    private PopupViewModel? _viewModel;

    public PopupViewManager(IProcessHelper processHelper)
    {
        _processHelper = processHelper;
    }

    public PopupViewModel? ViewModel
    {
        get => _viewModel;
        set => this.RaiseAndSetIfChanged(ref _viewModel, value);
    }

    public event Action OnConfirm = () => { };
    public event Action OnCancel = () => { };

    // The handlers added before the showing popup's Show: they act for that popup alone.
    private Action _onConfirmOfPopup = () => { };
    private Action _onCancelOfPopup = () => { };

    /// <summary>
    /// Shows the popup in place of the one showing, whose handlers go with it.
    /// </summary>
    public void Show(PopupProperty props, Func<bool>? canConfirm = null)
    {
        (_onConfirmOfPopup, _onCancelOfPopup) = (OnConfirm, OnCancel);
        // Handlers added after this call join the moved ones at Confirm or Cancel, and all of them
        // are cleared when the popup closes.
        OnConfirm = OnCancel = () => { };
        ViewModel = new PopupViewModel(this, props, canConfirm?.Invoke() ?? true);
    }

    public void Confirm()
    {
        // Taken before Dismiss because closing resets every handler. A popup that is not closable
        // stays up and keeps its handlers.
        var onConfirm = _onConfirmOfPopup + OnConfirm;
        // Closing comes before the handlers run, so a popup a handler shows is not closed right
        // after.
        Dismiss();
        onConfirm();
    }

    public void Cancel()
    {
        var onCancel = _onCancelOfPopup + OnCancel;
        // Cancel closes even a popup that is not closable.
        ForceDismiss();
        onCancel();
    }

    public void ClickBackground()
    {
        // Only an explicit IsClosable of true lets a background click cancel.
        if (ViewModel?.Props.IsClosable == true) Cancel();
    }

    public void OpenLink()
    {
        if (ViewModel?.Props.LinkText?.Link is { } link) _processHelper.OpenLink(link);
    }

    /// <summary>
    /// Closes the popup unless it is not closable.
    /// </summary>
    public void Dismiss()
    {
        // Only an explicit false blocks. With no popup showing, it still resets the handlers.
        if (ViewModel?.Props.IsClosable == false) return;
        ForceDismiss();
    }

    public void ForceDismiss()
    {
        ViewModel = null;
        OnConfirm = OnCancel = _onConfirmOfPopup = _onCancelOfPopup = () => { };
    }
}

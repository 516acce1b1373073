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

    public void Show(PopupProperty props, Func<bool>? canConfirm = null)
    {
        ViewModel = new PopupViewModel(this, props, canConfirm?.Invoke() ?? true);
    }

    public void Confirm()
    {
        var onConfirm = OnConfirm;
        Dismiss();
        onConfirm();
    }

    public void Cancel()
    {
        var onCancel = OnCancel;
        ForceDismiss();
        onCancel();
    }

    public void ClickBackground()
    {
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
        if (ViewModel?.Props.IsClosable == false) return;
        ForceDismiss();
    }

    public void ForceDismiss()
    {
        ViewModel = null;
        OnConfirm = () => { };
        OnCancel = () => { };
    }
}

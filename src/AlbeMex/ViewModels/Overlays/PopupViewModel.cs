using ReactiveUI;
using System.Reactive.Linq;
using System.Windows.Input;

namespace AlbeMex.ViewModels.Overlays;

/// <summary>
/// Routes every button of the common popup to its manager.
/// </summary>
public class PopupViewModel : ViewModelBase
{
    public PopupViewModel(PopupViewManager manager, PopupProperty props, bool canConfirm)
    {
        Manager = manager;
        Props = props;
        // canConfirm was evaluated once in Show, so the confirm button keeps that state for the
        // whole life of the popup.
        ClickConfirmCommand = ReactiveCommand.Create(manager.Confirm, Observable.Return(canConfirm));
        ClickCancelCommand = ReactiveCommand.Create(manager.Cancel);
        ClickBackgroundCommand = ReactiveCommand.Create(manager.ClickBackground);
        ClickLinkCommand = ReactiveCommand.Create(manager.OpenLink);
    }

    public PopupViewManager Manager { get; }
    public PopupProperty Props { get; }

    public ICommand ClickConfirmCommand { get; }
    public ICommand ClickCancelCommand { get; }
    public ICommand ClickBackgroundCommand { get; }
    public ICommand ClickLinkCommand { get; }
}

/*
 * Shows a single warning popup and runs the OnConfirm handlers only when the confirm command
 * fires; a background click just closes it. Dismiss resets OnConfirm, so a subscribed handler
 * lasts for one showing only.
 */
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using System.Windows.Input;

namespace AlbeMex.ViewModels.Overlays;

public class PopupCommonWarningViewManager : ViewModelBase
{
    private PopupCommonWarningViewModel? _viewModel;
    public PopupCommonWarningViewModel? ViewModel
    {
        get => _viewModel;
        set => this.RaiseAndSetIfChanged(ref _viewModel, value);
    }

    public event PopupCommonWarningConfirmDelegate OnConfirm = () => { };
    public PopupCommonWarningViewManager()
    {
        ClickBackgroundCommand = ReactiveCommand.Create(Dismiss);
        ClickConfirmCommand = ReactiveCommand.Create(Confirm);
    }

    public ICommand ClickBackgroundCommand { get; }
    public ICommand ClickConfirmCommand { get; }

    public void Dismiss()
    {
        ViewModel = null;
        OnConfirm = () => { };
    }

    public void Show(PopupCommonWarningProperty p)
    {
        ViewModel = new PopupCommonWarningViewModel(this, p);
    }

    public void Confirm()
    {
        // Handlers run before Dismiss clears them.
        OnConfirm();
        Dismiss();
    }
}

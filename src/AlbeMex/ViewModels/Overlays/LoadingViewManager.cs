/*
 * Shows or hides the loading overlay by creating or dropping its view model, so each showing
 * starts with an empty message.
 */
using ReactiveUI;

namespace AlbeMex.ViewModels.Overlays;

public class LoadingViewManager : ViewModelBase
{
    private LoadingViewModel? _viewModel;
    public LoadingViewModel? ViewModel
    {
        get => _viewModel;
        set => this.RaiseAndSetIfChanged(ref _viewModel, value);
    }

    public void ToggleDisplay(bool isShow)
    {
        ViewModel = isShow ? new LoadingViewModel() : null;
    }

    public void SetMessage(string msg)
    {
        // Messages set while the overlay is hidden are ignored.
        if (ViewModel != null)
        {
            ViewModel.Message = msg;
        }
    }
}

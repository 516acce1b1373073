/*
 * Holds the error popup currently shown, or null when none is open. The setter is private, so only
 * Show and Dismiss change it, and showing a new error replaces any open one.
 */
using ReactiveUI;

namespace AlbeMex.ViewModels.Overlays;

public class PopupErrorViewManager : ViewModelBase
{
    #region members

    private PopupErrorViewModel _viewModel;

    #endregion members

    #region properties

    public PopupErrorViewModel ViewModel
    {
        get => _viewModel;
        private set => this.RaiseAndSetIfChanged(ref _viewModel, value);
    }

    #endregion properties

    #region public methods

    internal void Dismiss()
    {
        ViewModel = null;
    }

    internal void Show(string errorMessage)
    {
        ViewModel = new PopupErrorViewModel(errorMessage, Dismiss);
    }

    #endregion public methods
}

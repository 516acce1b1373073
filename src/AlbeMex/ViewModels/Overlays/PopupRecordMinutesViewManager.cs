/*
 * Holds the record-minutes popup currently shown, or null when it is closed. The local storage
 * service and overlay model come through the primary constructor and are reused for every popup.
 * Navigation, global state and config are supplied at each Show.
 */
using AlbeMex.Models;
using AlbeMex.Services;
using ReactiveUI;

namespace AlbeMex.ViewModels.Overlays;

public class PopupRecordMinutesViewManager(ILocalStorageService localStorageService, OverlayModel overlayModel) : ViewModelBase
{
    #region members

    private PopupRecordMinutesViewModel _viewModel;

    #endregion members

    #region properties

    public PopupRecordMinutesViewModel ViewModel
    {
        get => _viewModel;
        set => this.RaiseAndSetIfChanged(ref _viewModel, value);
    }

    #endregion properties

    #region public methods

    public void Show(INavigationManager navigationManager, GlobalStateModel globalState, AppConfigModel appConfig)
    {
        ViewModel = new PopupRecordMinutesViewModel(localStorageService, navigationManager, Dismiss, globalState, appConfig,overlayModel);
    }

    public void Dismiss()
    {
        ViewModel = null;
    }

    #endregion public methods
}

/*
 * Holds the picture-editing popup currently shown, or null when none is open, and the setter
 * notifies the view. Show builds a new view model wired to Dismiss, so the popup's own close and
 * save actions clear it.
 */
using System;
using Avalonia.Media.Imaging;
using AlbeMex.Services;
using ReactiveUI;

namespace AlbeMex.ViewModels.Overlays;

public class PopupEditPictureViewManager : ViewModelBase
{
    #region members

    private PopupEditPictureViewModel _viewModel;

    #endregion members

    #region properties

    public PopupEditPictureViewModel ViewModel
    {
        get => _viewModel;
        set => this.RaiseAndSetIfChanged(ref _viewModel, value);
    }

    #endregion properties

    #region public methods

    internal void Dismiss()
    {
        ViewModel = null;
    }

    internal void Show(Uri imageUri, IFilesService filesService, Action<string> setProfilePicture)
    {
        ViewModel = new PopupEditPictureViewModel(Dismiss, imageUri, filesService, setProfilePicture);
    }

    #endregion public methods
}

/*
 * Holds the view model of the popup where audio files are picked for upload. Show builds a new
 * PopupUploadAudioFilesViewModel from the injected reader, files service and process helper,
 * together with the given state and overlay. Every close path sets it back to null, and the view
 * sees this through the raised change.
 */
using AlbeMex.Assets;
using AlbeMex.Models;
using AlbeMex.Services;
using AlbeMex.Utils;
using AlbeMex.Utils.FileLoaders;
using ReactiveUI;

namespace AlbeMex.ViewModels.Overlays;

public class PopupUploadAudioFilesViewManager : ViewModelBase
{
    #region Properties
    private IAudioFileReader _audioFileReader;
    private IFilesService _filesService;
    private IProcessHelper _processHelper;
    private PopupUploadAudioFilesViewModel _viewModel;
    #endregion

    #region constructor
    public PopupUploadAudioFilesViewManager(IAudioFileReader audioFileReader, IFilesService filesService, IProcessHelper processHelper)
    {
        _audioFileReader = audioFileReader;
        _filesService = filesService;
        _processHelper = processHelper;
    }
    #endregion

    public PopupUploadAudioFilesViewModel ViewModel
    {
        get => _viewModel;
        // The setter is private, so only Show and Dismiss change the view model.
        private set => this.RaiseAndSetIfChanged(ref _viewModel, value);
    }

    internal void Show(GlobalStateModel globalState, OverlayModel overlay)
    {
        ViewModel = new PopupUploadAudioFilesViewModel(this, _audioFileReader, _filesService, globalState, overlay, _processHelper);
    }

    /// <summary>
    /// A background click and the close button both dismiss at once, with no confirmation.
    /// </summary>
    public void ClickBackgroundCommand()
    {
        Dismiss();
    }

    public void ClickCloseCommand()
    {
        Dismiss();
    }

    public void Dismiss()
    {
        ViewModel = null;
    }
}

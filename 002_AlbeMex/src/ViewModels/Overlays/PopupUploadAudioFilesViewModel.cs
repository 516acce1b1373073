using AlbeMex.Models;
using AlbeMex.Services;
using AlbeMex.Utils;
using AlbeMex.Utils.FileLoaders;
using System.Collections.Generic;

namespace AlbeMex.ViewModels.Overlays;

/// <summary>
/// The "upload audio files" popup: pick the files, check them against the quota, set their topic and language,
/// then hand them to the upload process popup.
/// </summary>
public class PopupUploadAudioFilesViewModel : ViewModelBase
{
    private readonly PopupUploadAudioFilesViewManager _manager;
    private readonly IAudioFileReader _audioFileReader;
    private readonly IFilesService _filesService;
    private readonly GlobalStateModel _globalState;
    private readonly OverlayModel _overlay;
    private readonly IProcessHelper _processHelper;

    public PopupUploadAudioFilesViewModel(PopupUploadAudioFilesViewManager manager, IAudioFileReader audioFileReader,
        IFilesService filesService, GlobalStateModel globalState, OverlayModel overlay, IProcessHelper processHelper)
    {
        _manager = manager;
        _audioFileReader = audioFileReader;
        _filesService = filesService;
        _globalState = globalState;
        _overlay = overlay;
        _processHelper = processHelper;
        SourceLanguages = AppConfigModel.GenerateBatchAsrLanguageOptions();
    }

    public List<LanguageOptionModel> SourceLanguages { get; }
}

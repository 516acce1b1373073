/*
 * Gathers the overlay managers in one object, so pages reach loading, error and popup overlays
 * through a single dependency. Managers that need services are built in the constructor from
 * injected ones, and the rest are built at declaration. ClearAll dismisses them together, for
 * example when ErrorViewManager restarts the app.
 */
using AlbeMex.Models;
using AlbeMex.Services;
using AlbeMex.Services.ApiService;
using AlbeMex.Utils;
using AlbeMex.Utils.FileLoaders;

namespace AlbeMex.ViewModels.Overlays;

public class OverlayModel : ViewModelBase
{
    public LoadingViewManager LoadingViewManager { get; } = new();
    public AppVersionViewManager AppVersionViewManager { get; } = new();
    public ErrorViewManager ErrorViewManager { get; }
    public PopupViewManager PopupViewManager { get; }
    public PopupRecordMinutesViewManager PopupRecordMinutesViewManager { get; }
    public PopupRecordNonRealtimeMeetingViewManager PopupRecordNonRealtimeMeetingViewManager { get; }
    public PopupSummarySettingViewManager PopupSummarySettingViewManager { get; } = new();
    public PopupUploadAudioFilesViewManager PopupUploadAudioFilesViewManager { get; }
    public PopupUploadAudioFilesProcessViewManager PopupUploadAudioFilesProcessViewManager { get; }
    public PopupDownloadDocumentViewManager PopupDownloadDocumentViewManager { get; }
    public PopupShareSettingViewManager PopupShareSettingViewManager { get; } = new();
    public PopupFilterMeetingsViewManager PopupFilterMeetingsViewManager { get; } = new();
    public PopupDownloadInstallerViewManager PopupDownloadInstallerViewManager { get; } = new();
    public PopupEnableLiveTranslationViewManager PopupEnableLiveTranslationViewManager { get; } = new();
    public PopupEditPictureViewManager PopupEditPictureViewManager { get; set; } = new();
    public PopupSummaryFeedbackViewManager PopupSummaryFeedbackViewManager { get; } = new();
    public PopupErrorViewManager PopupErrorViewManager { get; } = new();
    public PopupTemplateEditorViewManager PopupTemplateEditorViewManager { get; } = new();
    public PopupCommonWarningViewManager PopupCommonWarningViewManager { get; } = new();

    public OverlayModel(
        IValvaTorpiService valvaTorpiService,
        IUploadFileService uploadFileService,
        IAudioFileReader audioFileReader,
        IFilesService filesService,
        IProcessHelper processHelper,
        ILocalStorageService localStorageService,
        GlobalStateModel globalState
    )
    {
        PopupViewManager = new PopupViewManager(processHelper);
        // These two managers receive this OverlayModel while its constructor is still running.
        // ErrorViewManager is assigned last, so it is still null while they are being built.
        PopupRecordMinutesViewManager = new PopupRecordMinutesViewManager(localStorageService, this);
        PopupRecordNonRealtimeMeetingViewManager = new PopupRecordNonRealtimeMeetingViewManager(globalState, this);
        PopupUploadAudioFilesViewManager = new PopupUploadAudioFilesViewManager(audioFileReader, filesService, processHelper);
        PopupUploadAudioFilesProcessViewManager = new PopupUploadAudioFilesProcessViewManager(valvaTorpiService, uploadFileService);
        PopupDownloadDocumentViewManager = new PopupDownloadDocumentViewManager(valvaTorpiService, filesService);
        // ErrorViewManager takes this model so that its restart action can call ClearAll.
        ErrorViewManager = new ErrorViewManager(this);
    }

    /// <summary>
    /// Dismisses eighteen of the nineteen managers, leaving only AppVersionViewManager untouched.
    /// The error view goes first, which also drops any pending retry callback.
    /// </summary>
    public void ClearAll()
    {
        ErrorViewManager.Dismiss();
        // Loading is hidden through ToggleDisplay(false), which drops its view model and message.
        LoadingViewManager.ToggleDisplay(false);
        // PopupViewManager is closed with ForceDismiss, the same call LaunchViewModel makes before
        // checking the version.
        PopupViewManager.ForceDismiss();
        PopupRecordMinutesViewManager.Dismiss();
        PopupRecordNonRealtimeMeetingViewManager.Dismiss();
        PopupSummarySettingViewManager.Dismiss();
        PopupUploadAudioFilesViewManager.Dismiss();
        PopupUploadAudioFilesProcessViewManager.Dismiss();
        PopupDownloadDocumentViewManager.Dismiss();
        PopupShareSettingViewManager.Dismiss();
        PopupFilterMeetingsViewManager.Dismiss();
        PopupDownloadInstallerViewManager.Dismiss();
        PopupEnableLiveTranslationViewManager.Dismiss();
        // This property has a public setter, so the call dismisses whichever instance is assigned
        // at that moment.
        PopupEditPictureViewManager.Dismiss();
        PopupSummaryFeedbackViewManager.Dismiss();
        PopupErrorViewManager.Dismiss();
        PopupTemplateEditorViewManager.Dismiss();
        PopupCommonWarningViewManager.Dismiss();
    }
}

/*
 * Exposes the overlay and navigation state to the main window. Its constructor runs start-up side
 * effects in order: it clears the upload folder, focuses the current page, starts audio device
 * checks, sets the stereo output as the default device, and starts meeting recovery for the
 * current page.
 */
using AlbeMex.Domain.Audio.Device;
using AlbeMex.Services;
using AlbeMex.Services.ApiService;
using AlbeMex.ViewModels.Overlays;

namespace AlbeMex.ViewModels;

public class MainWindowViewModel : ViewModelBase
{
    public MainWindowViewModel(OverlayModel overlayModel,
        INavigationManager navigationManager,
        MeetingPostProcessor meetingPostProcessor,
        IValvaTorpiService valvaTorpiService,
        IUploadFileService uploadFileService)
    {
        uploadFileService.TryDeleteUploadFolder();
        navigationManager.CurrentPage.OnFocus();
        AudioDevice.StartCheckDevice();
        IxvetoDeviceSwitcher.TrySetTargetDeviceAsDefaultOutputDevice(IxvetoOutputDeviceType.Stereo);
        meetingPostProcessor.StartForRecovery(navigationManager.CurrentPage);
        Overlay = overlayModel;
        NavManager = navigationManager;
    }

    public INavigationManager NavManager { get; }

    public OverlayModel Overlay { get; }
}

/*
 * Intercepts every attempt to close the main window and picks one of three outcomes: shut down,
 * hide, or ask for confirmation. A forced shutdown stops the event listener, and on macOS it also
 * destroys the system audio helper. When no recording is involved, the window is only hidden.
 * During recording, a confirm popup is shown, and its handlers call Close() again so that the
 * second pass takes the shutdown path.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using AlbeMex.Models;
using AlbeMex.Services;
using AlbeMex.Utils;
using AlbeMex.ViewModels.Overlays;
using Microsoft.Extensions.DependencyInjection;
using System.Runtime.InteropServices;

namespace AlbeMex.Views;

public partial class MainWindow : Window
{
    /// <summary>
    /// Cleared only by the record-page confirm handler, so that the Close() it then calls passes
    /// the shutdown check instead of prompting again.
    /// </summary>
    private bool _isKeepRunning = true;

    public MainWindow()
    {
        InitializeComponent();

        Closing += _handleWindowClosing;

        Opened += (s, e) =>
        {
            Utils.MainWindowHelper.SetWindowSizeSafe(this, 1440, 900);
        };
    }

    private void _handleWindowClosing(object? s, WindowClosingEventArgs e)
    {
        var navigationManager = App.ServiceProvider.GetRequiredService<INavigationManager>();
        var currentPage = navigationManager.CurrentPage;
        var state = App.ServiceProvider.GetRequiredService<GlobalStateModel>();
        var isRecorderRunning = state.IsRecorderRunning;
        var isOnRecordPage = currentPage.ViewModel is ViewModels.Pages.Record.PageRecordViewModel;
        // For example, a recorder still running while another page is open still triggers the
        // prompt.
        var shouldShowModal = isRecorderRunning || isOnRecordPage;

        // 当程序尝试自动关闭，或者在录制页面主动尝试关闭则强制关闭程序
	if ((e.IsProgrammatic && !isOnRecordPage) || (!_isKeepRunning && isOnRecordPage))
        {
            state.IsManuallyClosed = true;
            IxvetoEventListener.StopListenEvent();
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                SystemAudioHelpers.Destroy();
            }
            return;
        }
        
        // Cancelling keeps the process alive in both remaining branches: the window is either
        // hidden or left open behind the popup.
        e.Cancel = true;
        
        var manager = App.ServiceProvider.GetRequiredService<OverlayModel>().PopupViewManager;

        if (!shouldShowModal)
        {
            if (currentPage.ViewModel is ViewModels.Pages.ReviewMeeting.PageReviewMeetingViewModel reviewViewModel)
            {
                reviewViewModel.StopAudio();
            }
	    // 非录制状态直接隐藏主窗口
            ((Window?) s)?.Hide();
            
            // 如果有关闭 Popup 并且没有处在录制中状态
            if (manager.ViewModel != null && manager.ViewModel.Props.IsClosableWhenWindowHidden) {
                manager.ForceDismiss();
            }
        }
        else
        {
            var properties = new PopupProperty
            {
                Title = Assets.Resources.PageRecordAppCloseHintTitle,
                Description = Assets.Resources.PageRecordAppCloseHintSubtitle,
            };
            
            if (isOnRecordPage)
            {
                // The recognition session is awaited before the flag is cleared, so Close() runs
                // only after that session has shut down.
                manager.OnConfirm += async () =>
                {
                    // 在关闭程序前关闭再识别服务
                    if (App.CurrentAsrSession != null)
                    {
                        await App.CurrentAsrSession.Close();
                    }
                    _isKeepRunning = false;
                    Close();
                };
            }

            if (isRecorderRunning)
            {
                // 如果是离线录制的状态，需要用户先确认是否存储本地媒体文件
                manager.OnConfirm += () =>
                {
                    App.ServiceProvider.GetRequiredService<OverlayModel>().PopupRecordNonRealtimeMeetingViewManager
                        .ForceDismiss();
                    // Off the record page, this programmatic Close() meets the first shutdown
                    // condition.
                    Close();
                };
            }

            manager.Show(properties);
        }
    }
}

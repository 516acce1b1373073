using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using AlbeMex.Assets;
using AlbeMex.Domain.Audio.Device;
using AlbeMex.Models;
using AlbeMex.ViewModels.Overlays;
using AlbeMex.Views;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Platform;
using PortAudioSharp;
using Xunit;
using static AlbeMex.Tests.TestApp;

namespace AlbeMex.Tests;

[Collection("App")]
public class WindowTests
{
    // The main window App.OnFrameworkInitializationCompleted made.
    private static Window ShowMainWindow()
    {
        var window = ((IClassicDesktopStyleApplicationLifetime)Application.Current!.ApplicationLifetime!).MainWindow!;
        window.Show();
        return window;
    }

    // What the window manager's close button does.
    private static void CloseAsUser(Window window) =>
        ((Func<WindowCloseReason, bool>)typeof(IWindowImpl).GetProperty("Closing")!.GetValue(window.PlatformImpl)!)
        .Invoke(WindowCloseReason.WindowClosing);

    // Closing the window hides it (with the popups marked for that); the tray's Open brings it back.
    [AvaloniaFact]
    public async Task ClosingHidesTheWindowToTheTrayAndOpenShowsItAgain()
    {
        var window = ShowMainWindow();
        var popup = Get<OverlayModel>().PopupViewManager;
        // Marked to be closed when the window hides, which the null check after closing confirms.
        popup.Show(new PopupProperty { IsClosableWhenWindowHidden = true });

        CloseAsUser(window);
        Assert.False(window.IsVisible);
        Assert.Null(popup.ViewModel);

        // Item 0 of the tray menu is Open.
        var open = (NativeMenuItem)TrayIcon.GetIcons(Application.Current!)![0].Menu!.Items[0];
        open.Command!.Execute(null);
        await WaitUntil(() => window.IsVisible);
    }

    // The close guard: while the offline recorder runs, closing asks first and Cancel keeps the window.
    [AvaloniaFact]
    public void ClosingWhileRecordingAsksFirst()
    {
        var window = ShowMainWindow();
        var state = Get<GlobalStateModel>();
        var popup = Get<OverlayModel>().PopupViewManager;
        // Reset in finally, because the App is shared: a stuck flag would make every later close
        // ask.
        state.IsRecorderRunning = true;
        try
        {
            CloseAsUser(window);
            Assert.True(window.IsVisible);
            Assert.Equal(Resources.PageRecordAppCloseHintTitle, popup.ViewModel!.Props.Title);
            popup.Cancel();
            Assert.True(window.IsVisible);
        }
        finally
        {
            state.IsRecorderRunning = false;
        }
    }

    /// <summary>
    /// Environment.SetEnvironmentVariable does not change the C environment that ALSA reads, so
    /// setenv is called directly.
    /// </summary>
    [DllImport("libc")]
    private static extern int setenv(string name, string value, int overwrite);

    // Another ALSA configuration stands for plugging or unplugging a device: ALSA reads it at the next device scan.
    private static void UseAlsaConfiguration(string path)
    {
        setenv("ALSA_CONFIG_PATH", path, 1);
    }

    // The device watch shows the "no device" hint when the default input goes and dismisses it when it comes
    // back (the ALSA configuration is switched to one without a microphone and back), also after a device failed to open.
    [AvaloniaFact]
    public async Task TheDeviceHintShowsWhenTheMicrophoneGoesAndGoesWhenItComesBack()
    {
        ShowMainWindow();
        // Index DeviceCount is one past the last device, so opening it fails. This covers the
        // "after a failed open" case.
        Assert.Throws<PortAudioException>(() => new InputAudioDevice(PortAudio.DeviceCount, 16000, 1).Open());
        var popup = Get<OverlayModel>().PopupViewManager;
        var withMicrophone = Environment.GetEnvironmentVariable("ALSA_CONFIG_PATH")!;
        var withoutMicrophone = Path.GetTempFileName();
        // A default device with only a playback side, into a null sink, so no input device exists.
        File.WriteAllText(withoutMicrophone,
            "pcm.!default { type asym playback.pcm { type file slave.pcm { type null } file \"/dev/null\" format \"raw\" } }\n");
        UseAlsaConfiguration(withoutMicrophone);
        try
        {
            await WaitUntil(() => popup.ViewModel?.Props.Title == Resources.PopupDeviceNotConnectTitle);
        }
        finally
        {
            // Restored in finally so later tests keep their microphone.
            UseAlsaConfiguration(withMicrophone);
        }

        await WaitUntil(() => popup.ViewModel == null);
    }
}

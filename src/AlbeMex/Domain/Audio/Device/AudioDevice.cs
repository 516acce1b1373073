using AlbeMex.Assets;
using AlbeMex.ViewModels.Overlays;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using PortAudioSharp;
using Sentry;
using System;
using System.ComponentModel;
using System.Threading;

namespace AlbeMex.Domain.Audio.Device;

/// <summary>
/// Listeners get the new name first and the old one second; either is an empty string when no valid
/// device index is behind it.
/// </summary>
public delegate void AudioInputDeviceChangeDelegate(string nextDeviceName, string prevDeviceName);
public delegate void AudioOutputDeviceChangeDelegate(string nextDeviceName, string prevDeviceName);

/// <summary>
/// Ixveto CSP-102(X-Ear 1)兩種 streaming 模式的本端列舉。
/// </summary>
internal enum IxvetoOutputDeviceType
{
    [Description("Stereo")]
    Stereo = 0,

    [Description("Hands-Free")]
    HandsFree = 1,
}

/// <summary>
/// The base of the PortAudio devices: open and close with the denoise hooks, the default devices (boxed PortAudio
/// device indices, also used as locks), and the hot-plug watch that shows the device hint when no input device is
/// left and dismisses it when one comes back.
/// </summary>
public abstract class AudioDevice
{
    /// <summary>
    /// The background watch runs one device check every 5000 ms.
    /// </summary>
    private const int CheckDeviceIntervalMs = 5000;
    private static readonly object s_lock = new();
    /// <summary>
    /// Number of devices between Open and Close. PortAudio is reinitialized only while this is
    /// zero, because reinitializing would close the open streams.
    /// </summary>
    private static int s_openDeviceCount;
    private static bool s_isCheckingDevice;
    private bool _isDenoised;

    /// <summary>
    /// A boxed PortAudio index, where -1 means no device. The box is also the lock the devices
    /// take, and it is replaced only when the index changes.
    /// </summary>
    protected static object DefaultInputDevice { get; private set; } = -1;
    protected static object DefaultOutputDevice { get; private set; } = -1;

    public static bool IsDeviceHintShowing { get; set; }

    public static event AudioInputDeviceChangeDelegate? OnInputDeviceChange;
    public static event AudioOutputDeviceChangeDelegate? OnOutputDeviceChange;

    public bool IsDenoised
    {
        get => _isDenoised;
        set
        {
            if (_isDenoised == value) return;
            // The stored state is what the hook reports. If OnDenoiseOpen returns false the value
            // stays false, and if OnDenoiseClose returns false it stays true.
            _isDenoised = value ? OnDenoiseOpen() : !OnDenoiseClose();
        }
    }

    public void Open()
    {
        // The count rises before OnOpen, so a device-list update running meanwhile does not
        // reinitialize PortAudio under the new stream. It is undone if OnOpen throws.
        lock (s_lock) s_openDeviceCount++;
        try
        {
            OnOpen();
        }
        catch
        {
            lock (s_lock) s_openDeviceCount--;
            throw;
        }
    }

    public void Close()
    {
        // The count drops only after OnClose has returned.
        OnClose();
        lock (s_lock) s_openDeviceCount--;
    }

    public abstract byte[] Read();

    public abstract unsafe void Write(byte** extendedData, int inSamples);

    protected abstract void OnOpen();

    protected abstract void OnClose();

    protected abstract bool OnDenoiseOpen();

    protected abstract bool OnDenoiseClose();

    public static bool CheckIsIxvetoCsp102(string deviceName) =>
        deviceName.Contains("Ixveto CSP-102", StringComparison.OrdinalIgnoreCase);

    public static bool CheckIsIxvetoXearOne(string deviceName) =>
        deviceName.Contains("X-Ear 1", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Reads PortAudio's device list again (it only changes after a new initialization, which closes every
    /// stream, so it is done only while no device is open) and the default devices, and tells the listeners when a
    /// default device changed. It holds the locks the devices read PortAudio under.
    /// </summary>
    protected static void UpdateDeviceListAndDefaultDevices()
    {
        // The locks are taken in this order: s_lock, then input, then output. Other code that
        // holds more than one of them must keep the same order, or the threads can deadlock.
        lock (s_lock)
        lock (DefaultInputDevice)
        lock (DefaultOutputDevice)
        {
            if (s_openDeviceCount == 0)
            {
                PortAudio.Terminate();
                PortAudio.Initialize();
            }

            // The old names are looked up after the reinitialization, so each old index is named
            // from the current list.
            var previousInput = (int)DefaultInputDevice;
            var previousOutput = (int)DefaultOutputDevice;
            var previousInputName = GetDeviceName(previousInput);
            var previousOutputName = GetDeviceName(previousOutput);
            // A default device is boxed anew only when it changed: its box is the lock the devices take.
            if (PortAudio.DefaultInputDevice != previousInput) DefaultInputDevice = PortAudio.DefaultInputDevice;
            if (PortAudio.DefaultOutputDevice != previousOutput) DefaultOutputDevice = PortAudio.DefaultOutputDevice;
            var inputName = GetDeviceName((int)DefaultInputDevice);
            var outputName = GetDeviceName((int)DefaultOutputDevice);
            // Changes are detected by name, so an index change with the same name raises no event.
            // Listeners run on this thread while all three locks are held.
            if (inputName != previousInputName) OnInputDeviceChange?.Invoke(inputName, previousInputName);
            if (outputName != previousOutputName) OnOutputDeviceChange?.Invoke(outputName, previousOutputName);
        }
    }

    private static string GetDeviceName(int device) =>
        device >= 0 && device < PortAudio.DeviceCount ? PortAudio.GetDeviceInfo(device).name : string.Empty;

    /// <summary>
    /// Returns true, and shows the device hint, when there is no input device to record from; when asked (not by the
    /// watch), also when the hint was dismissed by something else.
    /// </summary>
    public static bool CheckDevice(bool isAsked = true)
    {
        UpdateDeviceListAndDefaultDevices();
        // -1, meaning no input device, is the only negative value this check expects.
        if ((int)DefaultInputDevice >= 0) return false;

        var popupViewManager = App.ServiceProvider.GetRequiredService<OverlayModel>().PopupViewManager;
        // && binds tighter than ||. The hint is shown when it is not already showing, or when the
        // call was asked for and no popup view model is present.
        if (!IsDeviceHintShowing || isAsked && popupViewManager.ViewModel == null)
        {
            // The flag is set before posting, so the next watch pass does not post the hint again.
            IsDeviceHintShowing = true;
            Dispatcher.UIThread.Post(() =>
                popupViewManager.Show(new PopupProperty
                {
                    Title = Resources.PopupDeviceNotConnectTitle,
                    Description = Resources.PopupDeviceNotConnectDescription,
                    IsVisibleCancelButton = false,
                }));
        }

        return true;
    }

    /// <summary>
    /// Watches the devices in the background: the hint shows while no input device is there and goes when one is.
    /// </summary>
    public static void StartCheckDevice()
    {
        if (s_isCheckingDevice) return;
        s_isCheckingDevice = true;
        // A background thread, so it does not keep the process alive. It loops for the life of the
        // process, and each failure is logged and the loop goes on.
        new Thread(() =>
        {
            while (true)
            {
                try
                {
                    // false means an input device exists, so a hint that is still showing is
                    // dismissed.
                    if (!CheckDevice(false) && IsDeviceHintShowing)
                    {
                        IsDeviceHintShowing = false;
                        Dispatcher.UIThread.Post(() =>
                            App.ServiceProvider.GetRequiredService<OverlayModel>().PopupViewManager.ForceDismiss());
                    }
                }
                catch (Exception e)
                {
                    SentrySdk.CaptureException(e);
                    App.Logger.PrintExceptionDetails(e);
                }

                Thread.Sleep(CheckDeviceIntervalMs);
            }
        }) { IsBackground = true }.Start();
    }

    public static void ClearOutputDeviceChangeListener()
    {
        // Removes every output-change listener at once.
        OnOutputDeviceChange = null;
    }
}

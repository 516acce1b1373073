/*
 * Wraps PortAudio device enumeration and stream creation by device index. The device list and the
 * loopback lookup walk every index from 0 to the device count. Stream creation builds 16-bit
 * parameters from the device's defaults and opens the stream. If that fails, it reports the error,
 * sets the shared device-hint flag, and shows a popup that treats the current page as the
 * recording page for input or the meeting-review page for output, then returns null.
 */
using System;
using System.Collections.Generic;
using AlbeMex.Assets;
using AlbeMex.Domain.Audio.Device;
using AlbeMex.Services;
using AlbeMex.ViewModels.Overlays;
using AlbeMex.ViewModels.Pages.Record;
using AlbeMex.ViewModels.Pages.ReviewMeeting;
using Microsoft.Extensions.DependencyInjection;
using PortAudioSharp;
using Sentry;

namespace AlbeMex.Utils;

public static class PortAudioHelper
{
    public static void PrintDeviceList()
    {
        for (int deviceIndex = 0; deviceIndex < PortAudio.DeviceCount; deviceIndex++)
        {
            DeviceInfo deviceInfo = PortAudio.GetDeviceInfo(deviceIndex);
            Console.WriteLine(deviceInfo);
        }
    }

    /// <summary>
    /// Keys are PortAudio device indexes, so they can be passed straight to the stream and loopback
    /// methods; devices with no input channels are left out.
    /// </summary>
    public static Dictionary<int, DeviceInfo> GetInputDevices()
    {
        var inputDevices = new Dictionary<int, DeviceInfo>();

        for (int deviceIndex = 0; deviceIndex < PortAudio.DeviceCount; deviceIndex++)
        {
            DeviceInfo deviceInfo = PortAudio.GetDeviceInfo(deviceIndex);
            if (deviceInfo.maxInputChannels > 0)
            {
                inputDevices.Add(deviceIndex, deviceInfo);
            }
        }

        return inputDevices;
    }

    /// <summary>
    /// Returns the first loopback device whose name starts with the given device's name, or -1 when
    /// none does.
    /// </summary>
    public static int FindLoopbackDevice(int device)
    {
        DeviceInfo deviceInfo = PortAudio.GetDeviceInfo(device);

        for (int deviceIndex = 0; deviceIndex < PortAudio.DeviceCount; deviceIndex++)
        {
            if (PortAudio.IsLoopback(deviceIndex) == 1 &&
                PortAudio.GetDeviceInfo(deviceIndex).name.StartsWith(deviceInfo.name)) return deviceIndex;
        }

        return -1;
    }

    public static Stream? CreateInputStream(int device)
    {
        DeviceInfo deviceInfo = PortAudio.GetDeviceInfo(device);
        StreamParameters audioParams = new StreamParameters
        {
            device = device,
            channelCount = deviceInfo.maxInputChannels,
            sampleFormat = SampleFormat.Int16,
            suggestedLatency = deviceInfo.defaultLowInputLatency,
            hostApiSpecificStreamInfo = IntPtr.Zero
        };

        return TryCreateStream(deviceInfo, inParams: audioParams);
    }

    public static Stream? CreateOutputStream(int device)
    {
        DeviceInfo deviceInfo = PortAudio.GetDeviceInfo(device);
        StreamParameters audioParams = new StreamParameters
        {
            device = device,
            channelCount = deviceInfo.maxOutputChannels,
            sampleFormat = SampleFormat.Int16,
            suggestedLatency = deviceInfo.defaultLowInputLatency,
            hostApiSpecificStreamInfo = IntPtr.Zero
        };

        return TryCreateStream(deviceInfo, outParams: audioParams);
    }

    private static Stream? TryCreateStream(DeviceInfo info, StreamParameters? inParams = null,
        StreamParameters? outParams = null)
    {
        try
        {
            const double bufferDurationPercent = 0.02; // 1% ~ 5% 之間調整，在回掉時間裡面是 Granularity ms
            // Frames per buffer are 2% of the default sample rate, so each buffer holds 20 ms:
            // 48000 Hz gives 960 frames. No callback is passed, so PortAudio uses blocking reads
            // and writes.
            var device = new Stream(inParams, outParams, info.defaultSampleRate,
                (uint)(info.defaultSampleRate * bufferDurationPercent),
                StreamFlags.ClipOff, null, IntPtr.Zero);

            return device;
        }
        catch (Exception ex)
        {
            SentrySdk.CaptureException(ex);
            App.Logger.PrintExceptionDetails(ex);

            // The static flag on AudioDevice is set on every failure, before the popup is chosen.
            AudioDevice.IsDeviceHintShowing = true;
            PopupViewManager popupViewManager = App.ServiceProvider.GetRequiredService<OverlayModel>().PopupViewManager;

            if (inParams != null)
            {
                // Confirming stops recording on the current page, cast to the recording view
                // model, then dismisses the popup, which has no cancel button and cannot be closed
                // otherwise.
                popupViewManager.OnConfirm += async () =>
                {
                    await ((PageRecordViewModel)App.ServiceProvider.GetRequiredService<INavigationManager>()
                        .CurrentPage.ViewModel!).StopRecordAsync();
                    popupViewManager.ForceDismiss();
                };
                popupViewManager.Show(new PopupProperty
                {
                    Title = Resources.PopupDeviceInitializeFailedTitle,
                    Description = Resources.PopupInputDeviceInitializeFailedDescription,
                    ConfirmButtonTitle = Resources.CommonStopRecording,
                    IsVisibleCancelButton = false,
                    IsClosable = false
                });
            }
            else if (outParams != null)
            {
                ((PageReviewMeetingViewModel)App.ServiceProvider.GetRequiredService<INavigationManager>()
                    .CurrentPage.ViewModel!).StopAudio();
                // For output, audio on the review page is stopped first, and the popup only
                // informs, with no confirm action attached.
                popupViewManager.Show(new PopupProperty
                {
                    Title = Resources.PopupDeviceInitializeFailedTitle,
                    Description = Resources.PopupOutputDeviceInitializeFailedDescription,
                    IsVisibleCancelButton = false
                });
            }

            // Null means no stream was created, and the popup has already been shown.
            return null;
        }
    }
}

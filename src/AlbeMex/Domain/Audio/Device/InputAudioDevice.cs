/*
 * Captures input audio through a PortAudio input stream and converts it with an FFmpeg resampler.
 * The resampler takes the device's default rate and maximum input channels and outputs the
 * requested rate and channel count as signed 16-bit samples. OnOpen builds and starts the stream,
 * and each Read pulls one buffer. In auto-detect mode, Read first follows the default input device
 * and rebuilds the stream and resampler when that device has changed. A failed read is reported,
 * the device lists are refreshed, the stream is rebuilt and an empty array is returned. ReadTask
 * wraps Read with a 50 ms wait.
 */
using FFmpeg.AutoGen;
using HDASDK;
using AlbeMex.Domain.Audio.Resampler;
using AlbeMex.Utils;
using Microsoft.Extensions.DependencyInjection;
using PortAudioSharp;
using Sentry;
using System;
using System.Threading.Tasks;
using XEAR_ONE_SDK;

namespace AlbeMex.Domain.Audio.Device;

public class InputAudioDevice : AudioDevice
{
    /// <summary>
    /// Set only when the constructor receives a negative id; it makes Read and
    /// UpdateDeviceIdAndRestartStream track the default input device.
    /// </summary>
    private readonly bool _isAutoDetect;
    private readonly int _channels;
    private readonly int _sampleRate;

    private FFmpegAudioResampler _resampler;
    private Stream _stream;
    /// <summary>
    /// True while Read is running, so that ReadTask can refuse to start a second read on top of an
    /// unfinished one.
    /// </summary>
    private bool _isReading;
    private int _deviceId;

    public InputAudioDevice(int deviceId, int sampleRate, int channels)
    {
        // A negative id such as -1 means auto-detect, so the device starts as PortAudio's default
        // input device.
        if (deviceId < 0)
        {
            // Auto-detect mode
            _isAutoDetect = true;
            deviceId = PortAudio.DefaultInputDevice;
        }

        _deviceId = deviceId;
        _sampleRate = sampleRate;
        _channels = channels;
    }

    protected override void OnOpen()
    {
        CreateStream();
        _stream?.Start();
    }

    protected override void OnClose()
    {
        _stream?.Close();
    }

    private void CreateStream()
    {
        // The resampler's source format comes from the device, and its target comes from the
        // constructor. For example, a 48000 Hz stereo device with 16000 Hz mono requested is
        // converted from 48000/2 to 16000/1.
        var deviceInfo = PortAudio.GetDeviceInfo(_deviceId);
        _stream = PortAudioHelper.CreateInputStream(_deviceId);
        _resampler = new FFmpegAudioResampler(
            (int)deviceInfo.defaultSampleRate, deviceInfo.maxInputChannels,
            _sampleRate, _channels, AVSampleFormat.AV_SAMPLE_FMT_S16);
    }

    public override byte[] Read()
    {
        _isReading = true;
        
        var audioData = Array.Empty<byte>();
        try
        {
            // Thread-safe read
            lock (DefaultInputDevice)
            {
                // When the default input device has changed since the stream was built, the stream
                // is rebuilt before reading so that capture follows the new default.
                if (_isAutoDetect && _deviceId != (int)DefaultInputDevice)
                {
                    UpdateDeviceIdAndRestartStream();
                }
            }

            audioData = _resampler.Resample(_stream.ReadStream());
            
            // A successful read means the device is working again, so any device hint popup still
            // on screen is dismissed and the flag is cleared.
            if (IsDeviceHintShowing)
            {
                var overlayModel = App.ServiceProvider.GetRequiredService<ViewModels.Overlays.OverlayModel>();
                overlayModel.PopupViewManager.ForceDismiss();
                IsDeviceHintShowing = false;
            }
        }
        catch (Exception ex)
        {
            SentrySdk.CaptureException(ex);
            App.Logger.PrintExceptionDetails(ex);
            // After a failure, the stream is rebuilt on the current default input device, even
            // when a specific device id was given. That call may fail in turn, and its exception
            // leaves Read.
            UpdateDeviceListAndDefaultDevices();
            UpdateDeviceIdAndRestartStream();
        }
        
        finally
        {
            // The flag is reset even after a failure, so a later ReadTask is not blocked forever.
            _isReading = false;
        }
        return audioData;
    }

    private void UpdateDeviceIdAndRestartStream()
    {
        _deviceId = (int)DefaultInputDevice;
        _stream?.Close();
        CreateStream();
        _stream?.Start();
    }

    public override unsafe void Write(byte** extendedData, int inSamples) => throw new NotSupportedException();

    public async Task<byte[]> ReadTask()
    {
        byte[] result = Array.Empty<byte>();
        
        // Returns an empty array at once while an earlier Read is still running, including one
        // left over from a timed-out call.
        if (_isReading)
        {
            App.Logger.Info("Input audio device is currently reading, returning empty bytes, continue");
            return result;
        }

        // If the read takes longer than 50 ms, this call returns an empty array and the read keeps
        // running in the background. Its data is then discarded, and _isReading stays true until
        // it ends.
        int timeoutMs = 50;
        var readTask = Task.Run(() => Read());
        var delayTask = Task.Delay(timeoutMs);

        var completedTask = await Task.WhenAny(readTask, delayTask);

        if (completedTask == readTask)
        {
            result = await readTask;
        }
        else
        {
            // Timeout occurred, return empty array
            App.Logger.Info("Input audio device is currently reading, returning empty bytes, first");
        }

        return result;
    }

    /// <summary>
    /// Turns on AINR for capture on indexes 0 and 1 through the XearOne helper and on the
    /// CSP102_USB device through FenteVo; the result is always true whatever those calls do.
    /// </summary>
    protected override bool OnDenoiseOpen()
    {
        IxvetoCSP102Helper.SetAINREnable(0, XearONESDK.CmDataFlow.CM_CAPTURE, true);
        IxvetoCSP102Helper.SetAINREnable(1, XearONESDK.CmDataFlow.CM_CAPTURE, true);
        FenteVo.SetAINREnable2(
            FenteVo.CmDevice.CSP102_USB,
            HDASDK.CmDataFlow.eCapture,
            true
        );
        return true;
    }

    /// <summary>
    /// Mirror of OnDenoiseOpen, turning AINR off for capture on the same indexes and device; it
    /// also always returns true.
    /// </summary>
    protected override bool OnDenoiseClose()
    {
        IxvetoCSP102Helper.SetAINREnable(0, XearONESDK.CmDataFlow.CM_CAPTURE, false);
        IxvetoCSP102Helper.SetAINREnable(1, XearONESDK.CmDataFlow.CM_CAPTURE, false);
        FenteVo.SetAINREnable2(
            FenteVo.CmDevice.CSP102_USB,
            HDASDK.CmDataFlow.eCapture,
            false
        );
        return true;
    }
}

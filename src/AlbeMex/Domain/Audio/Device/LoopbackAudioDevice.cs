/*
 * Captures what an output device is playing by reading that device's loopback input through
 * PortAudio. The audio is resampled to the requested rate and channel count as signed 16-bit
 * samples. An output stream on the same device is opened and started next to the capture stream,
 * and the two are closed and rebuilt together. A negative id selects auto-detect, in which Read
 * follows the default output device. A failed read is reported, the device lists are refreshed,
 * both streams are rebuilt, and that call returns an empty array.
 */
using FFmpeg.AutoGen;
using AlbeMex.Domain.Audio.Resampler;
using AlbeMex.Utils;
using Microsoft.Extensions.DependencyInjection;
using PortAudioSharp;
using Sentry;
using System;
using System.ComponentModel.Design;
using XEAR_ONE_SDK;
using HDASDK;

namespace AlbeMex.Domain.Audio.Device;

public class LoopbackAudioDevice : AudioDevice
{
    /// <summary>
    /// Set only when the constructor receives a negative id; Read then rebuilds both streams
    /// whenever the default output device changes.
    /// </summary>
    private readonly bool _isAutoDetect;
    private readonly int _channels;
    private readonly int _sampleRate;

    private FFmpegAudioResampler _resampler;
    /// <summary>
    /// Output stream on the playback device itself, opened, started and closed together with the
    /// loopback capture stream.
    /// </summary>
    private Stream _outStream;
    private Stream _stream;
    private int _deviceId;

    public LoopbackAudioDevice(int deviceId, int sampleRate, int channels)
    {
        if (deviceId < 0)
        {
            // Auto-detect mode
            _isAutoDetect = true;
            deviceId = PortAudio.DefaultOutputDevice;
        }

        _deviceId = deviceId;
        _sampleRate = sampleRate;
        _channels = channels;
    }

    protected override void OnOpen()
    {
        CreateStream();

        // The output stream is started before the capture stream, and
        // UpdateDeviceIdAndRestartStream keeps that order.
        _outStream?.Start();
        _stream?.Start();

    }

    private void CreateStream()
    {
        _outStream = PortAudioHelper.CreateOutputStream(_deviceId);

        // The capture source is the loopback device matched to the output index, so the resampler
        // takes its rate and input channels from that device, not from the output device.
        var loopbackDeviceIndex = PortAudioHelper.FindLoopbackDevice(_deviceId);
        var deviceInfo = PortAudio.GetDeviceInfo(loopbackDeviceIndex);
        _stream = PortAudioHelper.CreateInputStream(loopbackDeviceIndex);

        _resampler = new FFmpegAudioResampler(
            (int)deviceInfo.defaultSampleRate, deviceInfo.maxInputChannels,
            _sampleRate, _channels, AVSampleFormat.AV_SAMPLE_FMT_S16);
    }

    protected override void OnClose()
    {
        _stream?.Close();
        _outStream?.Close();
    }

    public override byte[] Read()
    {
        // Thread-safe read
        lock (DefaultOutputDevice)
        {
            // This check runs outside the try block, so an exception while restarting here leaves
            // Read instead of being caught below.
            if (_isAutoDetect && _deviceId != (int)DefaultOutputDevice)
            {
                UpdateDeviceIdAndRestartStream();
            }
        }

        var audioData = Array.Empty<byte>();
        try
        {
            audioData = _resampler.Resample(_stream.ReadStream());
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
            UpdateDeviceListAndDefaultDevices();
            // After a failure, both streams are rebuilt on the current default output device, even
            // when a specific device id was given.
            UpdateDeviceIdAndRestartStream();
        }

        return audioData;
    }

    private void UpdateDeviceIdAndRestartStream()
    {
        _deviceId = (int)DefaultOutputDevice;
        _stream?.Close();
        _outStream?.Close();
        CreateStream();
        _outStream?.Start();
        _stream?.Start();
    }

    public override unsafe void Write(byte** extendedData, int inSamples) => throw new NotSupportedException();

    /// <summary>
    /// Turns on AINR for render on indexes 0 and 1 and on the CSP102_USB device; the result is
    /// always true.
    /// </summary>
    protected override bool OnDenoiseOpen()
    {
        IxvetoCSP102Helper.SetAINREnable(0, XearONESDK.CmDataFlow.CM_RENDER, true);
        IxvetoCSP102Helper.SetAINREnable(1, XearONESDK.CmDataFlow.CM_RENDER, true);
        FenteVo.SetAINREnable2(
            FenteVo.CmDevice.CSP102_USB,
            HDASDK.CmDataFlow.eRender,
            true
        );
        return true;
    }

    /// <summary>
    /// Turns the same render AINR settings off; also always returns true.
    /// </summary>
    protected override bool OnDenoiseClose()
    {
        IxvetoCSP102Helper.SetAINREnable(0, XearONESDK.CmDataFlow.CM_RENDER, false);
        IxvetoCSP102Helper.SetAINREnable(1, XearONESDK.CmDataFlow.CM_RENDER, false);
        FenteVo.SetAINREnable2(
            FenteVo.CmDevice.CSP102_USB,
            HDASDK.CmDataFlow.eRender,
            false
        );
        return true;
    }
}

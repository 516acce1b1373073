/*
 * Captures audio from one fixed PortAudio input device, resampled from the device's default rate
 * and input channels to the requested rate and channel count as signed 16-bit samples. There is no
 * auto-detect: the device id from the primary constructor is used for every rebuild. Write and
 * both denoise toggles throw NotSupportedException.
 */
using FFmpeg.AutoGen;
using AlbeMex.Domain.Audio.Resampler;
using AlbeMex.Utils;
using Microsoft.Extensions.DependencyInjection;
using PortAudioSharp;
using Sentry;
using System;

namespace AlbeMex.Domain.Audio.Device;

internal class MacLoopbackAudioDevice(int deviceId, int sampleRate, int channels) : AudioDevice
{
    private FFmpegAudioResampler _resampler;
    private Stream _stream;

    public override byte[] Read()
    {
        var audioData = Array.Empty<byte>();
        try
        {
            // ReadStream and Resample throw on a null stream or resampler, so Read before OnOpen
            // ends in the catch below and opens the stream there.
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
            // On failure, the same device is reopened without refreshing the device lists, and
            // this call returns an empty array.
            _stream?.Close();
            CreateStream();
            _stream?.Start();
        }
        return audioData;
    }

    public override unsafe void Write(byte** extendedData, int inSamples)
        => throw new NotSupportedException();

    protected override void OnClose()
    {
        _stream?.Close();
    }

    /// <summary>
    /// Throws instead of returning false, so denoise must not be toggled on this device.
    /// </summary>
    protected override bool OnDenoiseClose()
    {
        throw new NotSupportedException();
    }

    protected override bool OnDenoiseOpen()
    {
        throw new NotSupportedException();
    }

    protected override void OnOpen()
    {
        CreateStream();
        _stream?.Start();
    }

    private void CreateStream()
    {

        var deviceInfo = PortAudio.GetDeviceInfo(deviceId);
        _stream = PortAudioHelper.CreateInputStream(deviceId);
        _resampler = new FFmpegAudioResampler(
            (int)deviceInfo.defaultSampleRate, deviceInfo.maxInputChannels,
            sampleRate, channels, AVSampleFormat.AV_SAMPLE_FMT_S16);
    }

}

/*
 * Plays audio by resampling frames from the caller's rate, channel count and sample format to the
 * output device's default rate and at most two channels. The result is written to a PortAudio
 * output stream. A negative id selects auto-detect, in which Write follows the default output
 * device and rebuilds the stream when it changes. A failed write is reported, the device lists are
 * refreshed, the stream is rebuilt, and that frame is dropped.
 */
using AlbeMex.Domain.Audio.Resampler;
using FFmpeg.AutoGen;
using AlbeMex.Utils;
using PortAudioSharp;
using System;
using Sentry;
using HDASDK;
using XEAR_ONE_SDK;

namespace AlbeMex.Domain.Audio.Device;

internal class OutputAudioDevice : AudioDevice
{
    private readonly bool _isAutoDetect;
    private readonly int _channels;
    /// <summary>
    /// Sample format of incoming frames, which is passed to the resampler as its format.
    /// </summary>
    private readonly AVSampleFormat _sampleFormat;
    private readonly int _sampleRate;

    private FFmpegAudioResampler _resampler;
    private Stream _stream;
    private int _deviceId;

    public OutputAudioDevice(int deviceId, int sampleRate, int channels, AVSampleFormat sampleFormat)
    {
        if (deviceId < 0)
        {
            // Auto-detect mode
            lock (DefaultOutputDevice)
            {
                _isAutoDetect = true;
                deviceId = PortAudio.DefaultOutputDevice;
            }
        }

        _deviceId = deviceId;
        _sampleRate = sampleRate;
        _channels = channels;
        _sampleFormat = sampleFormat;
    }

    protected override void OnOpen()
    {
        CreateStream();
        _stream?.Start();
    }

    private void CreateStream()
    {
        var deviceInfo = PortAudio.GetDeviceInfo(_deviceId);
        _stream = PortAudioHelper.CreateOutputStream(_deviceId);
        _resampler = new FFmpegAudioResampler(
            _sampleRate, _channels,
            (int)deviceInfo.defaultSampleRate, Math.Min(deviceInfo.maxOutputChannels, 2),
            _sampleFormat);
    }

    protected override void OnClose()
    {
        _stream?.Close();
    }

    public override byte[] Read() => throw new NotSupportedException();

    public override unsafe void Write(byte** extendedData, int inSamples)
    {
        // Thread-safe read
        lock (DefaultOutputDevice)
        {
            if (_isAutoDetect && _deviceId != (int)DefaultOutputDevice)
            {
                // When the default output device has changed, the stream is rebuilt before the
                // frame is written, so playback moves to the new default.
                UpdateDeviceIdAndRestartStream();
            }
        }

        try
        {
            // Resampling and writing run in one try block, so a failure in either loses this
            // frame.
            _stream.WriteStream(_resampler.Resample(extendedData, inSamples));
        }
        catch (Exception ex)
        {
            SentrySdk.CaptureException(ex);
            App.Logger.PrintExceptionDetails(ex);
            UpdateDeviceListAndDefaultDevices();
            // After a failure, the stream is rebuilt on the current default output device, even
            // when a specific device id was given.
            UpdateDeviceIdAndRestartStream();
        }
    }

    private void UpdateDeviceIdAndRestartStream()
    {
        _deviceId = (int)DefaultOutputDevice;
        _stream?.Close();
        CreateStream();
        _stream?.Start();
    }

    /// <summary>
    /// Turns on AINR for render on indexes 0 and 1 and on the CSP102_USB device; always returns
    /// true.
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
    /// Turns the same render AINR settings off; always returns true.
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

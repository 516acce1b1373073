// Stand-in for SIPSorceryMedia.Abstractions (not served on NuGet): the media types AlbeMex's audio source,
// recorder and Opus encoder use.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SIPSorceryMedia.Abstractions;

/// <summary>
/// Only Opus is listed here, whereas SIPSorcery's enum also names PCMU, PCMA, G722 and other
/// codecs.
/// </summary>
public enum AudioCodecsEnum { OPUS }

/// <summary>
/// Only two rates are listed here, whereas SIPSorcery's enum also has an 8 kHz rate.
/// </summary>
public enum AudioSamplingRatesEnum { Rate16KHz = 16000, Rate48KHz = 48000 }

public delegate void EncodedSampleDelegate(uint durationRtpUnits, byte[] sample);

public delegate void RawAudioSampleDelegate(AudioSamplingRatesEnum samplingRate, uint durationMilliseconds, short[] sample);

public delegate void SourceErrorDelegate(string errorMessage);

public readonly struct AudioFormat(AudioCodecsEnum codec, int formatID, int clockRate, int channelCount = 1,
    string? parameters = null)
{
    public AudioCodecsEnum Codec { get; } = codec;
    public int FormatID { get; } = formatID;
    public int ClockRate { get; } = clockRate;
    public int ChannelCount { get; } = channelCount;
    public string? Parameters { get; } = parameters;
}

public interface IAudioEncoder
{
    List<AudioFormat> SupportedFormats { get; }

    byte[] EncodeAudio(short[] pcm, AudioFormat format);
}

public interface IAudioSource
{
    event EncodedSampleDelegate OnAudioSourceEncodedSample;
    event RawAudioSampleDelegate OnAudioSourceRawSample;
    event SourceErrorDelegate OnAudioSourceError;
    List<AudioFormat> GetAudioSourceFormats();
    void SetAudioSourceFormat(AudioFormat audioFormat);
    void RestrictFormats(Func<AudioFormat, bool> filter);
    bool IsAudioSourcePaused();
    bool HasEncodedAudioSubscribers();
    Task StartAudio();
    Task PauseAudio();
    Task ResumeAudio();
    Task CloseAudio();
    void ExternalAudioSourceRawSample(AudioSamplingRatesEnum samplingRate, uint durationMilliseconds, short[] sample);
}

public class MediaFormatManager<T>(List<T> supportedFormats)
{
    private List<T> _formats = [.. supportedFormats];

    public T SelectedFormat { get; private set; } = supportedFormats.FirstOrDefault()!;

    public List<T> GetSourceFormats() => _formats;

    public void SetSelectedFormat(T format) => SelectedFormat = format;

    public void RestrictFormats(Func<T, bool> filter)
    {
        _formats = _formats.Where(filter).ToList();
        if (!_formats.Contains(SelectedFormat)) SelectedFormat = _formats.FirstOrDefault()!;
    }
}

/*
 * EncodeAudio appends each call's PCM to _buffer and, once at least one frame is buffered, removes
 * one frame from the front and encodes it with the Concentus encoder created in the constructor.
 * Any remainder waits for the next call. SupportedFormats advertises the single Opus format this
 * instance was built for.
 */
using Concentus;
using Concentus.Enums;
using SIPSorceryMedia.Abstractions;
using System;
using System.Collections.Generic;

namespace AlbeMex.Domain.Audio.Encoder;

/// <summary>
/// Encodes 16-bit PCM to Opus with Concentus, one 20 ms frame per call: samples are buffered until a whole frame is
/// there, and null is returned until then.
/// </summary>
public class OpusAudioEncoder : IAudioEncoder
{
    private const int FrameMilliseconds = 20;
    private const int MaxPacketBytes = 4000;
    private const int OpusPayloadType = 111;

    private readonly IOpusEncoder _encoder;
    private readonly int _frameLength;
    private readonly List<short> _buffer = new();

    public OpusAudioEncoder(int sampleRate, int channels)
    {
        _encoder = OpusCodecFactory.CreateEncoder(sampleRate, channels, OpusApplication.OPUS_APPLICATION_VOIP);
        // Interleaved samples per 20 ms frame: 48000 Hz stereo gives 48000 * 20 / 1000 * 2 = 1920.
        _frameLength = sampleRate * FrameMilliseconds / 1000 * channels;
        SupportedFormats = new List<AudioFormat>
        {
            new(AudioCodecsEnum.OPUS, OpusPayloadType, sampleRate, channels, "useinbandfec=1")
        };
    }

    public List<AudioFormat> SupportedFormats { get; }

    public byte[]? EncodeAudio(short[] pcm, AudioFormat format)
    {
        _buffer.AddRange(pcm);
        if (_buffer.Count < _frameLength) return null;

        var frame = _buffer.GetRange(0, _frameLength).ToArray();
        _buffer.RemoveRange(0, _frameLength);
        var packet = new byte[MaxPacketBytes];
        // Concentus takes the frame size per channel, 1920 / 2 = 960, writes into the 4000-byte
        // scratch packet and returns the encoded length used to trim it.
        var length = _encoder.Encode(frame, _frameLength / format.ChannelCount, packet, packet.Length);
        return packet.AsSpan(0, length).ToArray();
    }
}

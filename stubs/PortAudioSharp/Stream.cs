// Stand-in for PortAudioSharp's Stream: blocking (callback-less) PortAudio streams of interleaved Int16 over
// libportaudio2. ALSA devices without a clock (the file microphone of stubs/alsa) answer at once, so reads and
// writes wait until the audio they carry has taken its real time since Start() (or since a pause).
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

namespace PortAudioSharp;

public class Stream
{
    private readonly object _lock = new();
    private readonly Stopwatch _clock = new();
    private readonly double _sampleRate;
    private readonly uint _framesPerBuffer;
    private readonly int _inputChannels;
    private readonly int _outputChannels;
    private IntPtr _handle;
    private long _frames;

    public Stream(StreamParameters? inParams, StreamParameters? outParams, double sampleRate, uint framesPerBuffer,
        StreamFlags streamFlags, object? callback, object? userData)
    {
        if (callback != null) throw new NotSupportedException("Only blocking streams (no callback) are supported.");
        _sampleRate = sampleRate;
        _framesPerBuffer = framesPerBuffer;
        _inputChannels = inParams?.channelCount ?? 0;
        _outputChannels = outParams?.channelCount ?? 0;
        var input = ToNative(inParams);
        var output = ToNative(outParams);
        unsafe
        {
            PortAudio.Check((int)Native.Pa_OpenStream(out _handle, inParams.HasValue ? &input : null,
                outParams.HasValue ? &output : null, sampleRate, new CULong(framesPerBuffer),
                new CULong((uint)streamFlags), IntPtr.Zero, IntPtr.Zero));
        }
    }

    public void Start()
    {
        lock (_lock)
        {
            PortAudio.Check((int)Native.Pa_StartStream(Handle));
            _frames = 0;
            _clock.Restart();
        }
    }

    public void Stop()
    {
        lock (_lock) PortAudio.Check((int)Native.Pa_StopStream(Handle));
    }

    public void Close()
    {
        lock (_lock)
        {
            if (_handle == IntPtr.Zero) return;
            Native.Pa_CloseStream(_handle);
            _handle = IntPtr.Zero;
        }
    }

    /// <summary>Reads one buffer (framesPerBuffer frames) of interleaved Int16 samples.</summary>
    public byte[] ReadStream()
    {
        var buffer = new byte[_framesPerBuffer * _inputChannels * sizeof(short)];
        lock (_lock) CheckBlocking(Native.Pa_ReadStream(Handle, buffer, new CULong(_framesPerBuffer)));
        WaitForRealTime(_framesPerBuffer);
        return buffer;
    }

    /// <summary>Writes interleaved Int16 samples (all the frames the buffer holds).</summary>
    public void WriteStream(byte[] buffer)
    {
        var frames = (uint)(buffer.Length / (_outputChannels * sizeof(short)));
        if (frames == 0) return;
        lock (_lock) CheckBlocking(Native.Pa_WriteStream(Handle, buffer, new CULong(frames)));
        WaitForRealTime(frames);
    }

    private IntPtr Handle => _handle != IntPtr.Zero ? _handle : throw new PortAudioException(ErrorCode.BadStreamPtr);

    // An overflow or underflow is reported by a read or write that still moved its frames.
    private static void CheckBlocking(ErrorCode result)
    {
        if (result is not (ErrorCode.NoError or ErrorCode.InputOverflowed or ErrorCode.OutputUnderflowed))
            throw new PortAudioException(result);
    }

    // A stream left unread (or unwritten) for longer than a device's buffer holds (a quarter of a second here) loses
    // that time, as a device does: the pace starts again from now.
    private void WaitForRealTime(uint frames)
    {
        var ahead = TimeSpan.FromSeconds((_frames += frames) / _sampleRate) - _clock.Elapsed;
        if (ahead > TimeSpan.Zero)
        {
            Thread.Sleep(ahead);
        }
        else if (ahead < TimeSpan.FromSeconds(-0.25))
        {
            _frames = 0;
            _clock.Restart();
        }
    }

    private static Native.PaStreamParameters ToNative(StreamParameters? parameters) => new()
    {
        device = parameters?.device ?? 0,
        channelCount = parameters?.channelCount ?? 0,
        sampleFormat = new CULong((uint)(parameters?.sampleFormat ?? 0)),
        suggestedLatency = parameters?.suggestedLatency ?? 0,
        hostApiSpecificStreamInfo = parameters?.hostApiSpecificStreamInfo ?? IntPtr.Zero
    };
}

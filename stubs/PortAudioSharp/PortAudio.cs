// Stand-in for the PortAudioSharp binding (not served on NuGet): the members AlbeMex calls, over Debian's
// libportaudio2 (libportaudio.so.2) through P/Invoke. C `unsigned long` is 64-bit here, hence CULong.
using System;
using System.Runtime.InteropServices;

namespace PortAudioSharp;

public enum ErrorCode
{
    NoError = 0,
    DeviceInfoNull = -1,
    UnanticipatedHostError = -9999,
    InsufficientMemory = -9992,
    BadStreamPtr = -9988,
    InputOverflowed = -9981,
    OutputUnderflowed = -9980
}

public enum SampleFormat : uint { Int16 = 0x8 }

[Flags]
public enum StreamFlags : uint { ClipOff = 0x1 }

public class PortAudioException(ErrorCode errorCode, string message) : Exception(message)
{
    public PortAudioException(ErrorCode errorCode)
        : this(errorCode, Marshal.PtrToStringUTF8(Native.Pa_GetErrorText(errorCode)) ?? errorCode.ToString()) { }

    public ErrorCode ErrorCode { get; } = errorCode;
}

public struct DeviceInfo
{
    public string name;
    public int maxInputChannels;
    public int maxOutputChannels;
    public double defaultLowInputLatency;
    public double defaultSampleRate;

    public readonly string DisplayName => name;

    public override readonly string ToString() =>
        $"{name}: in {maxInputChannels}, out {maxOutputChannels}, {defaultSampleRate} Hz";
}

public struct StreamParameters
{
    public int device;
    public int channelCount;
    public SampleFormat sampleFormat;
    public double suggestedLatency;
    public IntPtr hostApiSpecificStreamInfo;
}

public static class PortAudio
{
    // The program reads and writes at most two interleaved channels (ALSA plugin devices report 128).
    private const int MaxChannels = 2;

    public static int DeviceCount => Check(Native.Pa_GetDeviceCount());

    public static int DefaultInputDevice => Native.Pa_GetDefaultInputDevice();

    public static int DefaultOutputDevice => Native.Pa_GetDefaultOutputDevice();

    public static void Initialize() => Check((int)Native.Pa_Initialize());

    public static void Terminate() => Check((int)Native.Pa_Terminate());

    // ALSA has no loopback capture devices.
    public static int IsLoopback(int device) => 0;

    public static DeviceInfo GetDeviceInfo(int device)
    {
        IntPtr pointer = Native.Pa_GetDeviceInfo(device);
        if (pointer == IntPtr.Zero)
            throw new PortAudioException(ErrorCode.DeviceInfoNull, $"No device info for device {device}");
        var info = Marshal.PtrToStructure<Native.PaDeviceInfo>(pointer);
        // Channel counts come back capped at two and only five fields are filled in. PortAudio's
        // own device info reports each device's full channel counts and also its host API and high
        // latencies.
        return new DeviceInfo
        {
            name = Marshal.PtrToStringUTF8(info.name) ?? "",
            maxInputChannels = Math.Min(info.maxInputChannels, MaxChannels),
            maxOutputChannels = Math.Min(info.maxOutputChannels, MaxChannels),
            defaultLowInputLatency = info.defaultLowInputLatency,
            defaultSampleRate = info.defaultSampleRate
        };
    }

    internal static int Check(int result) =>
        result < 0 ? throw new PortAudioException((ErrorCode)result) : result;
}

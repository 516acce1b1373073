// Stand-in for PortAudioSharp's Native: the libportaudio2 entry points (portaudio.h) the stand-in and the
// program use, with C `unsigned long` as CULong (64-bit on Linux).
using System;
using System.Runtime.InteropServices;

namespace PortAudioSharp;

public static unsafe class Native
{
    private const string Library = "libportaudio.so.2";

    [StructLayout(LayoutKind.Sequential)]
    internal struct PaDeviceInfo
    {
        public int structVersion;
        public IntPtr name;
        public int hostApi;
        public int maxInputChannels;
        public int maxOutputChannels;
        public double defaultLowInputLatency;
        public double defaultLowOutputLatency;
        public double defaultHighInputLatency;
        public double defaultHighOutputLatency;
        public double defaultSampleRate;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct PaStreamParameters
    {
        public int device;
        public int channelCount;
        public CULong sampleFormat;
        public double suggestedLatency;
        public IntPtr hostApiSpecificStreamInfo;
    }

    [DllImport(Library)] public static extern ErrorCode Pa_Initialize();
    [DllImport(Library)] public static extern ErrorCode Pa_Terminate();
    [DllImport(Library)] public static extern IntPtr Pa_GetErrorText(ErrorCode errorCode);
    [DllImport(Library)] public static extern int Pa_GetDeviceCount();
    [DllImport(Library)] public static extern int Pa_GetDefaultInputDevice();
    [DllImport(Library)] public static extern int Pa_GetDefaultOutputDevice();
    [DllImport(Library)] public static extern IntPtr Pa_GetDeviceInfo(int device);
    [DllImport(Library)] public static extern ErrorCode Pa_StartStream(IntPtr stream);
    [DllImport(Library)] public static extern ErrorCode Pa_StopStream(IntPtr stream);
    [DllImport(Library)] public static extern ErrorCode Pa_CloseStream(IntPtr stream);
    [DllImport(Library)] public static extern ErrorCode Pa_ReadStream(IntPtr stream, byte[] buffer, CULong frames);
    [DllImport(Library)] public static extern ErrorCode Pa_WriteStream(IntPtr stream, byte[] buffer, CULong frames);
    [DllImport(Library)] public static extern ErrorCode Pa_ReadStream(IntPtr stream, IntPtr buffer, CULong frames);

    [DllImport(Library)]
    internal static extern ErrorCode Pa_OpenStream(out IntPtr stream, PaStreamParameters* inputParameters,
        PaStreamParameters* outputParameters, double sampleRate, CULong framesPerBuffer, CULong streamFlags,
        IntPtr streamCallback, IntPtr userData);

    [DllImport(Library)]
    public static extern ErrorCode Pa_OpenDefaultStream(out IntPtr stream, int inputChannelCount,
        int outputChannelCount, CULong sampleFormat, double sampleRate, CULong framesPerBuffer,
        IntPtr streamCallback, IntPtr userData);

    // The forms PortAudioRecorder calls.
    public static ErrorCode Pa_OpenDefaultStream(out IntPtr stream, int inputChannelCount, int outputChannelCount,
        SampleFormat sampleFormat, double sampleRate, uint framesPerBuffer, IntPtr streamCallback, IntPtr userData) =>
        Pa_OpenDefaultStream(out stream, inputChannelCount, outputChannelCount, new CULong((uint)sampleFormat),
            sampleRate, new CULong(framesPerBuffer), streamCallback, userData);

    public static ErrorCode Pa_ReadStream(IntPtr stream, IntPtr buffer, ulong frames) =>
        Pa_ReadStream(stream, buffer, new CULong((nuint)frames));
}

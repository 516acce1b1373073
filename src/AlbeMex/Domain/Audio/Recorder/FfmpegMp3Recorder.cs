/*
 * Start launches ffmpeg, which reads raw little-endian signed PCM in the constructor's format from
 * standard input and encodes it to an MP3 in the recordings folder. Send pipes each buffer to it
 * and counts the bytes. Close ends the input and waits for the file to be finished. _lock keeps
 * these three calls from interleaving.
 */
using AlbeMex.Models;
using AlbeMex.Utils;
using System;
using System.Diagnostics;
using System.IO;

namespace AlbeMex.Domain.Audio.Recorder;

/// <summary>
/// Records PCM straight to an MP3 file: the ffmpeg executable encodes what Send writes to its input.
/// Duration is in milliseconds.
/// </summary>
public class FfmpegMp3Recorder : AppDataBase, IAudioRecorder
{
    private readonly int _sampleRate;
    private readonly int _channels;
    private readonly int _bitsPerSample;
    private readonly int _bitrateKbps;
    private readonly object _lock = new();
    private Process? _ffmpeg;
    private long _byteCount;

    public FfmpegMp3Recorder(int sampleRate, int channels, int bitsPerSample, int bitrateKbps)
    {
        _sampleRate = sampleRate;
        _channels = channels;
        _bitsPerSample = bitsPerSample;
        _bitrateKbps = bitrateKbps;
    }

    public string? FilePath { get; private set; }

    /// <summary>
    /// Derived from the bytes sent, not from the file: 16000 Hz, 1 channel and 16 bits make 32000
    /// bytes per second, so 64000 bytes report 2000 ms; the count stays after Close.
    /// </summary>
    public int Duration => (int)(_byteCount * 1000 / (_sampleRate * _channels * _bitsPerSample / 8));

    public void Start()
    {
        lock (_lock)
        {
            var folder = Path.Combine(BaseFolderPath, "recordings");
            CreateFolderIfNotExists(folder);
            // Names carry the start time to the second, and -y lets ffmpeg overwrite a file of the
            // same name.
            FilePath = Path.Combine(folder, $"{DateTime.Now:yyyyMMdd-HHmmss}.mp3");
            _byteCount = 0;
            var startInfo = new ProcessStartInfo(new DefaultFfmpegPathProvider().GetFfmpegPath(), new[]
            {
                "-y", "-v", "error", "-f", $"s{_bitsPerSample}le", "-ar", _sampleRate.ToString(), "-ac",
                _channels.ToString(), "-i", "pipe:0", "-b:a", $"{_bitrateKbps}k", FilePath
            })
            {
                RedirectStandardInput = true,
            };
            _ffmpeg = Process.Start(startInfo);
        }
    }

    public void Send(byte[] pcm)
    {
        lock (_lock)
        {
            // Data is dropped before Start, after Close, or if Start yielded no process.
            if (_ffmpeg == null) return;
            _ffmpeg.StandardInput.BaseStream.Write(pcm, 0, pcm.Length);
            _byteCount += pcm.Length;
        }
    }

    public void Close()
    {
        lock (_lock)
        {
            if (_ffmpeg == null) return;
            // Closing the input signals end of stream so ffmpeg can finish the MP3, and
            // WaitForExit returns once it has.
            _ffmpeg.StandardInput.Close();
            _ffmpeg.WaitForExit();
            _ffmpeg.Dispose();
            _ffmpeg = null;
        }
    }
}

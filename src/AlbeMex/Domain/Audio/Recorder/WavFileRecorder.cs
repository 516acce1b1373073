/*
 * Start opens a new WAV file in the recordings folder, named after the current time. Send appends
 * PCM and counts its bytes, and Close disposes the writer. All three hold _lock, so writes don't
 * race with closing.
 */
using AlbeMex.Models;
using NAudio.Wave;
using System;
using System.IO;

namespace AlbeMex.Domain.Audio.Recorder;

/// <summary>
/// Keeps a local WAV copy of the PCM that a live session sends, and its duration in milliseconds.
/// </summary>
public class WavFileRecorder : AppDataBase, IAudioRecorder
{
    private readonly WaveFormat _waveFormat;
    private readonly object _lock = new();
    private WaveFileWriter? _writer;
    private long _byteCount;

    public WavFileRecorder(int sampleRate, int channels, int bitsPerSample)
    {
        // NAudio's WaveFormat takes rate, bits, channels, an order unlike this constructor's.
        _waveFormat = new WaveFormat(sampleRate, bitsPerSample, channels);
    }

    public string? FilePath { get; private set; }

    /// <summary>
    /// For example, 48000 Hz stereo 16-bit is 192000 bytes per second, so 96000 bytes give 500 ms;
    /// the count survives Close until the next Start.
    /// </summary>
    public int Duration => (int)(_byteCount * 1000 / _waveFormat.AverageBytesPerSecond);

    public void Start()
    {
        lock (_lock)
        {
            var folder = Path.Combine(BaseFolderPath, "recordings");
            CreateFolderIfNotExists(folder);
            FilePath = Path.Combine(folder, $"{DateTime.Now:yyyyMMdd-HHmmss}.wav");
            _byteCount = 0;
            _writer = new WaveFileWriter(FilePath, _waveFormat);
        }
    }

    public void Send(byte[] pcm)
    {
        lock (_lock)
        {
            if (_writer == null) return;
            _writer.Write(pcm, 0, pcm.Length);
            _byteCount += pcm.Length;
        }
    }

    public void Close()
    {
        lock (_lock)
        {
            // Disposing the WaveFileWriter writes the final lengths into the WAV header, and a
            // later Send is then ignored.
            _writer?.Dispose();
            _writer = null;
        }
    }
}

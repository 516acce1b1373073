/*
 * LoadAudio probes the file with ffmpeg for its length and prepares an output device that later
 * loads reuse. Play then starts a background thread whose PlayTask spawns a second ffmpeg process
 * at the current Timestamp and copies its PCM to the device in 20 ms frames. Pause, Seek and Stop
 * all go through StopPlayTask, which clears _isPlaying, kills that decoder and waits for the
 * thread. _lock guards changes to _isPlaying, _playThread and _decoder, while _timestamp is
 * written both by the play thread and by callers.
 */
using AlbeMex.Domain.Audio.Device;
using AlbeMex.Utils;
using FFmpeg.AutoGen;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;

namespace AlbeMex.Domain.Audio.Player;

/// <summary>
/// Plays an audio file: the ffmpeg executable decodes it from the current position to 16-bit stereo PCM, which is
/// written to the default output device; the blocking writes keep the pace.
/// </summary>
public partial class FFMpegPlayer : IAudioPlayer
{
    private const int SampleRate = 48000;
    private const int Channels = 2;
    private const int FrameMilliseconds = 20;
    private const int ProgressIntervalMilliseconds = 100;

    private readonly object _lock = new();
    private string? _filePath;
    private OutputAudioDevice? _outputAudioDevice;
    private Thread? _playThread;
    private Process? _decoder;
    private volatile bool _isPlaying;
    private int _timestamp;

    public int Duration { get; private set; }

    public bool IsPlayTaskInitialized => _outputAudioDevice != null;

    public bool IsOutputAudioDeviceDenoise
    {
        get => _outputAudioDevice?.IsDenoised ?? false;
        set
        {
            if (_outputAudioDevice != null) _outputAudioDevice.IsDenoised = value;
        }
    }

    public bool IsSeeking { get; private set; }

    public int Timestamp
    {
        get => _timestamp;
        set => Seek(value);
    }

    public PlayerState State { get; private set; } = PlayerState.Stopped;

    public event PlayerErrorDelegate? OnError;
    public event PlayerProgressDelegate? OnProgress;
    public event PlayerStateChangedDelegate? OnStateChanged;

    [GeneratedRegex(@"Duration: (\d+):(\d+):(\d+\.\d+)")]
    private static partial Regex DurationRegex();

    public bool LoadAudio(string filePath)
    {
        Stop();
        var startInfo = new ProcessStartInfo(new DefaultFfmpegPathProvider().GetFfmpegPath(),
            new[] { "-hide_banner", "-i", filePath }) { RedirectStandardError = true };
        using var probe = Process.Start(startInfo)!;
        // Given only an input, ffmpeg prints its details, including a line like Duration:
        // 00:01:02.50, to standard error; reading it all before WaitForExit keeps a full pipe from
        // blocking the child.
        var match = DurationRegex().Match(probe.StandardError.ReadToEnd());
        probe.WaitForExit();
        if (!File.Exists(filePath) || !match.Success) return false;

        _filePath = filePath;
        // Seconds keep their fraction and are parsed with the invariant culture so the dot is the
        // decimal point; 00:01:02.50 gives (60 + 2.5) * 1000 = 62500 ms.
        Duration = (int)((int.Parse(match.Groups[1].Value) * 3600 + int.Parse(match.Groups[2].Value) * 60 +
                          double.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture)) * 1000);
        _timestamp = 0;
        _outputAudioDevice ??= new OutputAudioDevice(-1, SampleRate, Channels, AVSampleFormat.AV_SAMPLE_FMT_S16);
        return true;
    }

    public void Play()
    {
        lock (_lock)
        {
            // Play before any successful load, or while already playing, does nothing.
            if (_filePath == null || _isPlaying) return;
            // Playing again after reaching the end restarts from zero.
            if (_timestamp >= Duration) _timestamp = 0;
            _isPlaying = true;
            _playThread = new Thread(PlayTask) { IsBackground = true };
            _playThread.Start();
        }

        ChangeState(PlayerState.Playing);
    }

    public void Pause()
    {
        // Nothing was playing, so pausing a stopped or paused player raises no state change.
        if (!StopPlayTask()) return;
        ChangeState(PlayerState.Paused);
    }

    public void Seek(int timestamp)
    {
        IsSeeking = true;
        var wasPlaying = StopPlayTask();
        // With a Duration of 62500, -300 becomes 0 and 70000 becomes 62500.
        _timestamp = Math.Clamp(timestamp, 0, Duration);
        IsSeeking = false;
        // Reported at once so listeners see the new position even while paused.
        OnProgress?.Invoke(_timestamp);
        // Only playback that was running resumes; a paused player stays paused at the new
        // position.
        if (wasPlaying) Play();
    }

    public void Stop()
    {
        StopPlayTask();
        _timestamp = 0;
        if (State != PlayerState.Stopped) ChangeState(PlayerState.Stopped);
    }

    private bool StopPlayTask()
    {
        Thread? thread;
        lock (_lock)
        {
            // Callers use this false result to skip state changes and resuming.
            if (!_isPlaying) return false;
            _isPlaying = false;
            thread = _playThread;
            try
            {
                // Killing the decoder ends its output stream, so a read blocked in PlayTask
                // returns and the loop then sees _isPlaying cleared.
                _decoder?.Kill();
            }
            catch (InvalidOperationException)
            {
                // The decoder has already exited.
            }
        }

        // Joined outside the lock because PlayTask's finally block takes _lock and would wait on
        // it. The thread check covers a call made from the play thread itself, such as from an
        // OnProgress or OnError handler, which cannot join itself.
        if (thread != Thread.CurrentThread) thread?.Join();
        return true;
    }

    private unsafe void PlayTask()
    {
        // -ss gets the position in seconds, e.g. 62500 ms becomes 62.5; s16le, 2 channels and
        // 48000 Hz match the output device created in LoadAudio.
        var startInfo = new ProcessStartInfo(new DefaultFfmpegPathProvider().GetFfmpegPath(), new[]
        {
            "-v", "error", "-ss", (_timestamp / 1000.0).ToString(CultureInfo.InvariantCulture), "-i", _filePath!,
            "-f", "s16le", "-ac", Channels.ToString(), "-ar", SampleRate.ToString(), "pipe:1"
        }) { RedirectStandardOutput = true };
        // One 20 ms frame is 48000 * 20 / 1000 = 960 samples per channel, times 2 channels and 2
        // bytes, giving 3840 bytes.
        var frame = new byte[SampleRate * FrameMilliseconds / 1000 * Channels * 2];
        var lastProgress = 0;
        try
        {
            // Assigned under _lock, which StopPlayTask also holds when it kills the decoder.
            lock (_lock) _decoder = Process.Start(startInfo)!;
            var output = _decoder.StandardOutput.BaseStream;
            _outputAudioDevice!.Open();
            try
            {
                int length;
                // With throwOnEndOfStream false, ReadAtLeast fills the frame unless the stream
                // ends, returns a shorter count for the last piece, and returns 0 at the end,
                // which stops the loop.
                while (_isPlaying && (length = output.ReadAtLeast(frame, frame.Length, false)) > 0)
                {
                    fixed (byte* data = frame)
                    {
                        // Packed s16 audio has one interleaved plane, so the device gets a pointer
                        // to a single plane pointer; the count is samples per channel, 3840 / 4 =
                        // 960.
                        var planes = data;
                        _outputAudioDevice.Write(&planes, length / (Channels * 2));
                    }

                    // A full frame adds 3840 * 1000 / 192000 = 20 ms, capped at Duration.
                    _timestamp = Math.Min(Duration, _timestamp + length * 1000 / (SampleRate * Channels * 2));
                    // Limits progress events to one per 100 ms of audio, which is every fifth full
                    // frame.
                    if (_timestamp - lastProgress >= ProgressIntervalMilliseconds)
                    {
                        lastProgress = _timestamp;
                        OnProgress?.Invoke(_timestamp);
                    }
                }
            }
            finally
            {
                _outputAudioDevice.Close();
            }
        }
        catch (Exception e)
        {
            // Failures in starting ffmpeg, opening the device or writing reach OnError on the play
            // thread.
            OnError?.Invoke(e);
        }
        finally
        {
            lock (_lock)
            {
                _decoder?.Dispose();
                _decoder = null;
            }
        }

        // A cleared flag means StopPlayTask ended the loop and its caller sets the state. A flag
        // still set means the stream ran out or an exception was caught, and both cases end as
        // Stopped at position zero.
        if (!_isPlaying) return;
        // The file has been played to its end.
        _isPlaying = false;
        // Reports the final position before it is reset.
        OnProgress?.Invoke(_timestamp);
        _timestamp = 0;
        ChangeState(PlayerState.Stopped);
    }

    private void ChangeState(PlayerState state)
    {
        State = state;
        OnStateChanged?.Invoke(state);
    }
}

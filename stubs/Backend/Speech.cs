// The stand-in backend's speech recognition: it finds speech by energy in audio (an uploaded file decoded by Debian's
// ffmpeg, or the Opus packets of a live recording decoded by Concentus) and names each segment and its length as the
// segment's text. Live sessions talk UDP on loopback with the SIPSorcery stand-in:
//   client → backend: 0x01 + one Opus packet (48 kHz, 2 channels, 20 ms) | 0x02 = close (end of the session); 30 s
//   without a datagram (the client is gone) also ends the session
//   backend → client (to the port of the offer's m=audio line): UTF-8 JSON, partial {"id","txt","language"} and final
//   {"id","txt","start","end","language"} (seconds), plus "translations" {"<language>":"<text>"} for stream-bidi.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Concentus;

namespace Backend;

/// <summary>Cuts a stream of 20 ms frames into speech segments by their level: a segment ends after 0.4 s below the
/// threshold (or at 15 s); a pause of 1.5 s or more before a segment hands the turn to the other speaker.</summary>
public class SpeechDetector
{
    public const double FrameSeconds = 0.02;
    private const double MinimumLevel = 0.01;
    private const int HangoverFrames = 20, MinimumFrames = 10, MaximumFrames = 750;
    private const double TurnSeconds = 1.5;
    private double _floor = MinimumLevel, _lastEnd;
    private int _frame, _lastVoiced, _speaker = 1;
    private int? _start;

    /// <summary>Segments finished so far.</summary>
    public int Count { get; private set; }
    public bool InSegment => _start != null;
    public double CurrentSeconds => _start is int start ? (_lastVoiced + 1 - start) * FrameSeconds : 0;
    public string CurrentSpeaker => (_start is int start ? SpeakerAt(start) : _speaker).ToString();

    public static string Text(int number, double seconds) => $"Segment {number}, {seconds:0.0} seconds of speech";

    /// <summary>Root mean square of 16-bit samples, 0..1.</summary>
    public static double Level(ReadOnlySpan<short> samples)
    {
        double sum = 0;
        foreach (var sample in samples)
        {
            sum += (double)sample * sample;
        }
        return samples.Length == 0 ? 0 : Math.Sqrt(sum / samples.Length) / 32768;
    }

    /// <summary>Takes the next frame's level; gives the segment that it ends, if any.</summary>
    public Sentence? Push(double level)
    {
        var voiced = level > Math.Max(MinimumLevel, _floor * 3);
        _floor = level < _floor ? level : _floor + (level - _floor) * 0.0005;
        if (voiced)
        {
            _start ??= _frame;
            _lastVoiced = _frame;
        }
        Sentence? sentence = null;
        if (_start is int start && (_frame - _lastVoiced >= HangoverFrames || _frame + 1 - start >= MaximumFrames))
        {
            sentence = End();
        }
        _frame++;
        return sentence;
    }

    /// <summary>Ends the open segment at the end of the audio.</summary>
    public Sentence? Flush() => _start == null ? null : End();

    private Sentence? End()
    {
        var start = _start!.Value;
        _start = null;
        if (_lastVoiced + 1 - start < MinimumFrames)
        {
            return null;
        }
        var speaker = SpeakerAt(start);
        _speaker = speaker;
        _lastEnd = (_lastVoiced + 1) * FrameSeconds;
        Count++;
        return new Sentence(Math.Round(start * FrameSeconds, 2), Math.Round(_lastEnd, 2), speaker.ToString(),
            Text(Count, _lastEnd - start * FrameSeconds));
    }

    private int SpeakerAt(int start) =>
        Count > 0 && start * FrameSeconds - _lastEnd >= TurnSeconds ? 3 - _speaker : _speaker;

    /// <summary>Decodes an audio file of any format ffmpeg reads to mono 16 kHz and finds its speech segments.</summary>
    public static (List<Sentence> Sentences, double Seconds) TranscribeFile(byte[] audio)
    {
        var path = Path.GetTempFileName();
        File.WriteAllBytes(path, audio);
        try
        {
            var startInfo = new ProcessStartInfo("/usr/bin/ffmpeg") { RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var argument in new[] { "-nostdin", "-v", "error", "-i", path, "-f", "s16le", "-ac", "1", "-ar", "16000", "-" })
            {
                startInfo.ArgumentList.Add(argument);
            }
            using var process = Process.Start(startInfo)!;
            var errors = process.StandardError.ReadToEndAsync();
            var detector = new SpeechDetector();
            var sentences = new List<Sentence>();
            var frame = new byte[320 * 2];
            var frames = 0;
            while (process.StandardOutput.BaseStream.ReadAtLeast(frame, frame.Length, false) == frame.Length)
            {
                if (detector.Push(Level(MemoryMarshal.Cast<byte, short>(frame))) is Sentence sentence)
                {
                    sentences.Add(sentence);
                }
                frames++;
            }
            process.WaitForExit();
            if (process.ExitCode != 0)
            {
                throw new InvalidOperationException("ffmpeg could not decode the audio: " + errors.Result);
            }
            if (detector.Flush() is Sentence last)
            {
                sentences.Add(last);
            }
            return (sentences, frames * FrameSeconds);
        }
        finally
        {
            File.Delete(path);
        }
    }

    /// <summary>A 16-bit PCM WAV file.</summary>
    public static byte[] Wav(byte[] pcm, int sampleRate, short channels)
    {
        using var stream = new MemoryStream();
        using var writer = new BinaryWriter(stream);
        writer.Write("RIFF"u8);
        writer.Write(36 + pcm.Length);
        writer.Write("WAVEfmt "u8);
        writer.Write(16);
        writer.Write((short)1);
        writer.Write(channels);
        writer.Write(sampleRate);
        writer.Write(sampleRate * channels * 2);
        writer.Write((short)(channels * 2));
        writer.Write((short)16);
        writer.Write("data"u8);
        writer.Write(pcm.Length);
        writer.Write(pcm);
        writer.Flush();
        return stream.ToArray();
    }
}

/// <summary>The backend side of one live transcription: receives the Opus packets, answers with partial and final
/// sentences, and on the close datagram keeps the audio (mono 48 kHz WAV) and the sentences as the meeting's.</summary>
public sealed class LiveSession : IDisposable
{
    private const int PartialFrames = 25;
    private readonly State _state;
    private readonly Meeting _meeting;
    private readonly UdpClient _socket = new(new IPEndPoint(IPAddress.Loopback, 0));
    private readonly IPEndPoint _client;
    private readonly string[] _languages;
    private readonly bool _bilingual;
    private readonly IOpusDecoder _decoder = OpusCodecFactory.CreateDecoder(48000, 2);
    private readonly SpeechDetector _detector = new();
    private readonly MemoryStream _recording = new();
    private readonly List<Sentence> _sentences = [];
    private readonly short[] _decoded = new short[5760 * 2];
    private readonly short[] _frame = new short[960];
    private readonly CancellationTokenSource _stop = new();
    private int _frameFill, _framesSincePartial;

    public LiveSession(State state, Meeting meeting, int clientPort, string[] languages, bool bilingual)
    {
        (_state, _meeting, _bilingual) = (state, meeting, bilingual);
        _client = new IPEndPoint(IPAddress.Loopback, clientPort);
        _languages = languages.Length > 0 ? languages : ["en-US"];
        _ = Task.Run(ReceiveAsync);
    }

    public int Port => ((IPEndPoint)_socket.Client.LocalEndPoint!).Port;

    public void Dispose() => _stop.Cancel();

    private async Task ReceiveAsync()
    {
        try
        {
            while (true)
            {
                using var idle = CancellationTokenSource.CreateLinkedTokenSource(_stop.Token);
                idle.CancelAfter(TimeSpan.FromSeconds(30));
                var datagram = await _socket.ReceiveAsync(idle.Token);
                if (datagram.Buffer.Length == 0)
                {
                    continue;
                }
                if (datagram.Buffer[0] == 0x02)
                {
                    break;
                }
                if (datagram.Buffer[0] == 0x01)
                {
                    Decode(datagram.Buffer.AsSpan(1));
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception exception)
        {
            Console.WriteLine($"Live session of meeting {_meeting.Id}: {exception.Message}");
        }
        if (!_stop.IsCancellationRequested)
        {
            Finish();
        }
        _socket.Dispose();
    }

    private void Decode(ReadOnlySpan<byte> packet)
    {
        var samples = _decoder.Decode(packet, _decoded, 5760, false);
        for (var i = 0; i < samples; i++)
        {
            _frame[_frameFill++] = (short)((_decoded[2 * i] + _decoded[2 * i + 1]) / 2);
            if (_frameFill == _frame.Length)
            {
                _frameFill = 0;
                TakeFrame();
            }
        }
    }

    private void TakeFrame()
    {
        _recording.Write(MemoryMarshal.AsBytes(_frame.AsSpan()));
        if (_detector.Push(SpeechDetector.Level(_frame)) is Sentence sentence)
        {
            _framesSincePartial = 0;
            _sentences.Add(sentence);
            Send(sentence.SpeakerId, sentence.Text, sentence);
        }
        else if (_detector.InSegment && ++_framesSincePartial >= PartialFrames)
        {
            _framesSincePartial = 0;
            Send(_detector.CurrentSpeaker, SpeechDetector.Text(_detector.Count + 1, _detector.CurrentSeconds), null);
        }
    }

    /// <summary>Sends a partial (no times) or a final sentence; for stream-bidi each speaker turn speaks the next
    /// source language and the message carries its text marked with every other language.</summary>
    private void Send(string speaker, string text, Sentence? final)
    {
        var language = _bilingual ? _languages[(int.Parse(speaker) - 1) % _languages.Length] : _languages[0];
        var message = new JsonObject { ["id"] = speaker, ["txt"] = text };
        if (final != null)
        {
            message["start"] = final.StartTime;
            message["end"] = final.EndTime;
        }
        message["language"] = language;
        if (_bilingual)
        {
            var translations = new JsonObject();
            foreach (var target in _languages.Where(target => target != language))
            {
                translations[target] = Documents.Mark(target, text);
            }
            message["translations"] = translations;
        }
        var bytes = Encoding.UTF8.GetBytes(message.ToJsonString());
        _socket.Send(bytes, bytes.Length, _client);
    }

    private void Finish()
    {
        if (_detector.Flush() is Sentence last)
        {
            _sentences.Add(last);
            Send(last.SpeakerId, last.Text, last);
        }
        var pcm = _recording.ToArray();
        var wav = SpeechDetector.Wav(pcm, 48000, 1);
        lock (_state.Gate)
        {
            _state.LiveSessions.Remove(this);
            if (!_state.Meetings.Contains(_meeting))
            {
                return;
            }
            var transcript = new Transcript { Id = _state.NextId(), Status = 2, Content = _sentences };
            transcript.DownloadLink = _state.PutBlob($"meetings/{_meeting.Id}/transcripts/{transcript.Id}.json", Documents.SentencesFile(_sentences));
            _meeting.Transcripts.Add(transcript);
            _meeting.DownloadLink = _state.PutBlob($"meetings/{_meeting.Id}/recording.wav", wav);
            _meeting.Duration = Math.Max(_meeting.Duration, (int)Math.Round(pcm.Length / 2 / 48000.0));
            _meeting.Status = 2;
            _meeting.UpdatedAt = DateTime.UtcNow;
        }
    }
}

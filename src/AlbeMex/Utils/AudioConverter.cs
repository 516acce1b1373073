using AlbeMex.Assets;
using AlbeMex.ViewModels.Overlays;
using Avalonia.Threading;
using System;
using System.Diagnostics;

namespace AlbeMex.Utils;

/// <summary>
/// Converts a media file to the format its output path names (e.g. a meeting's mp3 or m4a to wav) with the ffmpeg
/// executable, showing the converted time on the loading overlay.
/// </summary>
public class AudioConverter
{
    private readonly LoadingViewManager _loadingViewManager;

    public AudioConverter(LoadingViewManager loadingViewManager)
    {
        _loadingViewManager = loadingViewManager;
    }

    public void ConvertMedia(string inputPath, string outputPath)
    {
        // -y overwrites the output. -progress pipe:1 writes key=value lines to stdout, and -v
        // error keeps stderr for errors only.
        var startInfo = new ProcessStartInfo(new DefaultFfmpegPathProvider().GetFfmpegPath(),
            new[] { "-y", "-v", "error", "-nostats", "-progress", "pipe:1", "-i", inputPath, outputPath })
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        using var process = Process.Start(startInfo)!;
        // stderr is drained at the same time so a full pipe cannot block ffmpeg while stdout is
        // read.
        var error = process.StandardError.ReadToEndAsync();
        while (process.StandardOutput.ReadLine() is { } line)
        {
            if (line.StartsWith("out_time="))
            {
                // Drops the fraction, e.g. out_time=00:01:23.456789 shows as 00:01:23.
                var message = $"{Resources.PageReviewMeetingConvertingFile} {line[9..].Split('.')[0]}";
                // The overlay is updated on the UI thread, since this loop runs elsewhere.
                Dispatcher.UIThread.Post(() => _loadingViewManager.SetMessage(message));
            }
        }

        process.WaitForExit();
        // A non-zero exit throws with ffmpeg's error text.
        if (process.ExitCode != 0)
        {
            throw new ApplicationException($"ffmpeg failed to convert {inputPath}: {error.Result}");
        }
    }
}

using AlbeMex.Utils;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace AlbeMex.Domain.Audio.FFmpegAudio;

/// <summary>
/// Converts a WAV file to an MP3 file at the given bit rate with the ffmpeg executable.
/// </summary>
public static class FFmpegAudio
{
    public static async Task ConvertWavToMp3Async(string wavPath, string mp3Path, int bitrateKbps)
    {
        // -y overwrites an existing mp3Path, and -v error limits stderr to errors.
        var startInfo = new ProcessStartInfo(new DefaultFfmpegPathProvider().GetFfmpegPath(),
            new[] { "-y", "-v", "error", "-i", wavPath, "-b:a", $"{bitrateKbps}k", mp3Path })
        {
            RedirectStandardError = true,
        };
        using var process = Process.Start(startInfo)!;
        // Stderr is read to its end before the wait, so a full pipe cannot stall ffmpeg.
        var error = await process.StandardError.ReadToEndAsync();
        await process.WaitForExitAsync();
        if (process.ExitCode != 0)
        {
            // A non-zero exit throws, carrying whatever ffmpeg wrote to stderr.
            throw new ApplicationException($"ffmpeg failed to convert {wavPath}: {error}");
        }
    }
}

/*
 * Accepts audio or video paths by extension and measures their length in seconds. It uses NAudio
 * on Windows and an IAudioPlayer from the app's service provider on macOS and Linux.
 */
using AlbeMex.Domain.Audio.Player;
using Microsoft.Extensions.DependencyInjection;
using NAudio.Wave;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace AlbeMex.Utils.FileLoaders;

public class AudioFileLoader : FileLoaderBase<string>, IAudioFileReader
{
    private readonly string[] _validExtensions = { ".wav", ".mp3", ".m4a", ".mp4", ".ogg", ".wma", ".webm" };

    /// <summary>
    /// Only the extension is checked and the path is returned unchanged; a path matching none of
    /// the listed extensions throws InvalidDataException.
    /// </summary>
    public override Task<string> LoadFileAsync(string filePath)
    {
        foreach (var extension in _validExtensions)
        {
            if (IsFileExtensionValid(filePath, extension))
            {
                return Task.FromResult(filePath);
            }
        }

        throw new InvalidDataException("Invalid file format for Audio Loader.");
    }

    public double GetTotalSeconds(string fileName)
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            using var reader = new AudioFileReader(fileName);
            return reader.TotalTime.TotalSeconds;
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX) || RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            var player = App.ServiceProvider.GetRequiredService<IAudioPlayer>();
            if (!player.LoadAudio(fileName)) throw new InvalidDataException("No audio duration in " + fileName);
            // Duration is divided by 1000, so a value of 90500 gives 90.5 seconds.
            return player.Duration / 1000.0;
        }
        else
        {
            // Any other platform throws NotSupportedException.
            throw new NotSupportedException("Can't get the total seconds from platforms other than Windows and macOS.");
        }
    }
}

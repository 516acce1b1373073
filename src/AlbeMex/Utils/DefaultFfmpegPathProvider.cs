/*
 * Picks the ffmpeg executable path from the shared app configuration: a fixed absolute path when
 * the config reports macOS, otherwise ffmpeg.exe in the application's base directory.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using System.IO;
using AlbeMex.Models;

namespace AlbeMex.Utils;

public class DefaultFfmpegPathProvider
{
    private readonly AppConfigModel _config;

    public DefaultFfmpegPathProvider()
    {
        _config = App.ServiceProvider.GetRequiredService<AppConfigModel>();
    }

    public string GetFfmpegPath()
    {
        if (_config.IsMacOs)
        {
            return "/opt/homebrew/bin/ffmpeg";
        }

        return Path.Combine(AppContext.BaseDirectory, "ffmpeg.exe");
    }
}

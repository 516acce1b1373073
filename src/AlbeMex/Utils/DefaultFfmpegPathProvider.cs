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
        var config = App.ServiceProvider.GetRequiredService<AppConfigModel>();
        _config = config;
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

/*
 * Loads Avalonia bitmaps from bundled assets or over HTTP, returning null instead of throwing for
 * the failures each method catches, after reporting them to Sentry and the app log.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Sentry;

namespace AlbeMex.Utils;

public static class ImageHelper
{
    public static Bitmap? LoadFromResource(Uri resourceUri)
    {
        try
        {
            return new Bitmap(AssetLoader.Open(resourceUri));
        }
        catch (Exception ex)
        {
            SentrySdk.CaptureException(ex);
            App.Logger.PrintExceptionDetails(ex);
            return null;
        }
    }

    public static async Task<Bitmap?> LoadFromWeb(Uri url)
    {
        using HttpClient client = new HttpClient();
        try
        {
            // Only HttpRequestException is caught, which includes a non-success status raised by
            // EnsureSuccessStatusCode; a body that cannot be decoded as an image raises a
            // different exception that reaches the caller.
            HttpResponseMessage response = await client.GetAsync(url);
            response.EnsureSuccessStatusCode();
            await using MemoryStream ms = new MemoryStream(await response.Content.ReadAsByteArrayAsync());
            return new Bitmap(ms);
        }
        catch (HttpRequestException e)
        {
            var exception = new Exception($"An error occurred while downloading image '{url}'", e);
            SentrySdk.CaptureException(exception);
            App.Logger.PrintExceptionDetails(exception);
            return null;
        }
    }
}

// Stand-in for AsyncImageLoader.Avalonia (its Avalonia 11 builds are not served on NuGet): the attached
// ImageLoader.Source the views set on an Image. It loads the avares://, file path, file:// or http(s) source
// off the UI thread and shows it in the Image; a source that cannot be loaded leaves the Image empty.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Threading;

namespace AsyncImageLoader;

public static class ImageLoader
{
    public static readonly AttachedProperty<string?> SourceProperty =
        AvaloniaProperty.RegisterAttached<Image, string?>("Source", typeof(ImageLoader));

    private static readonly HttpClient s_httpClient = new();

    static ImageLoader()
    {
        SourceProperty.Changed.AddClassHandler<Image>((image, _) => OnSourceChanged(image));
    }

    public static string? GetSource(Image element) => element.GetValue(SourceProperty);

    public static void SetSource(Image element, string? value) => element.SetValue(SourceProperty, value);

    private static async void OnSourceChanged(Image image)
    {
        var source = GetSource(image);
        image.Source = null;
        if (string.IsNullOrWhiteSpace(source)) return;
        var bitmap = await Task.Run(() => LoadAsync(source));
        if (GetSource(image) == source) image.Source = bitmap;
    }

    private static async Task<Bitmap?> LoadAsync(string source)
    {
        try
        {
            var uri = new Uri(source, UriKind.RelativeOrAbsolute);
            if (!uri.IsAbsoluteUri || uri.IsFile) return new Bitmap(uri.IsAbsoluteUri ? uri.LocalPath : source);
            if (uri.Scheme == "avares") return new Bitmap(AssetLoader.Open(uri));
            return new Bitmap(new MemoryStream(await s_httpClient.GetByteArrayAsync(uri)));
        }
        catch (Exception)
        {
            return null; // unreachable, missing or undecodable: no image
        }
    }
}

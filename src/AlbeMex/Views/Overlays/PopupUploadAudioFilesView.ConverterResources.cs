/*
 * Registers three converter instances under string keys in the audio upload popup's resources
 * before its markup is loaded.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using AlbeMex.Converters.Overlays;

namespace AlbeMex.Views.Overlays;

/// <summary>
/// Popup shown for uploading audio files.
/// </summary>
public partial class PopupUploadAudioFilesView : UserControl
{
    public PopupUploadAudioFilesView()
    {
        // Runs before InitializeComponent so these keys already exist when the markup's resource
        // references are resolved during loading.
        AddConverterResources();
        InitializeComponent();
    }

    private void AddConverterResources()
    {
        Resources["ContentOfCancelButtonConverter"] = new ContentOfCancelButtonConverter();
        Resources["IsSingleFileConverter"] = new IsSingleFileConverter();
        Resources["IsMultipleFilesConverter"] = new IsMultipleFilesConverter();
    }
}

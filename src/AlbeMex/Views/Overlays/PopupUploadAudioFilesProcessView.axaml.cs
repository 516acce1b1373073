/*
 * Avalonia user control whose constructor builds its visual tree from markup.
 */
using Avalonia.Controls;

namespace AlbeMex.Views.Overlays;

public partial class PopupUploadAudioFilesProcessView : UserControl
{
    public PopupUploadAudioFilesProcessView()
    {
        // Must run first, before any named child controls are accessed.
        this.InitializeComponent();
    }
}

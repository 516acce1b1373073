/*
 * Avalonia user control whose layout comes entirely from its paired XAML markup.
 */
using Avalonia.Controls;

namespace AlbeMex.Views.Overlays;

public partial class PopupDownloadInstallerView : UserControl
{
    public PopupDownloadInstallerView()
    {
        // Loads that markup; named controls from it are unset before this runs.
        InitializeComponent();
    }
}

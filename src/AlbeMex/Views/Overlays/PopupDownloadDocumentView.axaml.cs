/*
 * Avalonia user control whose constructor only loads its paired XAML layout via
 * InitializeComponent.
 */
using Avalonia.Controls;

namespace AlbeMex.Views.Overlays
{
    public partial class PopupDownloadDocumentView : UserControl
    {
        public PopupDownloadDocumentView()
        {
            InitializeComponent();
        }
    }
}

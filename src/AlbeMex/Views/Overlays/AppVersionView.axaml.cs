/*
 * Avalonia user control whose code-behind only loads its markup-defined layout when it is
 * constructed.
 */
#pragma warning disable CS8618
using Avalonia.Controls;

namespace AlbeMex.Views.Overlays
{
    public partial class AppVersionView : UserControl
    {
        public AppVersionView()
        {
            InitializeComponent();
        }
    }
}
#pragma warning restore CS8618

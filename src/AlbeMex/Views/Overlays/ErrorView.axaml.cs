/*
 * Defines an Avalonia user control whose constructor only loads its XAML-defined content, with
 * missing-documentation warnings switched off around the class.
 */
#pragma warning disable 1591

namespace AlbeMex.Views.Overlays
{
    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Input;
    using Avalonia.Interactivity;
    using Avalonia.Markup.Xaml;
    using Avalonia.Media;
    using Avalonia.Media.Imaging;
    using Avalonia.Platform;
    
    
    public partial class ErrorView : UserControl
    {
        public ErrorView()
        {
            // Loads the paired XAML markup, so the controls it declares exist only after this
            // call.
            this.InitializeComponent();
        }
    }
}

#pragma warning restore 1591

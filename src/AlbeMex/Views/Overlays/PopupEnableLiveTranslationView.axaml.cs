/*
 * Code-behind for a user control whose constructor only loads its paired XAML markup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace AlbeMex.Views.Overlays;

public partial class PopupEnableLiveTranslationView : UserControl
{
    public PopupEnableLiveTranslationView()
    {
        // Without this call the control shows none of the content declared in markup.
        InitializeComponent();
    }
}

/*
 * Code-behind for an Avalonia user control whose layout is defined in markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace AlbeMex.Views.Pages.Intro;

public partial class IntroContentFirstView : UserControl
{
    public IntroContentFirstView()
    {
        // Loads the paired markup so the control's child elements exist.
        InitializeComponent();
    }
}

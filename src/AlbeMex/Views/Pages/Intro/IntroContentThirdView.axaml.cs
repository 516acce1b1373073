/*
 * Avalonia user control whose constructor builds its layout from the paired markup.
 */
using Avalonia.Controls;

namespace AlbeMex.Views.Pages.Intro;

public partial class IntroContentThirdView : UserControl
{
    public IntroContentThirdView()
    {
        InitializeComponent();
    }
}

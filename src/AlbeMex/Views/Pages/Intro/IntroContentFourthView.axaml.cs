/*
 * Code-behind for a user control; its constructor only loads the paired markup through
 * InitializeComponent.
 */
using Avalonia.Controls;

namespace AlbeMex.Views.Pages.Intro;

/// <summary>
/// 引导页 第四页
/// </summary>
public partial class IntroContentFourthView : UserControl
{

    public IntroContentFourthView()
    {
        InitializeComponent();
    }

}

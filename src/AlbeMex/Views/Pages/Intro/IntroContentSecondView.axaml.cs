/*
 * Code-behind whose constructor calls InitializeComponent to load the control's markup-defined
 * content, adding no logic.
 */
using Avalonia.Controls;

namespace AlbeMex.Views.Pages.Intro;

/// <summary>
/// 引导页 第二页
/// </summary>
public partial class IntroContentSecondView : UserControl
{
    public IntroContentSecondView()
    {
        InitializeComponent();
    }
}

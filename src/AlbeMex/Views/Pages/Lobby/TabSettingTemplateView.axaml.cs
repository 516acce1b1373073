/*
 * Avalonia user control code-behind whose constructor only loads the layout defined in its markup.
 */
using Avalonia.Controls;

namespace AlbeMex.Views.Pages.Lobby;

/// <summary>
/// 设置-模板界面
/// </summary>
public partial class TabSettingTemplateView : UserControl
{
    public TabSettingTemplateView()
    {
        InitializeComponent();
    }
}

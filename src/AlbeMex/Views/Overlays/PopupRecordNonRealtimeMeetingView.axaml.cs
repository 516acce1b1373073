/*
 * Avalonia user control whose layout is built from its XAML markup; the code-behind adds no
 * behaviour.
 */
using Avalonia.Markup.Xaml;
using Avalonia.Controls;

namespace AlbeMex.Views.Overlays
{
    /// <summary>
    /// 非实时会议控制面板
    /// </summary>
    public partial class PopupRecordNonRealtimeMeetingView : UserControl
    {
        /// <summary>
        /// 构造控制面板视图
        /// </summary>
        public PopupRecordNonRealtimeMeetingView()
        {
            // Builds the XAML-declared content, so named child controls exist only after this call
            // returns.
            InitializeComponent();
        }
    }
}

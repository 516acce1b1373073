/*
 * Avalonia user control whose constructor just loads its XAML-defined layout via
 * InitializeComponent.
 */
using Avalonia.Controls;
using Avalonia.Input;

namespace AlbeMex.Views.Overlays;

public partial class PopupSummaryFeedbackView : UserControl
{
    public PopupSummaryFeedbackView()
    {
        InitializeComponent();
    }
}

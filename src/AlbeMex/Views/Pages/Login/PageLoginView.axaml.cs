/*
 * Avalonia user control whose constructor loads its XAML-defined layout.
 */
using Avalonia.Controls;

namespace AlbeMex.Views.Pages.Login;

public partial class PageLoginView : UserControl
{
    public PageLoginView()
    {
        // Must run before any markup-defined content is used.
        InitializeComponent();
    }
}

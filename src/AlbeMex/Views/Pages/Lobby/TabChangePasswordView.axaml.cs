/*
 * Avalonia user control code-behind; its constructor only loads the markup-defined layout.
 */
using Avalonia.Controls;

namespace AlbeMex.Views.Pages.Lobby
{
    public partial class TabChangePasswordView : UserControl
    {
        public TabChangePasswordView()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for an Avalonia user control whose construction only loads its XAML-defined layout.
 */
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace AlbeMex.Views.Pages.Lobby;

public partial class TabHomeMeetingCardsRecentlyTypeView : UserControl
{
	public TabHomeMeetingCardsRecentlyTypeView()
	{
		InitializeComponent();
	}
}

/*
 * Avalonia user control whose constructor loads its markup-defined layout.
 */
using Avalonia.Controls;

namespace AlbeMex.Views.Pages.Lobby;

public partial class TabHomeMeetingCardsNoRecordTypeView : UserControl
{
    public TabHomeMeetingCardsNoRecordTypeView()
    {
        // Without this call, the control's child elements are never created.
        InitializeComponent();
    }
}

/*
 * Gives lobby menu views access to the parent lobby model.
 */
namespace AlbeMex.ViewModels.Pages.Lobby;

public class MenuCommonViewModel : PageViewModelBase
{
    public MenuCommonViewModel(PageLobbyViewModel parentModel)
    {
        ParentModel = parentModel;
    }

    public PageLobbyViewModel ParentModel { get; }
}

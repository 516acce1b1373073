namespace AlbeMex.ViewModels.Pages.Lobby;

public class MenuCommonViewModel : PageViewModelBase
{
    public MenuCommonViewModel(PageLobbyViewModel pModel)
    {
        ParentModel = pModel;
    }

    public PageLobbyViewModel ParentModel { get; }
}

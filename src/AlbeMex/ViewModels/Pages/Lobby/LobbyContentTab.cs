namespace AlbeMex.ViewModels.Pages.Lobby;

/// <summary>
/// Invoice is never kept as the current tab: setting it switches to Settings.
/// </summary>
public enum LobbyContentTab
{
    Home,
    MeetingList,
    Settings,
    SettingTemplate,
    ChangePassword,
    Invoice,
}

/*
 * Backs the lobby settings menu. Its two commands forward to tab switches on the parent lobby
 * model, and IsFocusSettings mirrors whether the parent is showing a settings page.
 */
using System.Reactive.Linq;
using ReactiveUI;

namespace AlbeMex.ViewModels.Pages.Lobby;

public class MenuSettingsViewModel : PageViewModelBase
{
    private bool _isFocusSettings;

    public MenuSettingsViewModel(PageLobbyViewModel parentModel)
    {
        ParentModel = parentModel;
        ClickSettingBasicCommand = ReactiveUI.ReactiveCommand.Create(parentModel.SwitchIntoSettingsTab);
        ClickSettingTemplateCommand = ReactiveUI.ReactiveCommand.Create(parentModel.SwitchSettingTemplate);
        // This is true for both the ChangePassword and Settings tabs and false for every other
        // tab. It is re-evaluated whenever ParentModel.CurrentTab raises a change.
        this.WhenAnyValue(x => x.ParentModel.CurrentTab).Select(tab => tab is LobbyContentTab.ChangePassword or LobbyContentTab.Settings)
            .BindTo(this, x => x.IsFocusSettings);
    }

    public PageLobbyViewModel ParentModel { get; }

    public System.Windows.Input.ICommand ClickSettingBasicCommand { get; }

    public System.Windows.Input.ICommand ClickSettingTemplateCommand { get; }

    public bool IsFocusSettings
    {
        get => _isFocusSettings;
        set => this.RaiseAndSetIfChanged(ref _isFocusSettings, value);
    }
}

using System.Reactive.Linq;
using ReactiveUI;

namespace AlbeMex.ViewModels.Pages.Lobby;

public class MenuSettingsViewModel : PageViewModelBase
{
    private bool _isFocusSettings;

    public MenuSettingsViewModel(PageLobbyViewModel pModel)
    {
        ParentModel = pModel;
        ClickSettingBasicCommand = ReactiveUI.ReactiveCommand.Create(pModel.SwitchIntoSettingsTab);
        ClickSettingTemplateCommand = ReactiveUI.ReactiveCommand.Create(pModel.SwitchSettingTemplate);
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

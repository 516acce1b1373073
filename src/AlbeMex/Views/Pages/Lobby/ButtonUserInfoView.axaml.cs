/*
 * Code-behind for a user-info button whose flyout lists workspaces; each click hands a workspace
 * alias or a settings request to the ButtonUserInfoViewModel in DataContext, then closes the
 * flyout.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using AlbeMex.Models.ResponseModels;
using AlbeMex.ViewModels.Pages.Lobby;

namespace AlbeMex.Views.Pages.Lobby;

public partial class ButtonUserInfoView : UserControl
{
    public ButtonUserInfoView()
    {
        InitializeComponent();
    }

    private void WorkspaceButtonClick(object sender, RoutedEventArgs e)
    {
        // Each workspace button's DataContext must be a WorkspaceModel, or the cast throws.
        var workspace = (WorkspaceModel)((Button)sender).DataContext!;
        ExecuteClickWorkspaceCommandAndHideFlyout(workspace.WorkspaceAlias);
    }

    private void PersionalStudioButtonClick(object sender, RoutedEventArgs e)
    {
        // An empty alias sets this button apart from the named workspace buttons.
        ExecuteClickWorkspaceCommandAndHideFlyout(string.Empty);
    }

    private void ExecuteClickWorkspaceCommandAndHideFlyout(string workspaceAlias)
    {
        ((ButtonUserInfoViewModel)DataContext!).ClickWorkspaceCommand.Execute(workspaceAlias);
        // The command runs first; a missing flyout is skipped.
        UserInfoButton.Flyout?.Hide();
    }

    private void SettingsButtonClick(object sender, RoutedEventArgs e)
    {
        ((ButtonUserInfoViewModel)DataContext!).ParentModel.SwitchIntoSettingsTab();
        UserInfoButton.Flyout?.Hide();
    }
}

/*
 * Shows the workspaces available after sign-in and sends the user on from there. OnWillFocus reads
 * the route parameters: the workspaces JSON split by ownership, the email for the personal studio
 * title, the eligibilities, the target page name and the tokens. Choosing the personal studio or a
 * joined workspace stores a workspace alias in local storage, then starts the launch page with the
 * saved page name and tokens. The other commands open external links, one of them after logging
 * out.
 */
using AlbeMex.Assets;
using AlbeMex.Models;
using AlbeMex.Models.ResponseModels;
using AlbeMex.Services;
using AlbeMex.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ReactiveUI;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace AlbeMex.ViewModels.Pages.SelectWorkspace;

public class PageSelectWorkspaceViewModel : PageViewModelBase
{
    private readonly ILocalStorageService _localStorageService;
    private readonly INavigationManager _navigationManager;
    private readonly IProcessHelper _processHelper;
    /// <summary>
    /// Keeps its earlier value (the enum default at first) when the route's PageName is missing or
    /// does not parse.
    /// </summary>
    private PageName _pageName;
    private string? _accessToken;
    private string? _refreshToken;

    public PageSelectWorkspaceViewModel(
        INavigationManager navigationManager,
        IProcessHelper processHelper,
        ILocalStorageService localStorageService)
    {
        _navigationManager = navigationManager;
        _processHelper = processHelper;
        _localStorageService = localStorageService;
        ClickPersonalStudioCommand = ReactiveCommand.Create(SwitchToPersonalStudio);
        ClickWorkspaceCommand = ReactiveCommand.Create<string>(SwitchToJoinedWorkspace);
        ClickCreateWorkspaceCommand = ReactiveCommand.Create(OpenCreateWorkspacePage);
        ClickTryAnotherEmailCommand = ReactiveCommand.CreateFromTask(LogoutAndOpenLoginPageAsync);
    }

    public ICommand ClickPersonalStudioCommand { get; }

    public ICommand ClickWorkspaceCommand { get; }

    public ICommand ClickCreateWorkspaceCommand { get; }

    public ICommand ClickTryAnotherEmailCommand { get; }

    public IEnumerable<WorkspaceModel>? JoinedWorkspaces { get; private set; }

    public IEnumerable<WorkspaceModel>? CreatedWorkspaces { get; private set; }

    public string? TitleOfPersonalStudio { get; private set; }

    public EligibilitiesModel? Eligibilities { get; private set; }

    public override void OnWillFocus(JObject? routeParams = null)
    {
        // ToString on the token gives JSON text to deserialize; when the key is missing, the
        // earlier lists are kept.
        var jsonWorkspaces = routeParams?["Workspaces"]?.ToString();
        if (jsonWorkspaces != null)
        {
            var workspaces = JsonConvert.DeserializeObject<IEnumerable<WorkspaceModel>>(jsonWorkspaces);
            // Where is lazy, so the ownership filter runs again each time these properties are
            // enumerated.
            JoinedWorkspaces = workspaces?.Where(x => !x.IsOwner);
            CreatedWorkspaces = workspaces?.Where(x => x.IsOwner);
        }
        // A missing Email passes null to string.Format, which formats it as empty text.
        TitleOfPersonalStudio = string.Format(Resources.PageSelectWorkspacePersonalStudioTitle, (string?)routeParams?["Email"]);
        var jsonEligibilities = routeParams?["Eligibilities"]?.ToString();
        if (jsonEligibilities != null)
        {
            Eligibilities = JsonConvert.DeserializeObject<EligibilitiesModel>(jsonEligibilities);
        }
        if (System.Enum.TryParse((string?)routeParams?["PageName"], out PageName pageName))
        {
            _pageName = pageName;
        }
        _accessToken = (string?)routeParams?["AccessToken"];
        _refreshToken = (string?)routeParams?["RefreshToken"];
    }

    /// <summary>
    /// Comparing the nullable result to true makes a null collection count as having no workspaces.
    /// </summary>
    public bool HasJoinedWorkspaces => JoinedWorkspaces?.Any() == true;

    public bool HasCreatedWorkspaces => CreatedWorkspaces?.Any() == true;

    private void SwitchToPersonalStudio()
    {
        // The two switch methods differ only in the eleventh argument: string.Empty here, and the
        // chosen alias in SwitchToJoinedWorkspace.
        _localStorageService.SetData(null, null, null, null, null, null, null, null, null, null, string.Empty, null, null);
        StartLaunchPage();
    }

    private void SwitchToJoinedWorkspace(string workspaceAlias)
    {
        _localStorageService.SetData(null, null, null, null, null, null, null, null, null, null, workspaceAlias, null, null);
        StartLaunchPage();
    }

    private void StartLaunchPage()
    {
        // Uses the values kept by the last OnWillFocus, so tokens are null if the route did not
        // carry them.
        _navigationManager.StartLaunchPage(_pageName, _accessToken, _refreshToken);
    }

    private void OpenCreateWorkspacePage()
    {
        _processHelper.OpenLink(App.AppSettings.CreateWorkspaceLink);
    }

    private async Task LogoutAndOpenLoginPageAsync()
    {
        // Logout finishes before the login link opens.
        await _navigationManager.LogoutAsync();
        _processHelper.OpenLink(App.AppSettings.LoginLink);
    }
}

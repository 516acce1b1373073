/*
 * View model for a popup that lists a user's custom templates (favorites included) and the
 * built-in templates grouped by category, shows the sections of one selected template, and saves
 * edits back to the remote service. A selection is the pair SelectedTemplateId plus
 * SelectedTemplateType, and UpdateCurrentTemplateAsync turns that pair into SelectedTemplate by
 * fetching the full template. Edits to a custom template, such as blurring a field, toggling,
 * adding, removing or moving a section, end in UpdateCustomTemplateAsync, which sends the whole
 * section list and then refreshes the lists. Creating, copying and deleting templates refetch the
 * lists and then reselect a template. Most of this work runs on Task.Run. A RefreshTokenException
 * forces a logout, and other exceptions are sent to Sentry and logged.
 */
using AlbeMex.Assets;
using AlbeMex.Models;
using AlbeMex.Models.RequestModels;
using AlbeMex.Models.ResponseModels;
using AlbeMex.Services;
using AlbeMex.Services.ApiService;
using AlbeMex.Utils;
using AlbeMex.ViewModels.Pages.Lobby;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using ReactiveUI;
using Sentry;
using System.Windows.Input;
using Avalonia.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace AlbeMex.ViewModels.Overlays;

public class PopupTemplateEditorViewModel: ViewModelBase
{
    /// <summary>
    /// Wait before the single retry that FetchCustomTemplatesIncludedFavorite makes after a failed
    /// fetch.
    /// </summary>
    private const int MillisecondsDelayForRetry = 500;

    /// <summary>
    /// Together with _selectedTemplateId, this names the shown template: a Custom id is looked up
    /// in Templates and a Default id in _originBasicTemplates.
    /// </summary>
    private TemplateType _selectedTemplateType;

    private int _selectedTemplateId;

    private bool _selectedTemplateIsFavorite;

    private TemplateContent? _selectedTemplate;

    /// <summary>
    /// Every remote call below goes through this service, and most pass the workspace alias from
    /// local storage, or an empty string when it is null.
    /// </summary>
    private readonly IValvaTorpiService _valvaTorpiService = App.ServiceProvider.GetRequiredService<IValvaTorpiService>();

    private bool _isUpdating;

    private bool _isUpdateDone;

    /// <summary>
    /// Holds ApiCache.CustomTemplatesIncludedFavorite, the last raw custom-template list, which
    /// FetchCustomTemplatesIncludedFavorite compares against to skip rebuilding Templates.
    /// </summary>
    private readonly GlobalStateModel _globalState = App.ServiceProvider.GetRequiredService<GlobalStateModel>();

    private readonly OverlayModel _overlayModel = App.ServiceProvider.GetRequiredService<OverlayModel>();

    private readonly IProcessHelper _processHelper = App.ServiceProvider.GetRequiredService<IProcessHelper>();

    private readonly ILocalStorageService _localStorageService = App.ServiceProvider.GetRequiredService<ILocalStorageService>();

    private bool _isFooterVisible;

    private AvaloniaList<SummaryCustomTemplateUiModel> _templates = [];

    /// <summary>
    /// Flat list of built-in templates as the service returned them, used for id lookups and as the
    /// fallback selection; BasicTemplates holds the same items grouped for display.
    /// </summary>
    private AvaloniaList<SummaryTemplateModel> _originBasicTemplates = [];

    private AvaloniaList<TemplateCategory> _basicTemplates = [];
    
    private int _totalQuota;

    /// <summary>
    /// Set only while FetchCustomTemplatesIncludedFavorite is retrying, so a failure inside the
    /// retry does not start another retry.
    /// </summary>
    private bool _isRetryingFetchCustomTemplates;

    /// <summary>
    /// A null templateId becomes 0, which FetchCustomTemplatesIncludedFavorite treats as no
    /// selection and replaces with the first custom template.
    /// </summary>
    public PopupTemplateEditorViewModel(PopupTemplateEditorViewManager manager, int? templateId, bool isFooterVisible)
    {
        Manager = manager;
        SelectedTemplateId = templateId ?? 0;
        IsFooterVisible = isFooterVisible;

        // Initialize commands
        AddTemplateCommand = ReactiveCommand.Create(CreateTemplate);
        AddNewCustomBlockCommand = ReactiveCommand.Create(AddNewCustomBlock);
        CopyTemplateCommand = ReactiveCommand.Create(CopyTemplate);
        DeleteTemplateCommand = ReactiveCommand.Create(DeleteTemplate);
        AddFavoritesCommand = ReactiveCommand.Create(AddFavorites);
        DeleteFavoritesCommand = ReactiveCommand.Create(DeleteFavorites);
        DeleteSectionCommand = ReactiveCommand.Create<SummaryCustomTemplateSection>(DeleteSection);
        ShowQuotaWarningCommand = ReactiveCommand.Create(ShowQuotaWarning);
        ApplyTemplateCommand = ReactiveCommand.Create(ApplyTemplate);

        IsUpdating = false;
        IsUpdateDone = false;

        // Load initial data
        Task.Run(async () =>
        {
            // Fetch custom Templates data
            await FetchCustomTemplatesIncludedFavorite();
            // Fetch basic templates
            await FetchSummaryTemplates();
            
            // Custom templates load first, so a custom selection wins; FetchSummaryTemplates picks
            // the first built-in only when SelectedTemplate is still null. A quota failure is only
            // logged, so the popup still works with TotalQuota at 0.
            try {
                // Fetch summary templates quota
                var quota = await _valvaTorpiService.GetSummaryTemplateQuotaAsync(_localStorageService.Data.WorkspaceAlias ?? "");
                TotalQuota = quota?.TotalSummaryTemplateQuotaCount ?? 0;   
            } catch (Exception e) {
                App.Logger.PrintExceptionDetails(e);
            }
        });
    }

    // Commands
    public PopupTemplateEditorViewManager Manager { get; }

    public ICommand AddTemplateCommand { get; }

    public ICommand AddNewCustomBlockCommand { get; }

    public ICommand CopyTemplateCommand { get; }

    public ICommand DeleteTemplateCommand { get; }

    public ICommand DeleteSectionCommand { get; }
    
    public ICommand ShowQuotaWarningCommand { get; }

    public ICommand AddFavoritesCommand { get; }

    public ICommand DeleteFavoritesCommand { get; }
    
    public ICommand ApplyTemplateCommand { get; }

    /// <summary>
    /// Does nothing when no template is shown; otherwise hands the shown content to the manager's
    /// applied callback and then closes the popup.
    /// </summary>
    private void ApplyTemplate()
    {
        if (SelectedTemplate == null)
        {
            return;
        }

        Manager.InvokeOnTemplateApplied(SelectedTemplate);
        Manager.Dismiss();
    }
    
    /// <summary>
    /// Total template quota from the service, refreshed at load and on each CheckQuota, and shown
    /// in the ShowQuotaWarning message.
    /// </summary>
    public int TotalQuota
    {
        get => _totalQuota;
        set => this.RaiseAndSetIfChanged(ref _totalQuota, value);
    }

    /// <summary>
    /// True while UpdateCustomTemplateAsync is saving; also checked by the delayed reset of
    /// IsUpdateDone.
    /// </summary>
    public bool IsUpdating
    {
        get => _isUpdating;
        set => this.RaiseAndSetIfChanged(ref _isUpdating, value);
    }

    /// <summary>
    /// True for about two seconds after a successful save; cleared at once on failure.
    /// </summary>
    public bool IsUpdateDone
    {
        get => _isUpdateDone;
        set => this.RaiseAndSetIfChanged(ref _isUpdateDone, value);
    }

    public int SelectedTemplateId
    {
        get => _selectedTemplateId;
        set => this.RaiseAndSetIfChanged( ref _selectedTemplateId, value);
    }

    public bool IsFooterVisible
    {
        get => _isFooterVisible;
        set => this.RaiseAndSetIfChanged(ref _isFooterVisible, value);
    }

    public bool SelectedTemplateIsFavorite
    {
        get => _selectedTemplateIsFavorite;
        set => this.RaiseAndSetIfChanged(ref _selectedTemplateIsFavorite, value);
    }
    
    /// <summary>
    /// IsCustomTemplate and ShowAddCustomBlockButton are computed from this type, so their change
    /// notifications are raised here.
    /// </summary>
    public TemplateType SelectedTemplateType
    {
        get => _selectedTemplateType;
        set
        {
            this.RaiseAndSetIfChanged(ref _selectedTemplateType, value);
            this.RaisePropertyChanged(nameof(IsCustomTemplate));
            this.RaisePropertyChanged(nameof(ShowAddCustomBlockButton));
        }
    }

    public bool IsCustomTemplate => SelectedTemplateType == TemplateType.Custom;

    /// <summary>
    /// VisibleSections and ShowAddCustomBlockButton read SelectedTemplate, so replacing it must
    /// notify both.
    /// </summary>
    public TemplateContent? SelectedTemplate
    {
        get => _selectedTemplate;
        set
        {
            this.RaiseAndSetIfChanged(ref _selectedTemplate, value);
            this.RaisePropertyChanged(nameof(VisibleSections));
            this.RaisePropertyChanged(nameof(ShowAddCustomBlockButton));
        }
    }

    /// <summary>
    /// Re-evaluated on each read and filters out sections with an empty title, such as the four
    /// untitled standard sections that CreateBlankCustomTemplate creates. Code that changes
    /// Sections in place must raise this property itself.
    /// </summary>
    public IEnumerable<SummaryCustomTemplateSection> VisibleSections
    {
        get
        {
            if (SelectedTemplate == null) return [];
            return SelectedTemplate.Sections.Where(s => !string.IsNullOrEmpty(s.Title));
        }
    }

    /// <summary>
    /// True only for a non-favorite custom template with fewer than four sections named
    /// "custom_sections". For example, three custom blocks give true and four give false.
    /// </summary>
    public bool ShowAddCustomBlockButton
    {
        get
        {
            if (SelectedTemplate == null) return false;
            if (SelectedTemplateIsFavorite) return false;
            if (SelectedTemplateType == TemplateType.Custom)
            {
                var customSectionsCount = SelectedTemplate.Sections.Count(s => s.Name == "custom_sections");
                return customSectionsCount < 4;
            }

            return false;
        }
    }

    public AvaloniaList<SummaryCustomTemplateUiModel> Templates
    {
        get => _templates;
        set => this.RaiseAndSetIfChanged(ref _templates, value);
    }

    public AvaloniaList<TemplateCategory> BasicTemplates
    {
        get => _basicTemplates;
        set => this.RaiseAndSetIfChanged(ref _basicTemplates, value);
    }

    /// <summary>
    /// Passes a click on the popup background to the manager's close handling.
    /// </summary>
    public void ClickBackgroundCommand()
    {
        Manager.ClickCloseCommand();
    }

    /// <summary>
    /// Acts only on a custom template that is present in Templates. An emptied title is not saved:
    /// the template is reloaded from the service, which restores the stored name. A non-empty title
    /// that differs from the list entry's Name is saved, and an unchanged one is ignored.
    /// </summary>
    public async Task OnTitleBoxBlur()
    {
        App.Logger.Info("OnTitleBoxBlur");
        if (SelectedTemplate == null) return;
        if (SelectedTemplateType == TemplateType.Custom)
        {
            var targetTemplate = Templates.FirstOrDefault(t => t.Id == SelectedTemplateId);
            if (targetTemplate == null) return;
            if (SelectedTemplate.Title.Length == 0)
            {
                App.Logger.Info("OnTitleBoxBlur fallback");
                await UpdateCurrentTemplateAsync();
            } else if (SelectedTemplate.Title.Length > 0 && targetTemplate.Name != SelectedTemplate.Title)
            {
                App.Logger.Info("OnTitleBoxBlur will be update");
                await UpdateCustomTemplateAsync(SelectedTemplate.Sections, SelectedTemplate.Title,
                    "Template updated successfully");
            }
        }
    }

    /// <summary>
    /// Compares the edited content with the first section of the same Name in the cached list
    /// entry, and saves when that section is missing or its content differs. The title sent is the
    /// list entry's Name, not the title in the editor.
    /// </summary>
    public async Task OnSectionContentBlur(SummaryCustomTemplateSection section)
    {
        App.Logger.Info("OnSectionContentBlur Section: " + section.Name);
        if (SelectedTemplate == null) return;
        if (SelectedTemplateType == TemplateType.Custom)
        {
            var targetTemplate = Templates.FirstOrDefault(t => t.Id == SelectedTemplateId);
            if (targetTemplate == null) return;
            var targetSection = targetTemplate.Sections.FirstOrDefault(s => s.Name == section.Name);
            if (targetSection == null || targetSection.Content != section.Content)
            {
                App.Logger.Info("OnSectionContentBlur will be update");
                await UpdateCustomTemplateAsync(SelectedTemplate.Sections, targetTemplate.Name, $"Template section {section.Name} updated successfully");
            }
        }
    }

    /// <summary>
    /// Unlike the content blur, this saves on every title blur without checking for a change.
    /// </summary>
    public async Task OnSectionTitleBlur(SummaryCustomTemplateSection section)
    {
        App.Logger.Info("OnSectionTitleBlur Section: " + section.Name);
        if (SelectedTemplate == null) return;
        if (SelectedTemplateType == TemplateType.Custom)
        {
            var targetTemplate = Templates.FirstOrDefault(t => t.Id == SelectedTemplateId);
            if (targetTemplate == null) return;
            await UpdateCustomTemplateAsync(SelectedTemplate.Sections, targetTemplate.Name, $"Template section title {section.Name} updated successfully");
        }
    }

    /// <summary>
    /// Saves each toggle of a section's Enabled flag on a custom template, sending the stored
    /// template name.
    /// </summary>
    public async Task OnSectionEnabledChanged(SummaryCustomTemplateSection section)
    {
        App.Logger.Info($"OnSectionEnabledChanged Section: {section.Name}, Enabled: {section.Enabled}");
        if (SelectedTemplate == null) return;
        if (SelectedTemplateType == TemplateType.Custom)
        {
            var targetTemplate = Templates.FirstOrDefault(t => t.Id == SelectedTemplateId);
            if (targetTemplate == null) return;
            await UpdateCustomTemplateAsync(SelectedTemplate.Sections, targetTemplate.Name, $"Template section {section.Name} enabled status updated successfully");
        }
    }

    /// <summary>
    /// Sends the complete section list for SelectedTemplateId. The list is copied first, so
    /// appending sections here leaves SelectedTemplate.Sections untouched. Each of the four
    /// required names that is missing is appended, enabled, with empty content and its name as
    /// title. For example, [meeting_concept, custom_sections] is sent as six sections, with
    /// outline, overview, action_items and insights added in that order.
    /// </summary>
    private async Task UpdateCustomTemplateAsync(List<SummaryCustomTemplateSection> currentSections, string customTemplateName, string successMessage)
    {
        try
        {
            // Marks the save as running and clears any earlier done state.
            IsUpdating = true;
            IsUpdateDone = false;
            var updatedSections = new List<SummaryCustomTemplateSection>(currentSections);
            string[] requiredSectionNames = ["outline", "overview", "action_items", "insights"];
            foreach (var requiredName in requiredSectionNames)
            {
                if (!updatedSections.Any(s => s.Name == requiredName))
                {
                    updatedSections.Add(new SummaryCustomTemplateSection
                    {
                        Name = requiredName,
                        Title = requiredName,
                        Content = "",
                        Enabled = true
                    });
                }
            }

            // The favorite flag is taken from the list entry so a save keeps it as it is; it is
            // false if the entry is not found.
            var requestModel = new UpdateSummaryCustomTemplateRequestModel
            {
                CustomTemplateName = customTemplateName,
                IsFavorite = Templates.FirstOrDefault(t => t.Id == SelectedTemplateId)?.IsFavorite ?? false,
                Sections = updatedSections
            };

            var updatedTemplate =
                await _valvaTorpiService.UpdateSummaryCustomTemplateAsync(SelectedTemplateId, requestModel, _localStorageService.Data.WorkspaceAlias ?? "");

            App.Logger.Info($"{successMessage}: {updatedTemplate.Name}");

            // Refresh the templates list
            await Task.Run(async () => { await FetchCustomTemplatesIncludedFavorite(); });

            // The lobby page shows templates on its template-settings tab, so that tab is
            // refreshed when it is the current one. The same step follows create, copy and delete.
            var navigationManager = App.ServiceProvider.GetRequiredService<INavigationManager>();
            var currentPageViewModel = navigationManager.CurrentPage?.ViewModel;
            if (
                currentPageViewModel is PageLobbyViewModel pageLobbyViewModel &&
                pageLobbyViewModel.CurrentTab == LobbyContentTab.SettingTemplate
            ) {
                pageLobbyViewModel.RefreshTabData();
            }
            
            // After about two seconds the done flag is cleared, unless another save has set
            // IsUpdating in the meantime. The delay task is not awaited.
            IsUpdating = false;
            IsUpdateDone = true;
            Task.Run(async () =>
            {
                await Task.Delay(2000);
                if (IsUpdating) return;
                IsUpdateDone = false;
            });
        }
        catch (RefreshTokenException ex)
        {

            // An expired session clears both flags, is recorded in Sentry at Info level, and logs
            // the user out.
            IsUpdating = false;
            IsUpdateDone = false;
            SentrySdk.CaptureMessage(ex.Message, SentryLevel.Info);

            var navigationManager = App.ServiceProvider.GetRequiredService<INavigationManager>();
            await navigationManager.ForceLogoutAsync();
        }
        catch (Exception e)
        {

            // On any other failure, both flags are cleared, so no done state is shown.
            IsUpdating = false;
            IsUpdateDone = false;
            SentrySdk.CaptureException(e);
            App.Logger.PrintExceptionDetails(e);
        }
    }

    /// <summary>
    /// The type is set before the id. The content loads in the background, so SelectedTemplate
    /// keeps showing the previous template until the fetch completes.
    /// </summary>
    public void OnClickMyTemplateItem(int templateId)
    {
        App.Logger.Info($"OnClickMyTemplateItem id = {templateId}");
        SelectedTemplateType = TemplateType.Custom;
        SelectedTemplateId = templateId;
        Task.Run(async () =>
        {
            await UpdateCurrentTemplateAsync();
        });
    }

    /// <summary>
    /// Same flow as OnClickMyTemplateItem, for a built-in template.
    /// </summary>
    public void OnClickBasicTemplateItem(int templateId)
    {
        App.Logger.Info($"OnClickBasicTemplateItem id = {templateId}");
        SelectedTemplateType = TemplateType.Default;
        SelectedTemplateId = templateId;
        Task.Run(async () =>
        {
            await UpdateCurrentTemplateAsync();
        });
    }

    /// <summary>
    /// Starts the quota-checked creation of a blank template in the background.
    /// </summary>
    private void CreateTemplate()
    {
        Task.Run(async () =>
        {
            await CreateBlankCustomTemplate();
        });
    }

    /// <summary>
    /// Appends a custom block and raises both notifications, so the view updates at once, and then
    /// saves in the background. ShowAddCustomBlockButton hides the command once four blocks exist.
    /// </summary>
    private void AddNewCustomBlock()
    {
        if (SelectedTemplate == null || SelectedTemplateType != TemplateType.Custom) return;
        var newSection = new SummaryCustomTemplateSection
        {
            Name = "custom_sections",
            Title = Resources.PopupTemplateEditorCustomBlock,
            Content = ""
        };
        SelectedTemplate.Sections.Add(newSection);
        this.RaisePropertyChanged(nameof(VisibleSections));
        this.RaisePropertyChanged(nameof(ShowAddCustomBlockButton));
        Task.Run(async () =>
        {
            await UpdateCustomTemplateAsync(
                SelectedTemplate.Sections,
                SelectedTemplate.Title,
                "New custom section added successfully");
        });
    }

    /// <summary>
    /// Removes the section by reference from the shown list, updates the view, and then saves the
    /// remaining sections in the background.
    /// </summary>
    private void DeleteSection(SummaryCustomTemplateSection section)
    {
        if (SelectedTemplate == null || SelectedTemplateType != TemplateType.Custom) return;
        SelectedTemplate.Sections.Remove(section);
        this.RaisePropertyChanged(nameof(VisibleSections));
        this.RaisePropertyChanged(nameof(ShowAddCustomBlockButton));
        Task.Run(async () =>
        {
            await UpdateCustomTemplateAsync(
                SelectedTemplate.Sections,
                SelectedTemplate.Title,
                "Section deleted successfully");
        });
    }

    /// <summary>
    /// A plain copy, which goes through the quota check in CopyTemplateAsync.
    /// </summary>
    private void CopyTemplate()
    {
        Task.Run(async () => { await CopyTemplateAsync(false); });
    }

    /// <summary>
    /// Deletes the selected custom template without refreshing the built-in list.
    /// </summary>
    private void DeleteTemplate()
    {
        Task.Run(async () => { await DeleteTemplateAsync(false); });
    }

    /// <summary>
    /// Adding a favorite is a copy flagged as favorite, and it skips the quota check.
    /// </summary>
    private void AddFavorites()
    {
        Task.Run(async () => { await CopyTemplateAsync(true); });
    }

    /// <summary>
    /// Removing a favorite is a delete that also refetches the built-in templates.
    /// </summary>
    private void DeleteFavorites()
    {
        Task.Run(async () => { await DeleteTemplateAsync(true); });
    }

    /// <summary>
    /// Only a non-favorite copy counts against the quota. The new name is the title followed by the
    /// duplication label in parentheses, and the shown Sections list is sent.
    /// </summary>
    private async Task CopyTemplateAsync(bool isFavorite)
    {
        if (!isFavorite)
        {
            if (!await CheckQuota()) return;
        }
        try
        {
            App.Logger.Info($"CopyTemplateAsync - TemplateId: {SelectedTemplateId}, Type: {SelectedTemplateType}");
            if (SelectedTemplate == null)
            {
                App.Logger.Info("No template selected to copy");
                return;
            }
            // The copy records which built-in it derives from: a built-in's own id (copying
            // built-in 7 sends 7), a favorite custom's OriginId, or null for any other custom
            // template.
            int? originTemplateId = SelectedTemplateType == TemplateType.Default ? SelectedTemplateId : null;
            if (SelectedTemplateType == TemplateType.Custom && SelectedTemplateIsFavorite)
            {
                // Take the original resource ID of the favorite template
                originTemplateId = SelectedTemplate.OriginId;
            }
            
            var requestModel = new CreateSummaryCustomTemplateRequestModel
            {
                CustomTemplateName = SelectedTemplate.Title + " (" + Resources.CommonDuplication + ")",
                SummaryTemplateId = originTemplateId,
                IsFavorite = isFavorite,
                Sections = SelectedTemplate.Sections
            };

            var newTemplate = await _valvaTorpiService.CreateSummaryCustomTemplateAsync(requestModel, _localStorageService.Data.WorkspaceAlias ?? "");

            App.Logger.Info($"Template copied successfully: {newTemplate.Name} (ID: {newTemplate.Id})");

            // A favorite copy also refetches the built-in templates, since favorites are tied to
            // them.
            await FetchCustomTemplatesIncludedFavorite();
            if (isFavorite)
            {
                await FetchSummaryTemplates();
            }
            
            // The new template becomes the selection, so the editor shows the copy.
            if (newTemplate.Id != null)
            {
                SelectedTemplateId = newTemplate.Id.Value;
                SelectedTemplateType = TemplateType.Custom;
                await UpdateCurrentTemplateAsync();
            }

            var navigationManager = App.ServiceProvider.GetRequiredService<INavigationManager>();
            var currentPageViewModel = navigationManager.CurrentPage?.ViewModel;
            if (
                currentPageViewModel is PageLobbyViewModel pageLobbyViewModel &&
                pageLobbyViewModel.CurrentTab == LobbyContentTab.SettingTemplate
            ) {
                pageLobbyViewModel.RefreshTabData();
            }
        }
        catch (RefreshTokenException ex)
        {
            SentrySdk.CaptureMessage(ex.Message, SentryLevel.Info);

            var navigationManager = App.ServiceProvider.GetRequiredService<INavigationManager>();
            await navigationManager.ForceLogoutAsync();
        }
        catch (Exception e)
        {
            SentrySdk.CaptureException(e);
            App.Logger.PrintExceptionDetails(e);
        }
    }

    /// <summary>
    /// Only custom templates present in Templates with an id can be deleted. After the list is
    /// refetched, the first remaining custom template is selected, or the first built-in if none
    /// remain.
    /// </summary>
    private async Task DeleteTemplateAsync(bool isFavorite)
    {
        try
        {
            App.Logger.Info($"DeleteTemplateAsync - TemplateId: {SelectedTemplateId}");

            // Only custom templates can be deleted
            if (SelectedTemplateType != TemplateType.Custom)
            {
                App.Logger.Info("Cannot delete non-custom template");
                return;
            }

            var targetTemplate = Templates.FirstOrDefault(t => t.Id == SelectedTemplateId);
            if (targetTemplate?.Id == null)
            {
                App.Logger.Info("Template not found or has no ID");
                return;
            }

            // Delete custom template
            await _valvaTorpiService.DeleteSummaryCustomTemplateAsync(targetTemplate.Id.Value, _localStorageService.Data.WorkspaceAlias ?? "");

            App.Logger.Info($"Template deleted successfully: {targetTemplate.Name} (ID: {targetTemplate.Id})");

            // Refresh the templates list
            await FetchCustomTemplatesIncludedFavorite();

            if (isFavorite)
            {
                await FetchSummaryTemplates();
            }

            // The refetch does not reload content while SelectedTemplate is set, so a new
            // selection is loaded here.
            if (Templates.Count > 0)
            {
                SelectedTemplateId = Templates[0].Id ?? 0;
                SelectedTemplateType = TemplateType.Custom;
                await UpdateCurrentTemplateAsync();
            }
            else if (_originBasicTemplates.Count > 0)
            {
                SelectedTemplateId = _originBasicTemplates[0].Id;
                SelectedTemplateType = TemplateType.Default;
                await UpdateCurrentTemplateAsync();
            }

            var navigationManager = App.ServiceProvider.GetRequiredService<INavigationManager>();
            var currentPageViewModel = navigationManager.CurrentPage?.ViewModel;
            if (
                currentPageViewModel is PageLobbyViewModel pageLobbyViewModel &&
                pageLobbyViewModel.CurrentTab == LobbyContentTab.SettingTemplate
                ) {
                pageLobbyViewModel.RefreshTabData();
            }
        }
        catch (RefreshTokenException ex)
        {
            SentrySdk.CaptureMessage(ex.Message, SentryLevel.Info);

            var navigationManager = App.ServiceProvider.GetRequiredService<INavigationManager>();
            await navigationManager.ForceLogoutAsync();
        }
        catch (Exception e)
        {
            SentrySdk.CaptureException(e);
            App.Logger.PrintExceptionDetails(e);
        }
    }

    /// <summary>
    /// Returns true only when the total quota exceeds the used count: with 5 total and 4 used it
    /// returns true, and with 5 and 5 it returns false. A failed fetch or a null quota returns
    /// false without a popup. An exhausted quota shows the upgrade warning.
    /// </summary>
    private async Task<bool> CheckQuota()
    {
        SummaryTemplateQuotaModel? quota = null;
        try
        {
            quota = await _valvaTorpiService.GetSummaryTemplateQuotaAsync(_localStorageService.Data.WorkspaceAlias ?? "");
            TotalQuota = quota?.TotalSummaryTemplateQuotaCount ?? 0;
        } catch (Exception e)
        {
            Console.WriteLine(e);
            return false;
        }
        if (quota == null)
        {
            return false;
        }
        var totalQuota = quota.TotalSummaryTemplateQuotaCount;
        var usedQuota = quota.UsedSummaryTemplateQuotaCount;
        if (totalQuota > usedQuota )
        {
            return true;
        }
        else
        {
            // The handler is attached before the popup is shown, so confirming it opens the
            // pricing link.
            _overlayModel.PopupCommonWarningViewManager.OnConfirm += () =>
            {
                _processHelper.OpenLink(App.AppSettings.PricingLink);
            };
            _overlayModel.PopupCommonWarningViewManager.Show(new PopupCommonWarningProperty
            {
                Title = Resources.PopupSummaryTemplateLimitTitle,
                Description = Resources.PopupSummaryTemplateLimitDescription,
                ConfirmButtonTitle = Resources.CommonUpgradeNow,
            });
            return false;
        }
    }

    /// <summary>
    /// Runs only when quota remains. It creates a template with six sections, in this order: an
    /// enabled, titled meeting_concept; the four standard sections disabled and untitled, so
    /// VisibleSections hides them; and one custom block. It then selects the new template.
    /// </summary>
    private async Task CreateBlankCustomTemplate()
    {
        if (!await CheckQuota()) return;
        try
        {
            App.Logger.Info("CreateBlankCustomTemplate");

            // Create default sections
            var defaultSections = new List<SummaryCustomTemplateSection>
            {
                new()
                {
                    Name = "meeting_concept",
                    Title = Resources.TemplatesConceptLabel,
                    Content = "",
                    Enabled = true
                },
                new()
                {
                    Name = "outline",
                    Enabled = false
                },
                new()
                {
                    Name = "overview",
                    Enabled = false
                },
                new()
                {
                    Name = "insights",
                    Enabled = false
                },
                new()
                {
                    Name = "action_items",
                    Enabled = false
                },
                new()
                {
                    Name = "custom_sections",
                    Title = Resources.PopupTemplateEditorCustomBlock,
                    Content = ""
                },
            };

            // Create new blank custom template
            var requestModel = new CreateSummaryCustomTemplateRequestModel
            {
                CustomTemplateName = Resources.TemplatesNewCustomTemplateTitle,
                SummaryTemplateId = null, // No base template
                IsFavorite = false,
                Sections = defaultSections
            };

            var newTemplate = await _valvaTorpiService.CreateSummaryCustomTemplateAsync(requestModel, _localStorageService.Data.WorkspaceAlias ?? "");

            App.Logger.Info($"Template created successfully: {newTemplate.Name} (ID: {newTemplate.Id})");

            // Refresh the templates list
            await FetchCustomTemplatesIncludedFavorite();
            // The new template is selected only when the service returned an id.
            if (newTemplate.Id != null)
            {
                SelectedTemplateId = newTemplate.Id.Value;
                SelectedTemplateType = TemplateType.Custom;
                await UpdateCurrentTemplateAsync();
            }

            var navigationManager = App.ServiceProvider.GetRequiredService<INavigationManager>();
            var currentPageViewModel = navigationManager.CurrentPage?.ViewModel;
            if (
                currentPageViewModel is PageLobbyViewModel pageLobbyViewModel &&
                pageLobbyViewModel.CurrentTab == LobbyContentTab.SettingTemplate
            ) {
                pageLobbyViewModel.RefreshTabData();
            }
        }
        catch (RefreshTokenException ex)
        {
            SentrySdk.CaptureMessage(ex.Message, SentryLevel.Info);

            var navigationManager = App.ServiceProvider.GetRequiredService<INavigationManager>();
            await navigationManager.ForceLogoutAsync();
        }
        catch (Exception e)
        {
            SentrySdk.CaptureException(e);
            App.Logger.PrintExceptionDetails(e);
        }
    }

    /// <summary>
    /// Fetches the custom templates with favorites included. When the count and the JSON match the
    /// cached list, nothing is rebuilt, so the Templates instance and the selection stay as they
    /// are. Otherwise the cache and Templates are replaced, a first template is chosen when the id
    /// is 0, and content loads if none is shown.
    /// </summary>
    private async Task FetchCustomTemplatesIncludedFavorite()
    {
        try
        {
            App.Logger.Info("FetchCustomTemplates");

            var templates = new AvaloniaList<SummaryCustomTemplateModel>(await _valvaTorpiService.GetSummaryCustomTemplatesAsync(new SummaryCustomTemplatesRequestModel()
            {
                IsIncludedFavorite = true
            }, _localStorageService.Data.WorkspaceAlias ?? ""));
            if (Templates.Count == templates.Count && IsSameTemplates(_globalState.ApiCache.CustomTemplatesIncludedFavorite, templates))
            {
                return;
            }
            _globalState.ApiCache.CustomTemplatesIncludedFavorite = templates;
            Templates = new AvaloniaList<SummaryCustomTemplateUiModel>(
                templates.Select(m => new SummaryCustomTemplateUiModel(m))
            );

            // Select first template if no selection
            if (SelectedTemplateId == 0 && Templates.Count > 0)
            {
                SelectedTemplateId = Templates[0].Id ?? 0;
                SelectedTemplateType = TemplateType.Custom;
            }

            if (SelectedTemplate == null)
            {
                await UpdateCurrentTemplateAsync();
            }
        }
        catch (RefreshTokenException ex)
        {
            SentrySdk.CaptureMessage(ex.Message, SentryLevel.Info);

            var navigationManager = App.ServiceProvider.GetRequiredService<INavigationManager>();
            await navigationManager.ForceLogoutAsync();
        }
        catch (Exception e)
        {
            SentrySdk.CaptureException(e);
            App.Logger.PrintExceptionDetails(e);
            // Retries once after the delay; a RefreshTokenException is not retried. The flag stops
            // a second failure inside the retry from recursing again.
            if (!_isRetryingFetchCustomTemplates)
            {
                _isRetryingFetchCustomTemplates = true;
                await Task.Delay(MillisecondsDelayForRetry);
                await FetchCustomTemplatesIncludedFavorite();
                _isRetryingFetchCustomTemplates = false;
            }
        }
    }

    /// <summary>
    /// Groups the built-in templates by Category in ascending key order, replaces both lists, and
    /// selects the first built-in when nothing is shown yet. A null request model is passed through
    /// to the service.
    /// </summary>
    private async Task FetchSummaryTemplates(SummaryTemplatesRequestModel? summaryTemplatesRequestModel = null)
    {
        try
        {
            App.Logger.Info("FetchSummaryTemplates");

            var templates = new List<SummaryTemplateModel>(await _valvaTorpiService.GetSummaryTemplatesAsync(summaryTemplatesRequestModel, _localStorageService.Data.WorkspaceAlias ?? ""));
            var categorizedTemplates = templates
                .GroupBy(t => t.Category)
                .OrderBy(g => g.Key)
                .Select(g => new TemplateCategory
                {
                    Category = g.Key,
                    Templates = new AvaloniaList<SummaryTemplateModel>(g.ToList())
                })
                .ToList();
            BasicTemplates = new AvaloniaList<TemplateCategory>(categorizedTemplates);
            _originBasicTemplates = new AvaloniaList<SummaryTemplateModel>(templates);
            if (SelectedTemplate == null)
            {
                SelectedTemplateId = _originBasicTemplates[0].Id;
                SelectedTemplateType = TemplateType.Default;
                await UpdateCurrentTemplateAsync();
            }
        }
        catch (RefreshTokenException ex)
        {
            SentrySdk.CaptureMessage(ex.Message, SentryLevel.Info);

            var navigationManager = App.ServiceProvider.GetRequiredService<INavigationManager>();
            await navigationManager.ForceLogoutAsync();
        }
        catch (Exception e)
        {
            SentrySdk.CaptureException(e);
            App.Logger.PrintExceptionDetails(e);
        }
    }

    /// <summary>
    /// Loads full content for the current id and type pair. The call returns without a change when
    /// the id is not in the matching list, which leaves the previous SelectedTemplate in place. The
    /// fetched Sections list becomes the list that later edits change in place. All exceptions,
    /// including an expired session, are only logged.
    /// </summary>
    private async Task UpdateCurrentTemplateAsync()
    {
        try
        {
            if (SelectedTemplateType == TemplateType.Custom)
            {
                var _temp = Templates.FirstOrDefault(t => t.Id == SelectedTemplateId);
                if (_temp == null) return;
                var template = await _valvaTorpiService.GetSummaryCustomTemplateAsync(SelectedTemplateId, _localStorageService.Data.WorkspaceAlias ?? "");
                SelectedTemplate = new TemplateContent
                {
                    TemplateType = SelectedTemplateType,
                    TemplateId = SelectedTemplateId,
                    OriginId = template.SummaryTemplateId,
                    Title = template.Name,
                    Sections = template.Sections,
                    IsFavorite = _temp.IsFavorite
                };
                // The favorite flag comes from the list entry, and OriginId is the built-in
                // template that the custom template derives from.
                SelectedTemplateIsFavorite = _temp.IsFavorite;
                return;
            }

            if (SelectedTemplateType == TemplateType.Default)
            {
                // Find the target template
                var targetTemplate = _originBasicTemplates.FirstOrDefault(t => t.Id == SelectedTemplateId);
                if (targetTemplate == null) return;
                // Built-in content is fetched without the workspace alias; OriginId is the
                // template's own id, and it is never a favorite.
                var summaryTemplate = await _valvaTorpiService.GetSummaryTemplateAsync(SelectedTemplateId);
                SelectedTemplate = new TemplateContent
                {
                    TemplateType = SelectedTemplateType,
                    TemplateId = SelectedTemplateId,
                    OriginId = SelectedTemplateId,
                    Title = summaryTemplate.Name,
                    Sections = summaryTemplate.Sections,
                    IsFavorite = false
                };
                SelectedTemplateIsFavorite = false;
            }
        }
        catch (Exception e)
        {
            SentrySdk.CaptureException(e);
            App.Logger.PrintExceptionDetails(e);
        }
    }

    // Helper method to update sections order
    public async Task MoveSection(SummaryCustomTemplateSection source, SummaryCustomTemplateSection target)
    {
        // Works only on custom templates, and meeting_concept never moves, whether as source or as
        // target. The source is removed and then inserted at the target's old index. In [A,B,C,D],
        // moving A onto C gives [B,C,A,D], and moving D onto B gives [A,D,B,C]. The reordered list
        // is then saved.
        if (SelectedTemplate == null || SelectedTemplateType != TemplateType.Custom) return;

        // Skip moving meeting_concept section
        if (source.Name == "meeting_concept" || target.Name == "meeting_concept") return;

        // Skip if source and target are the same
        if (source == target) return;

        var sections = SelectedTemplate.Sections;
        var sourceIndex = sections.IndexOf(source);
        var targetIndex = sections.IndexOf(target);

        if (sourceIndex >= 0 && targetIndex >= 0)
        {
            // Remove source and insert at target position
            sections.RemoveAt(sourceIndex);
            sections.Insert(targetIndex, source);
            this.RaisePropertyChanged(nameof(VisibleSections));
            await UpdateCustomTemplateAsync(sections, SelectedTemplate.Title, "Template sections reordered successfully");
        }
    }

    /// <summary>
    /// A null cache counts as different. Otherwise the lists match only when their Newtonsoft JSON
    /// is identical, which means every serialized property must be equal and in the same order.
    /// </summary>
    private static bool IsSameTemplates(AvaloniaList<SummaryCustomTemplateModel>? oldTemplates, AvaloniaList<SummaryCustomTemplateModel> newTemplates)
    {
        if (oldTemplates is null)
        {
            return false;
        }
        var json1 = JsonConvert.SerializeObject(oldTemplates);
        var json2 = JsonConvert.SerializeObject(newTemplates);
        return json1 == json2;
    }

    /// <summary>
    /// Shows the upgrade warning with TotalQuota formatted into its description, using the last
    /// fetched value without fetching the quota again.
    /// </summary>
    private void ShowQuotaWarning()
    {
        _overlayModel.PopupCommonWarningViewManager.OnConfirm += () =>
        {
            _processHelper.OpenLink(App.AppSettings.PricingLink);
        };
        _overlayModel.PopupCommonWarningViewManager.Show(new PopupCommonWarningProperty()
        {
            Title = Resources.PopupSummaryTemplateLimitTitle,
            Description = string.Format(Resources.TemplateQuotaUsageExceedsAvailableDescription, TotalQuota),
            ConfirmButtonTitle = Resources.CommonUpgradeNow,
        });        
    }
}

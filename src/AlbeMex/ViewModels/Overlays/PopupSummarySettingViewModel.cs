/*
 * Gathers the options for a meeting summary request in a popup and submits them. The options are a
 * template, a language, and whether to produce dialogue for each speaker. The constructor starts a
 * background fetch of recommended templates, which fills SummaryTemplates, selects the first one
 * and marks loading as done. Picking a template by index keeps SelectedTemplate in step, while the
 * template editor popup can put a non-selectable template straight into SelectedTemplate.
 * GenerateSummaryCommand posts the request, starts the summary tab's timer on success, and closes
 * the popup once the submission call returns, including after a handled failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Collections;
using AlbeMex.Models;
using AlbeMex.Models.RequestModels;
using AlbeMex.Models.ResponseModels;
using AlbeMex.Services;
using AlbeMex.Services.ApiService;
using AlbeMex.Utils;
using AlbeMex.ViewModels.Pages.ReviewMeeting;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using ReactiveUI;
using Sentry;

namespace AlbeMex.ViewModels.Overlays
{
    public class PopupSummarySettingViewModel : ViewModelBase
    {
        private readonly ErrorViewManager _errorViewManager;
        private readonly TabSummaryViewModel _tabSummaryViewModel;
        private readonly ILocalStorageService _localStorageService;
        private readonly INavigationManager _navigationManager;
        private readonly IValvaTorpiService _valvaTorpiService;

        private readonly IProcessHelper _processHelper;
        private readonly PopupTemplateEditorViewManager _popupTemplateEditorViewManager;

        private readonly int _meetingId;
        private bool _isGenerateSummaryByEachParticipants;
        private TemplateOptionModel _selectedTemplate;
        private int _selectedIndexOfLanguage;
        private bool _isSummaryTemplatesLoaded;


        public PopupSummarySettingViewModel(
            PopupSummarySettingViewManager popupSummarySettingViewManager,
            string meetingTitle,
            AvaloniaList<SpeakerModel> participants,
            int meetingId,
            TabSummaryViewModel tabSummaryViewModel,
            IValvaTorpiService valvaTorpiService,
            ErrorViewManager errorViewManager,
            IProcessHelper processHelper,
            ILocalStorageService localStorageService,
            INavigationManager navigationManager,
            List<LanguageOptionModel> summaryLanguageOptions,
            PopupTemplateEditorViewManager popupTemplateEditorViewManager)
        {
            _meetingId = meetingId;
            _tabSummaryViewModel = tabSummaryViewModel;
            // FindIndex gives -1 when the stored language is not among the options, so
            // SelectedLanguage returns null and the request is sent with a null Language.
            _selectedIndexOfLanguage = summaryLanguageOptions.FindIndex(x => x.Key == localStorageService.Data.Language);
            _valvaTorpiService = valvaTorpiService;
            _errorViewManager = errorViewManager;
            _processHelper = processHelper;
            _localStorageService = localStorageService;
            _navigationManager = navigationManager;
            _popupTemplateEditorViewManager = popupTemplateEditorViewManager;

            // region for initiate update variable
            Manager = popupSummarySettingViewManager;
            Topic = meetingTitle;
            Participants = participants;
            SummaryLanguages = summaryLanguageOptions;

            // The fetch is not awaited, so the constructor returns before any templates arrive;
            // exceptions are caught and logged inside FetchSummaryTemplates.
            Task.Run(async () =>
            {
                await FetchSummaryTemplates();
            });
        }

        public PopupSummarySettingViewManager Manager { get; }

        public string Topic { get; }

        public AvaloniaList<SpeakerModel> Participants { get; }

        public List<LanguageOptionModel> SummaryLanguages { get; }

        private AvaloniaList<TemplateOptionModel> _summaryTemplates = new AvaloniaList<TemplateOptionModel>();
        public AvaloniaList<TemplateOptionModel> SummaryTemplates
        {
            get => _summaryTemplates;
            set
            {
                // Replacing the list also announces SelectedTemplate so bindings re-read it,
                // although SelectedTemplate itself is only recomputed when SelectedIndexOfTemplate
                // is set.
                this.RaiseAndSetIfChanged(ref _summaryTemplates, value);
                this.RaisePropertyChanged(nameof(SelectedTemplate));
            }
        }

        public bool IsGenerateSummaryByEachParticipants
        {
            get => _isGenerateSummaryByEachParticipants;
            set => this.RaiseAndSetIfChanged(ref _isGenerateSummaryByEachParticipants, value);
        }

        /// <summary>
        /// -1 means no template is selected until the recommendations load.
        /// </summary>
        private int _selectedIndexOfTemplate = -1;
        public int SelectedIndexOfTemplate
        {
            get => _selectedIndexOfTemplate;
            set
            {
                this.RaiseAndSetIfChanged(ref _selectedIndexOfTemplate, value);
                // Any index outside the list clears the selection. For example, with 3 templates
                // an index of 3 or -1 sets SelectedTemplate to null.
                SelectedTemplate = (SelectedIndexOfTemplate >= 0 && SelectedIndexOfTemplate < SummaryTemplates.Count)
                    ? SummaryTemplates[SelectedIndexOfTemplate]
                    : null;
            }
        }

        /// <summary>
        /// This can also be set directly by OnTemplateApplied, in which case
        /// SelectedIndexOfTemplate keeps its old value.
        /// </summary>
        public TemplateOptionModel SelectedTemplate
        {
            get => _selectedTemplate;
            set => this.RaiseAndSetIfChanged(ref _selectedTemplate, value);
        }

        public int SelectedIndexOfLanguage
        {
            get => _selectedIndexOfLanguage;
            set
            {
                this.RaiseAndSetIfChanged(ref _selectedIndexOfLanguage, value);
                // SelectedLanguage is computed from the index, so its change has to be raised by
                // hand.
                this.RaisePropertyChanged(nameof(SelectedLanguage));
            }
        }

        public LanguageOptionModel SelectedLanguage
        {
            get
            {
                // Covers the -1 from a missing stored language or from IndexOf on an unknown
                // option.
                if (SelectedIndexOfLanguage < 0 || SelectedIndexOfLanguage >= SummaryLanguages.Count)
                {
                    return null;
                }
                return SummaryLanguages[SelectedIndexOfLanguage];
            }
        }

        /// <summary>
        /// Closing waits for the whole submission; on failure the error view has already been shown
        /// before the popup closes.
        /// </summary>
        public async Task GenerateSummaryCommand()
        {
            await SummarizerInvokeAsync();
            Manager.ClickCloseCommand();
        }

        private async Task SummarizerInvokeAsync()
        {
            // Role and purpose ids are always sent as null. The template ids are whichever ones
            // the selected option carries, and both are null when no template is selected.
            var createSummaryRequestModel = new CreateSummaryRequestModel()
            {
                Topic = Topic,
                SummaryRoleId = null,
                SummaryPurposeId = null,
                SummaryCustomTemplateId = SelectedTemplate?.SummaryCustomTemplateId,
                SummaryTemplateId = SelectedTemplate?.SummaryTemplateId,
                Language = SelectedLanguage?.Key,
                GenerateSpeakerDialogue = IsGenerateSummaryByEachParticipants
            };
            var workspaceAlias = _localStorageService.Data.WorkspaceAlias;

            try
            {
                await _valvaTorpiService.CreateSummaryAsync(
                    _meetingId, createSummaryRequestModel, workspaceAlias);
                // The summary tab's timer starts only after the create call returns without
                // throwing.
                _tabSummaryViewModel.CreateSummaryTimer(null);
            }
            catch (RefreshTokenException e)
            {
                SentrySdk.CaptureMessage(e.Message);
                // A failed token refresh ends the session instead of offering a retry.
                await _navigationManager.ForceLogoutAsync();
            }
            catch (Exception e)
            {
                // The serialized request body, meeting id and workspace alias go into the logged
                // exception for diagnosis.
                var body = JsonConvert.SerializeObject(createSummaryRequestModel);
                var msg =
                    $"meeting ID: {_meetingId}, " +
                    $"body: {body}, " +
                    $"workspace alias: {workspaceAlias}";
                var exception = new Exception(msg, e);
                SentrySdk.CaptureException(exception);
                App.Logger.PrintExceptionDetails(exception);

                // Every failure subscribes one more handler to OnRetry, and each retry reruns the
                // whole submission, including this catch path.
                _errorViewManager.OnRetry += async () =>
                {
                    await Task.Delay(1);
                    await SummarizerInvokeAsync();
                };

                _errorViewManager.Show(new AppException(e.Message + ". " + msg,
                    ErrorCode.PageReviewMeetingRequestSummaryFail, e));
            }
        }

        public void ShowTemplateEditorCommand()
        {
            _popupTemplateEditorViewManager.Show(null, true);
            // The handler is attached after Show. Dismiss clears all OnTemplateApplied
            // subscribers, so it lasts only for this editor session.
            _popupTemplateEditorViewManager.OnTemplateApplied += OnTemplateApplied;
        }

        private void OnTemplateApplied(TemplateContent template)
        {
            // IsSelectable false marks an option that came from the editor rather than from the
            // recommendation list.
            var templateOptionModel = new TemplateOptionModel()
            {
                DisplayName = template.Title,
                IsSelectable = false
            };

            // A custom template that is not a favorite is sent by its own id. Any other template
            // with an origin is sent by its origin id. If neither applies, both ids stay null.
            if (template.TemplateType == TemplateType.Custom && !template.IsFavorite)
            {
                templateOptionModel.SummaryCustomTemplateId = template.TemplateId;
            }
            else if (template.OriginId.HasValue)
            {
                templateOptionModel.SummaryTemplateId = template.OriginId.Value;
            }

            SelectedTemplate = templateOptionModel;
        }

        public void SelectTemplateCommand(TemplateOptionModel template)
        {
            // A template that is not in the list gives -1, which clears SelectedTemplate.
            SelectedIndexOfTemplate = SummaryTemplates.IndexOf(template);
        }

        public void SelectLanguageCommand(LanguageOptionModel language)
        {
            SelectedIndexOfLanguage = SummaryLanguages.IndexOf(language);
        }

        public bool IsSummaryTemplatesLoaded
        {
            get => _isSummaryTemplatesLoaded;
            set => this.RaiseAndSetIfChanged(ref _isSummaryTemplatesLoaded, value);
        }

        private async Task FetchSummaryTemplates()
        {
            try
            {
                App.Logger.Info("FetchSummaryTemplates (Recommendations)");
                var recommendations = await _valvaTorpiService.GetSummaryTemplateRecommendationsAsync(
                                        _localStorageService.Data.WorkspaceAlias ?? "");
                // Each recommendation becomes a selectable option that keeps both ids exactly as
                // received.
                SummaryTemplates = new AvaloniaList<TemplateOptionModel>(
                    recommendations.Select(x => new TemplateOptionModel()
                    {
                        SummaryTemplateId = x.SummaryTemplateId,
                        SummaryCustomTemplateId = x.SummaryCustomTemplateId,
                        DisplayName = x.Name,
                        IsSelectable = true
                    }));

                // This runs after SummaryTemplates is replaced, so the range check uses the new
                // list. With an empty list, index 0 is out of range and SelectedTemplate becomes
                // null.
                SelectedIndexOfTemplate = 0;
                IsSummaryTemplatesLoaded = true;
            }
            catch (RefreshTokenException e)
            {
                SentrySdk.CaptureMessage(e.Message);
                // The navigation manager is resolved from the service container here instead of
                // using the injected field.
                await App.ServiceProvider.GetRequiredService<INavigationManager>().ForceLogoutAsync();
            }
            catch (Exception e)
            {
                // Other failures are only logged, leaving the list empty and
                // IsSummaryTemplatesLoaded false.
                SentrySdk.CaptureException(e);
                App.Logger.PrintExceptionDetails(e);
            }
        }
    }
}

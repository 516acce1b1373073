/*
 * Backs the settings tab that lists summary custom templates. It shows a used/total quota line and
 * lets the user open the template editor, check items and delete them. The constructor seeds
 * Templates from the global API cache, so earlier data appears at once. FetchCustomTemplates then
 * loads the quota and the templates for the stored workspace alias, and it replaces the cache and
 * the list only when the serialized data differs. Deleting removes each checked template in turn,
 * then refetches and clears every check box; failures are reported to Sentry and logged, and a
 * token refresh failure during a fetch forces a logout.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Avalonia.Collections;
using AlbeMex.Assets;
using AlbeMex.Models;
using AlbeMex.Models.RequestModels;
using AlbeMex.Models.ResponseModels;
using AlbeMex.Services;
using AlbeMex.Services.ApiService;
using AlbeMex.ViewModels.Overlays;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using ReactiveUI;
using Sentry;

namespace AlbeMex.ViewModels.Pages.Lobby;

public class TabSettingTemplateViewModel : PageViewModelBase
{
    /// <summary>
    /// Wait before the single automatic retry in FetchCustomTemplates.
    /// </summary>
    private const int MillisecondsDelayForRetry = 500;

    private readonly GlobalStateModel _globalState = App.ServiceProvider.GetRequiredService<GlobalStateModel>();
    private readonly OverlayModel _overlayModel = App.ServiceProvider.GetRequiredService<OverlayModel>();
    
    private bool _isCheckedAll;
    private bool _isAnyOptionChecked;
    /// <summary>
    /// Guard that makes FetchCustomTemplates return at once while a fetch is running, so
    /// overlapping calls cannot interleave their updates.
    /// </summary>
    private bool _isFetchingCustomTemplates;
    /// <summary>
    /// Set during the one retry, so a failure inside the retried call is logged and stops there
    /// instead of retrying again.
    /// </summary>
    private bool _isRetryingFetchCustomTemplates;
    private int _totalQuota;
    private int _usedQuota;
    private readonly IValvaTorpiService _valvaTorpiService;
    private readonly ILocalStorageService _localStorageService;
    private string _templateCount = "";
    private AvaloniaList<SummaryCustomTemplateUiModel> _templates = new();

    public TabSettingTemplateViewModel(IValvaTorpiService valvaTorpiService, 
        ILocalStorageService localStorageService)
    {
        _valvaTorpiService = valvaTorpiService;
        _localStorageService = localStorageService;
        
        ClickAddTemplateCommand = ReactiveCommand.Create(AddTemplate);
        ClickDeleteTemplateCommand = ReactiveCommand.Create(DeleteTemplate);

        // Setting both quotas formats TemplateCount right away, so the label has a value
        // (arguments 0 and 0) before the first fetch.
        TotalQuota = 0;
        UsedQuota = 0;
        
        // The cache is null until a fetch has stored data; in that case the list starts empty.
        if (_globalState.ApiCache.CustomTemplates != null)
        {
            Templates = new AvaloniaList<SummaryCustomTemplateUiModel>(
                _globalState.ApiCache.CustomTemplates.Select(m => new SummaryCustomTemplateUiModel(m)));
        }
    }

    public ICommand ClickAddTemplateCommand { get; }
    public ICommand ClickDeleteTemplateCommand { get; }

    public bool IsTemplatesEmpty => Templates.Count == 0;

    public string TemplateCount
    {
        get => _templateCount;
        set => this.RaiseAndSetIfChanged(ref _templateCount, value);
    }

    /// <summary>
    /// Each quota setter rebuilds TemplateCount from both quotas, passing UsedQuota and then
    /// TotalQuota to the resource format; used 3 and total 10 give arguments 3 and 10. A fetch sets
    /// TotalQuota first, so the label briefly pairs the new total with the old used count.
    /// </summary>
    public int TotalQuota
    {
        get => _totalQuota;
        set
        {
            this.RaiseAndSetIfChanged(ref _totalQuota, value);
            this.RaisePropertyChanged(nameof(TemplateCount));
            TemplateCount = string.Format(
                Resources.SettingTemplateCount,
                UsedQuota, TotalQuota);
        }
    }

    public int UsedQuota
    {
        get => _usedQuota;
        set
        {
            this.RaiseAndSetIfChanged(ref _usedQuota, value);
            this.RaisePropertyChanged(nameof(TemplateCount));
            TemplateCount = string.Format(
                Resources.SettingTemplateCount,
                UsedQuota, TotalQuota);
        }
    }

    public bool IsAnyOptionChecked
    {
        get => _isAnyOptionChecked;
        set => this.RaiseAndSetIfChanged(ref _isAnyOptionChecked, value);
    }

    /// <summary>
    /// Checking or unchecking all pushes the value into every listed template and mirrors it into
    /// IsAnyOptionChecked.
    /// </summary>
    public bool IsCheckedAll
    {
        get => _isCheckedAll;
        set
        {
            this.RaiseAndSetIfChanged(ref _isCheckedAll, value);

            foreach (var s in Templates)
            {
                s.IsChecked = value;
            }

            IsAnyOptionChecked = value;
        }
    }

    /// <summary>
    /// Replacing the list also raises IsTemplatesEmpty, because that property is computed from
    /// Templates.Count and has no field of its own.
    /// </summary>
    public AvaloniaList<SummaryCustomTemplateUiModel> Templates
    {
        get => _templates;
        set
        {
            this.RaiseAndSetIfChanged(ref _templates, value);
            this.RaisePropertyChanged(nameof(IsTemplatesEmpty));
            this.RaisePropertyChanged(nameof(TemplateCount));
        }
    }

    private void AddTemplate()
    {
        _overlayModel.PopupTemplateEditorViewManager.Show(null, false);
    }

    /// <summary>
    /// Runs as async void from the command, so nothing awaits it and its own catch is where
    /// failures end. Templates without an Id are skipped and the rest are deleted one at a time. A
    /// failure stops the loop, leaving the remaining checked items and skipping the refetch.
    /// </summary>
    private async void DeleteTemplate()
    {
        var checkedTemplates = Templates.Where(x => x.IsChecked).ToList();

        if (!checkedTemplates.Any()) return;

        try
        {
            foreach (var template in checkedTemplates)
            {
                if (template.Id.HasValue)
                {
                    await _valvaTorpiService
                        .DeleteSummaryCustomTemplateAsync(template.Id.Value, _localStorageService.Data.WorkspaceAlias ?? "");
                }
            }

            // Refetch so the list and quota reflect the deletions, then clear every check box and
            // IsAnyOptionChecked.
            await FetchCustomTemplates();
            IsCheckedAll = false;
        }
        catch (Exception exception)
        {
            SentrySdk.CaptureException(exception);
            App.Logger.PrintExceptionDetails(exception);
        }
    }
    
    public void OnClickListItemBody(int templateId)
    {
        _overlayModel.PopupTemplateEditorViewManager.Show(templateId, false);
    }
    
    /// <summary>
    /// Recomputed by scanning the whole list, so it is true when at least one template is checked.
    /// </summary>
    public void OnClickListItemCheckBox()
    {
        IsAnyOptionChecked = Templates.Any(p => p.IsChecked);
    }
    
    /// <summary>
    /// A call made while another is running returns at once without waiting for that fetch to
    /// finish.
    /// </summary>
    public async Task FetchCustomTemplates()
    {
        if (_isFetchingCustomTemplates)
        {
            return;
        }
        
        try
        {
            App.Logger.Info("FetchCustomTemplates");
            _isFetchingCustomTemplates = true;
            
            // A null quota response counts as zero for both values; a null workspace alias is sent
            // as an empty string.
            var quotaModel = await _valvaTorpiService.GetSummaryTemplateQuotaAsync(_localStorageService.Data.WorkspaceAlias ?? "");
            TotalQuota = quotaModel?.TotalSummaryTemplateQuotaCount ?? 0;
            UsedQuota = quotaModel?.UsedSummaryTemplateQuotaCount ?? 0;

            var data = new AvaloniaList<SummaryCustomTemplateModel>(
                await _valvaTorpiService.GetSummaryCustomTemplatesAsync(
                    new SummaryCustomTemplatesRequestModel
                    {
                        IsIncludedFavorite = false
                    }, _localStorageService.Data.WorkspaceAlias ?? ""));

            // When nothing changed, the list is left as it is, which keeps its check states; this
            // return still runs the finally block.
            if (IsSameTemplates(_globalState.ApiCache.CustomTemplates, data))
            {
                return;
            }
            _globalState.ApiCache.CustomTemplates = data;
            // Wrapping creates fresh UI models, so any previous check state is dropped.
            Templates = new AvaloniaList<SummaryCustomTemplateUiModel>(
                data.Select(m => new SummaryCustomTemplateUiModel(m)));
        }
        catch (RefreshTokenException exception)
        {
            SentrySdk.CaptureMessage(exception.Message);
            await  App.ServiceProvider.GetRequiredService<INavigationManager>().ForceLogoutAsync();
        }
        catch (Exception exception)
        {
            SentrySdk.CaptureException(exception);
            App.Logger.PrintExceptionDetails(exception);
            // Single retry: set the flag, wait 500 ms, and clear the fetching guard so the
            // recursive call is not rejected, then call again. If that call also fails, it logs
            // the error and skips retrying because the flag is still set.
            if (!_isRetryingFetchCustomTemplates)
            {
                _isRetryingFetchCustomTemplates = true;
                await Task.Delay(MillisecondsDelayForRetry);
                _isFetchingCustomTemplates = false;
                await FetchCustomTemplates();
                _isRetryingFetchCustomTemplates = false;
            }
        }
        finally
        {
            _isFetchingCustomTemplates = false;
        }
    }
    
    /// <summary>
    /// Compares the lists by their Newtonsoft JSON serialization, so they are equal only when every
    /// serialized field matches in the same order. A null old list always counts as different,
    /// which makes the first fetch populate the cache.
    /// </summary>
    private static bool IsSameTemplates(
        AvaloniaList<SummaryCustomTemplateModel>? oldTemplates,
        AvaloniaList<SummaryCustomTemplateModel>? newTemplates)
    {
        if (oldTemplates == null) return false;
        var oldTemplatesJson = JsonConvert.SerializeObject(oldTemplates);
        var newTemplatesJson = JsonConvert.SerializeObject(newTemplates);
        return oldTemplatesJson == newTemplatesJson;
    }
}

/*
 * Backs a lobby tab that lists meetings, filters them by search text, tracks check-box selection,
 * and deletes or retries the checked meetings through confirmation popups. UpdateMeetings replaces
 * the list and reapplies the current search, and each SearchText change recomputes every item's
 * IsVisible along with the empty and list flags. Deletion and retry add handlers to the shared
 * popup manager's events, call the remote service once per meeting, and log each failure.
 * Afterwards, deletion rebuilds the list locally while retry asks the parent to refresh it. Items
 * are numbered by position, and ClickMeetingCommand uses that number to look them up in Meetings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Avalonia.Collections;
using AlbeMex.Models;
using AlbeMex.Models.RequestModels;
using AlbeMex.Models.ResponseModels;
using AlbeMex.Services;
using AlbeMex.Services.ApiService;
using AlbeMex.ViewModels.Overlays;
using ReactiveUI;
using Sentry;

namespace AlbeMex.ViewModels.Pages.Lobby;

public class TabMeetingListViewModel : PageViewModelBase
{
    private bool _isMeetingsSearchEmpty;
    private bool _shouldShowList;
    private bool _isAnyOptionChecked;
    private bool _isCheckedAll;
    private AvaloniaList<MeetingContentModel> _meetings = [];
    private bool _isEnabledRecord = true;
    private string _searchText = string.Empty;

    public TabMeetingListViewModel(
        IValvaTorpiService valvaTorpiService,
        PageLobbyViewModel parentModel,
        INavigationManager navigationManager,
        ILocalStorageService localStorageService,
        GlobalStateModel globalState,
        PopupViewManager popupViewManager,
        PopupFilterMeetingsViewManager popupFilterMeetingsViewManager,
        AppConfigModel appConfig
    )
    {
        ParentModel = parentModel;
        // The commands capture the constructor's services in closures, because the class keeps no
        // fields for them.
        RetryCommand = ReactiveCommand.Create(() =>
            ShowRetryMeetingsPopup(popupViewManager, localStorageService, valvaTorpiService, navigationManager,
                appConfig));
        FilterCommand = ReactiveCommand.Create(() => popupFilterMeetingsViewManager.Show(Meetings));
        ClickAddMeetingCommand = ReactiveCommand.Create(navigationManager.NavigateRecordPage);
        ClickDeleteCommand = ReactiveCommand.Create(() =>
            DeleteCheckedMeeting(popupViewManager, localStorageService, valvaTorpiService,
                navigationManager));

        // The index is used directly as a position in Meetings, so the index stored on each item
        // has to stay equal to its position.
        ClickMeetingCommand = ReactiveCommand.Create((int index) =>
            navigationManager.NavigateReviewMeetingPage(Meetings[index]));
        // When Workspace is null, string.Format puts an empty string in place of the workspace
        // name.
        GreetingText = string.Format(Assets.Resources.LobbyGreeting,
            globalState.Workspace?.WorkspaceName, globalState.Nickname);
    }

    public PageLobbyViewModel ParentModel { get; }
    public ICommand RetryCommand { get; }
    public ICommand FilterCommand { get; }
    public ICommand ClickAddMeetingCommand { get; }
    public ICommand ClickDeleteCommand { get; }
    public ICommand ClickMeetingCommand { get; }
    public string GreetingText { get; }

    /// <summary>
    /// This value is computed and has no backing field, so the Meetings setter raises its change
    /// notification.
    /// </summary>
    public bool IsMeetingsEmpty
    {
        get => Meetings.Count == 0;
    }

    public bool IsMeetingsSearchEmpty
    {
        get => _isMeetingsSearchEmpty;
        set => this.RaiseAndSetIfChanged(ref _isMeetingsSearchEmpty, value);
    }

    public bool ShouldShowList
    {
        get => _shouldShowList;
        set => this.RaiseAndSetIfChanged(ref _shouldShowList, value);
    }

    public bool IsEnabledRecord
    {
        get => _isEnabledRecord;
        set => this.RaiseAndSetIfChanged(ref _isEnabledRecord, value);
    }

    public bool IsAnyOptionChecked
    {
        get => _isAnyOptionChecked;
        set => this.RaiseAndSetIfChanged(ref _isAnyOptionChecked, value);
    }

    public bool IsCheckedAll
    {
        get => _isCheckedAll;
        set
        {
            this.RaiseAndSetIfChanged(ref _isCheckedAll, value);
            // Checking all selects only items that match the current search, while unchecking
            // clears every item. The loop runs even when the value is unchanged.
            foreach (var p in Meetings) p.IsChecked = value && p.IsVisible;
            IsAnyOptionChecked = Meetings.Any(p => p.IsChecked);
        }
    }

    public AvaloniaList<MeetingContentModel> Meetings
    {
        get => _meetings;
        set
        {
            this.RaiseAndSetIfChanged(ref _meetings, value);
            // IsMeetingsEmpty depends on the list, so it has to be re-announced whenever the list
            // is replaced.
            this.RaisePropertyChanged(nameof(IsMeetingsEmpty));
        }
    }

    public string SearchText
    {
        get => _searchText;
        set
        {
            this.RaiseAndSetIfChanged(ref _searchText, value);
            // The filter is reapplied on every change to the text.
            UpdateIsVisibleOfMeetings(value);
        }
    }

    private void UpdateIsVisibleOfMeetings(string searchText)
    {
        // Matching is a lowercase substring test, so "Sync" matches "Weekly sync". An empty search
        // makes every item visible.
        var lowerCaseListName = searchText.ToLower();
        foreach (var meeting in Meetings)
        {
            var isMatching = string.IsNullOrEmpty(searchText) || meeting.Name.ToLower().Contains(lowerCaseListName);
            // IsVisible is written only when it differs from the computed match.
            if (meeting.IsVisible != isMatching) meeting.IsVisible = isMatching;
        }

        // With 3 meetings and no match, IsMeetingsSearchEmpty is true and ShouldShowList is false.
        // With 0 meetings, both are false, and IsMeetingsEmpty carries that state instead.
        IsMeetingsSearchEmpty = !IsMeetingsEmpty && Meetings.All(meeting => !meeting.IsVisible);
        ShouldShowList = !IsMeetingsEmpty && !IsMeetingsSearchEmpty;
    }

    public void UpdateMeetings(IEnumerable<MeetingModel> meetings)
    {
        // Each model is converted with its position as its index, and the current search is then
        // reapplied to the new items.
        Meetings = new AvaloniaList<MeetingContentModel>(meetings.Select((x, i) => x.ToMeetingContentModel(i)));
        UpdateIsVisibleOfMeetings(SearchText);
    }

    private void DeleteCheckedMeeting(PopupViewManager popupViewManager, ILocalStorageService localStorageService,
        IValvaTorpiService valvaTorpiService, INavigationManager navigationManager)
    {
        // The checked items are copied to a list at click time, so the set sent for deletion is
        // fixed before the popup is shown.
        var checkedMeetings = Meetings.Where(x => x.IsChecked).ToList();
        var count = checkedMeetings.Count;
        var isSingleDelete = count == 1;
        // The handlers are added to the shared popup manager before Show is called.
        popupViewManager.OnConfirm += async () =>
        {
            try
            {
                await DeleteMeetingsAsync(checkedMeetings, localStorageService, valvaTorpiService,
                    navigationManager);
            }
            catch (AppException exception)
            {
                App.Logger.PrintExceptionDetails(exception);
                popupViewManager.Show(new PopupProperty
                {
                    Description = $"message: {exception.Message}\ncode: {exception.Code}",
                    IsVisibleCancelButton = false,
                    Title = Assets.Resources.ErrorTitleDeleteMeeting,
                });
            }

            // Meetings that failed to delete were unchecked in DeleteMeetingsAsync and so survive
            // here. For example, if items 0 to 3 exist and items 1 and 2 are deleted, the
            // survivors are renumbered 0 and 1.
            var meetingsExcludedChecked = Meetings.Where(x => !x.IsChecked).ToList();
            for (var i = 0; i < meetingsExcludedChecked.Count; i++)
                meetingsExcludedChecked[i].Index = i;
            Meetings = new AvaloniaList<MeetingContentModel>(meetingsExcludedChecked);
            // Resetting IsCheckedAll also recomputes IsAnyOptionChecked.
            IsCheckedAll = false;
        };
        popupViewManager.OnCancel += () => { IsCheckedAll = false; };
        // With 3 items selected, the title is the multiple-delete text formatted with 3.
        popupViewManager.Show(new PopupProperty
        {
            ConfirmButtonTitle = Assets.Resources.CommonDelete,
            Description =
                isSingleDelete
                    ? Assets.Resources.PopupDeleteSingleMeetingDescription
                    : Assets.Resources.PopupDeleteMultipleMeetingsDescription,
            Title = isSingleDelete
                ? Assets.Resources.PopupDeleteSingleMeetingTitle
                : string.Format(Assets.Resources.PopupDeleteMultipleMeetingsTitle, count),
        });
    }

    /// <summary>
    /// Meetings are deleted one at a time in sequence, and a failure does not stop the rest. Once
    /// all have been attempted, one AppException lists the names of every meeting that failed.
    /// </summary>
    private static async Task DeleteMeetingsAsync(
        IEnumerable<MeetingContentModel> meetings,
        ILocalStorageService localStorageService,
        IValvaTorpiService valvaTorpiService,
        INavigationManager navigationManager)
    {
        var workspaceAlias = localStorageService.Data.WorkspaceAlias;
        var failToDeleteMeetingNames = new List<string>();
        foreach (var meeting in meetings)
            try
            {
                await valvaTorpiService.DeleteMeetingAsync(meeting.Id, workspaceAlias);
            }
            catch (RefreshTokenException exception)
            {
                // A refresh-token failure forces a logout, but the loop then moves on to the
                // remaining meetings.
                SentrySdk.CaptureMessage(exception.Message, SentryLevel.Info);
                await navigationManager.ForceLogoutAsync();
            }
            catch (Exception exception)
            {
                var fullException = new Exception($"meeting ID: {meeting.Id}, workspace alias: {workspaceAlias}",
                    exception);
                SentrySdk.CaptureException(fullException);
                App.Logger.PrintExceptionDetails(fullException);
                // Unchecking a failed meeting keeps it in the list, because the caller removes
                // only items that are still checked.
                meeting.IsChecked = false;
                failToDeleteMeetingNames.Add(meeting.Name);
            }

        if (failToDeleteMeetingNames.Count > 0)
            throw new AppException(
                string.Format(Assets.Resources.ErrorSubtitleDeleteMeeting, string.Join(", ", failToDeleteMeetingNames)),
                ErrorCode.PageLobbyDeleteMeetingsFail);
    }

    public void OnClickListItemCheckBox()
    {
        // The view calls this when an item's check box is toggled, so that the selection flag
        // stays in step with the items.
        IsAnyOptionChecked = Meetings.Any(p => p.IsChecked);
    }

    private void ShowRetryMeetingsPopup(PopupViewManager popupViewManager, ILocalStorageService localStorageService,
        IValvaTorpiService valvaTorpiService, INavigationManager navigationManager, AppConfigModel appConfig)
    {
        // The query is lazy. It is evaluated again each time the popup's predicate runs and when
        // the confirm handler enumerates it, so it reflects the check state at those moments.
        var checkedFailedMeetings = Meetings.Where(x => x != null && x.IsChecked && x.Status == Status.Failed);
        popupViewManager.Show(new PopupProperty
        {
            ConfirmButtonTitle = Assets.Resources.CommonContinueRetry,
            Description = Assets.Resources.PopupRetryDescription,
            Title = Assets.Resources.PopupRetryTitle
        }, () => checkedFailedMeetings.Any());
        // Unlike deletion, the confirm handler is added after Show is called.
        popupViewManager.OnConfirm += async () =>
        {
            foreach (var checkedFailedMeetingId in checkedFailedMeetings.Select(x => x.Id))
            {
                var workspaceAlias = localStorageService.Data.WorkspaceAlias;
                try
                {
                    // Every language key in the configured batch ASR options is sent as a source
                    // language.
                    await valvaTorpiService.CreateTranscriptAsync(checkedFailedMeetingId,
                        new CreateTranscriptRequestModel
                        {
                            SourceLanguages = appConfig.BatchAsrLanguageOptions.Select(x => x.Key).ToList()
                        }, workspaceAlias);
                }
                catch (RefreshTokenException exception)
                {
                    SentrySdk.CaptureMessage(exception.Message, SentryLevel.Info);
                    await navigationManager.ForceLogoutAsync();
                }
                catch (Exception exception)
                {
                    // Any other failure is only logged and reported, so the user sees no error for
                    // a retry that failed.
                    var fullException =
                        new Exception($"meeting ID: {checkedFailedMeetingId}, workspace alias: {workspaceAlias}",
                            exception);
                    SentrySdk.CaptureException(fullException);
                    App.Logger.PrintExceptionDetails(fullException);
                }
            }

            // The list is not edited locally here. The parent reloads it, and the selection flag
            // is cleared.
            ParentModel.RefreshMeetings();
            IsAnyOptionChecked = false;
        };
    }
}

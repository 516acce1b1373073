/*
 * Backs the lobby home tab. It exposes commands to start a recording, jump to the parent lobby's
 * Invoice tab and open the banner link. It also swaps the meeting-card child view model as meeting
 * data arrives through UpdateMeetings.
 */
using AlbeMex.Models.ResponseModels;
using AlbeMex.Services;
using AlbeMex.Utils;
using ReactiveUI;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;


namespace AlbeMex.ViewModels.Pages.Lobby;

public class TabHomeViewModel : PageViewModelBase
{
    private readonly INavigationManager _navigationManager;
    private readonly IProcessHelper _processHelper;

    private ViewModelBase _meetingCardsViewModel;
    private bool _isEnabledRecord = true;

    public TabHomeViewModel(
        PageLobbyViewModel parentModel,
        IProcessHelper processHelper,
        INavigationManager navigationManager)
    {
        _processHelper = processHelper;
        _navigationManager = navigationManager;

        ParentModel = parentModel;
        // The home tab starts on the no-record card until UpdateMeetings is called.
        MeetingCardsViewModel = new TabHomeMeetingCardsNoRecordTypeViewModel(this, processHelper);
        ClickStartRecordCommand = ReactiveCommand.Create(navigationManager.NavigateRecordPage);
        ClickStartRedeemCommand = ReactiveCommand.Create(
            () =>
            {
                // Redeem sets the parent's tab directly; the returned tab is only the command's
                // output.
                parentModel.CurrentTab = LobbyContentTab.Invoice;
                return LobbyContentTab.Invoice;
            });
        ClickBannerCommand = ReactiveCommand.Create(() =>
        {
            processHelper.OpenLink(App.AppSettings.BannerLink);
        });
    }

    public PageLobbyViewModel ParentModel { get; }

    public ViewModelBase MeetingCardsViewModel
    {
        get => _meetingCardsViewModel;
        set => this.RaiseAndSetIfChanged(ref _meetingCardsViewModel, value);
    }

    public bool IsEnabledRecord
    {
        get => _isEnabledRecord;
        set => this.RaiseAndSetIfChanged(ref _isEnabledRecord, value);
    }

    public ICommand ClickStartRecordCommand { get; }

    public ICommand ClickStartRedeemCommand { get; }

    public ICommand ClickBannerCommand { get; }

    public void UpdateMeetings(IEnumerable<MeetingModel> meetings)
    {
        // Example: three meetings show the first two and ignore the third, while one meeting
        // leaves SecondMeeting null. Each call builds a new card view model rather than updating
        // the old one.
        if (!meetings.Any())
        {
            MeetingCardsViewModel = new TabHomeMeetingCardsNoRecordTypeViewModel(this, _processHelper);
            return;
        }

        MeetingCardsViewModel = new TabHomeMeetingCardsRecentlyTypeViewModel(this, _navigationManager)
        {
            FirstMeeting = meetings.First(),
            SecondMeeting = meetings.ElementAtOrDefault(1)
        };
    }
}

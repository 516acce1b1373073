/*
 * Card shown on the home tab when meetings exist, holding up to two of them. Each click handler
 * logs the click and opens the review page for its meeting.
 */
using AlbeMex.Models.ResponseModels;
using AlbeMex.Services;
using ReactiveUI;


namespace AlbeMex.ViewModels.Pages.Lobby;

public class TabHomeMeetingCardsRecentlyTypeViewModel : ViewModelBase
{
    private INavigationManager _navigationManager;
    private MeetingModel? _firstMeeting;
    private MeetingModel? _secondMeeting;

    public TabHomeMeetingCardsRecentlyTypeViewModel(
        TabHomeViewModel tabHome,
        INavigationManager navigationManager)
    {
        _navigationManager = navigationManager;
        TabHome = tabHome;
    }

    public TabHomeViewModel TabHome { get; }

    public MeetingModel? FirstMeeting
    {
        get => _firstMeeting;
        set => this.RaiseAndSetIfChanged(ref _firstMeeting, value);
    }

    public MeetingModel? SecondMeeting
    {
        get => _secondMeeting;
        set => this.RaiseAndSetIfChanged(ref _secondMeeting, value);
    }

    public void OnClickFirstItem()
    {
        App.Logger.Info(nameof(OnClickFirstItem));
        // Does nothing when the slot is empty. SecondMeeting is empty when only one meeting was
        // given.
        if (FirstMeeting != null)
            _navigationManager.NavigateReviewMeetingPage(FirstMeeting);
    }

    public void OnClickSecondItem()
    {
        App.Logger.Info(nameof(OnClickSecondItem));
        // Same null guard as the first item, for the second slot.
        if (SecondMeeting != null)
            _navigationManager.NavigateReviewMeetingPage(SecondMeeting);
    }
}

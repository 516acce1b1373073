namespace AlbeMex.ViewModels.Pages.ReviewMeeting;

/// <summary>
/// Identifies the content tabs shown on the review meeting page.
/// </summary>
public enum ReviewMeetingContentTab
{
    Speech,
    Summary,
    Translation,
}

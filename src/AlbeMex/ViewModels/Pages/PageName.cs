using System.ComponentModel;

namespace AlbeMex.ViewModels.Pages;

/// <summary>
/// The pages of the app; the description is the path of a received URL that opens the page.
/// </summary>
public enum PageName
{
    [Description("/intro")]
    Intro,

    [Description("/launch")]
    Launch,

    [Description("/login")]
    Login,

    [Description("/lobby")]
    Lobby,

    [Description("/record")]
    Record,

    /// <summary>
    /// Multi-word pages use hyphenated paths, so ReviewMeeting is reached by /review-meeting.
    /// </summary>
    [Description("/review-meeting")]
    ReviewMeeting,

    [Description("/select-workspace")]
    SelectWorkspace,
}

namespace AlbeMex.ViewModels.Pages.ReviewMeeting;

/// <summary>
/// Translation lifecycle shown on the tab. Failed also results from request errors.
/// </summary>
public enum TranslationStatus
{
    PendingTranslation,
    Translating,
    Finished,
    Failed,
}

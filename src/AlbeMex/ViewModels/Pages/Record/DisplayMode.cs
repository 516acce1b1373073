namespace AlbeMex.ViewModels.Pages.Record;

public enum DisplayMode
{
    Normal,
    FullScreen,
    Minimize,
    /// <summary>
    /// Offered only in bilingual mode; see AvailableDisplayModes.
    /// </summary>
    Mirror,
}

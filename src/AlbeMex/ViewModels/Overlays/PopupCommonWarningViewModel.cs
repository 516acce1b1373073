/*
 * Binds one warning popup's texts to its manager, whose commands the view uses for the confirm and
 * background clicks.
 */
namespace AlbeMex.ViewModels.Overlays;

public class PopupCommonWarningViewModel : ViewModelBase
{
    public PopupCommonWarningViewModel(
        PopupCommonWarningViewManager manager,
        PopupCommonWarningProperty property
    )
    {
        Manager = manager;
        Props = property;
    }

    public PopupCommonWarningViewManager Manager { get; }
    public PopupCommonWarningProperty Props { get; }
}

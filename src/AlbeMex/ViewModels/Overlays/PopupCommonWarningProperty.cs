/*
 * Init-only texts for the common warning popup, with placeholder defaults and the shared confirm
 * label.
 */
using AlbeMex.Assets;

namespace AlbeMex.ViewModels.Overlays;

public class PopupCommonWarningProperty
{
    public string Title { get; init; } = "Title";
    public string Description { get; init; } = "Description";
    public string ConfirmButtonTitle { get; init; } = Resources.CommonConfirm;
}

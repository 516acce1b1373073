/*
 * Settings for a generic popup: title, description, button captions from shared resources, an
 * optional link, and flags for cancel visibility, closing and confirm stretching. Only Title,
 * Description and IsVisibleCancelButton stay settable after initialization.
 */
using AlbeMex.Assets;

namespace AlbeMex.ViewModels.Overlays;

public class PopupProperty
{
    #region properties

    public string Title { get; set; } = "Title";

    public string Description { get; set; } = "Description";

    public string CancelButtonTitle { get; init; } = Resources.CommonCancel;

    public string ConfirmButtonTitle { get; init; } = Resources.CommonConfirm;

    public LinkText LinkText { get; init; }

    public bool IsVisibleCancelButton { get; set; } = true;

    public bool IsClosable { get; init; } = true;

    public bool IsClosableWhenWindowHidden { get; init; }

    public bool HorizontalStretchConfirmButton { get; init; }

    #endregion properties
}

namespace AlbeMex.ViewModels.Overlays;

/// <summary>
/// Takes no arguments and returns nothing; any state comes from the captured closure.
/// </summary>
public delegate void PopupCommonWarningConfirmDelegate();

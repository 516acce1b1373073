/*
 * Holds the error shown by the error overlay and a back-reference to its manager, so the view can
 * bind retry and restart actions.
 */
using AlbeMex.Models;
using ReactiveUI;

namespace AlbeMex.ViewModels.Overlays;

public class ErrorViewModel : ViewModelBase
{
    private AppException _error;

    public ErrorViewModel(ErrorViewManager manager)
    {
        Manager = manager;
    }

    public AppException Error
    {
        get => _error;
        set => this.RaiseAndSetIfChanged(ref _error, value);
    }

    public ErrorViewManager Manager { get; }
}

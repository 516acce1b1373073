/*
 * Holds the message text shown on the loading overlay, empty by default.
 */
using ReactiveUI;

namespace AlbeMex.ViewModels.Overlays;

public class LoadingViewModel : ViewModelBase
{
    private string _message = "";
    public string Message
    {
        get => _message;
        set => this.RaiseAndSetIfChanged(ref _message, value);
    }
}

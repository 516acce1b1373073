/*
 * Wraps a language option model for binding, exposing its display name and key and adding a
 * change-notifying enabled flag that starts as true.
 */
using AlbeMex.Models;
using System.Windows.Input;
using ReactiveUI;

namespace AlbeMex.ViewModels.Overlays;

public class LanguageOptionViewModel : ReactiveObject
{
    public LanguageOptionModel Model { get; }
    public string DisplayName => Model.DisplayName;
    public string Key => Model.Key;
    public bool IsEnabled
    {
        get => _isEnabled;
        set => this.RaiseAndSetIfChanged(ref _isEnabled, value);
    }
    private bool _isEnabled = true;

    public LanguageOptionViewModel(LanguageOptionModel model)
    {
        Model = model;
    }
}

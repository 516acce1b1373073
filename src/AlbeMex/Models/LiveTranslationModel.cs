/*
 * Bindable live-translation settings. IsEnabled and IsToggleEnabled raise PropertyChanged on every
 * assignment, even when the value does not change.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AlbeMex.Models;

public class LiveTranslationModel: INotifyPropertyChanged
{
    private bool _isEnabled;
    private bool _isToggleEnabled;
    
    public bool IsEnabled
    {
        get => _isEnabled;
        set
        {
            _isEnabled = value;
            OnPropertyChanged(nameof(IsEnabled));
        }
    }
    
    public bool IsToggleEnabled
    {
        get => _isToggleEnabled;
        set
        {
            _isToggleEnabled = value;
            OnPropertyChanged(nameof(IsToggleEnabled));
        }
    }
    
    /// <summary>
    /// A plain auto-property that raises no change notification, so bound views do not refresh when
    /// it is reassigned.
    /// </summary>
    public string TargetLanguage { get; set; } = "zh-TW"; 
    
    private void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    
    public event PropertyChangedEventHandler? PropertyChanged;
}

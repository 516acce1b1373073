/*
 * A speaker entry for editing and merging. Editing, IsMergeTarget and IsChecked raise
 * PropertyChanged on each assignment.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AlbeMex.Models;

public class SpeakerModel : ISpeakerModel,INotifyPropertyChanged
{
    private bool _editing;
    private bool _isMergeTarget;
    private bool _isChecked;
    
    /// <summary>
    /// Unlike the members of the same names in SentenceModel, SpeakerId and SpeakerIndex here are
    /// plain auto-properties that notify nothing. SpeakerIndex defaults to 0, not -1.
    /// </summary>
    public string SpeakerId { get; set; } = string.Empty;
    public int SpeakerIndex { get; set; }
    public  bool Editing {
        get => _editing;
        set
        {
            _editing = value;
            OnPropertyChanged(nameof(Editing));
        }
    }
    
    public  bool IsMergeTarget {
        get => _isMergeTarget;
        set
        {
            _isMergeTarget = value;
            OnPropertyChanged(nameof(IsMergeTarget));
        }
    }
    
    public  bool IsChecked {
        get => _isChecked;
        set
        {
            _isChecked = value;
            OnPropertyChanged(nameof(IsChecked));
        }
    }
    private void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    
    public event PropertyChangedEventHandler? PropertyChanged;
}

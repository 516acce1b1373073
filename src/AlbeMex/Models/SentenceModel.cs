/*
 * One transcript sentence: its speaker, recognized text, translation, languages, timing and
 * several UI flags. Most properties raise PropertyChanged on every assignment, even when the value
 * does not change. Index, StartTime, EndTime and IsWaitingForTranslationResponse are plain
 * properties and notify nothing. Clone produces a new instance with the values copied and no event
 * subscribers.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AlbeMex.Models;

public class SentenceModel : ISpeakerModel, INotifyPropertyChanged
{
    /// <summary>
    /// Stays -1 until it is assigned, as SpeakerIndex does.
    /// </summary>
    public int Index { get; set; } = -1;
    
    private int _speakerIndex = -1;
    
    public string SpeakerId
    {
        get => _speakerId;
        set
        {
            _speakerId = value;
            OnPropertyChanged(nameof(SpeakerId));
        }
    }
    
    public int SpeakerIndex
    {
        get => _speakerIndex;
        set
        {
            _speakerIndex = value;
            OnPropertyChanged(nameof(SpeakerIndex));
        }
    }
    
    private string _speakerId = string.Empty;
    
    private string _textSpeech = string.Empty;
    private string _textTranslation = string.Empty;
    private string _language = string.Empty;
    
    private string _targetLanguage = string.Empty;

    /// <summary>
    /// Setting TextSpeech does not change TextTranslation or IsTranslationSuccess, so keeping the
    /// three consistent is left to the caller.
    /// </summary>
    public string TextSpeech
    {
        get => _textSpeech;
        set
        {
            _textSpeech = value;
            OnPropertyChanged(nameof(TextSpeech));
        }
    }
    
    public string TextTranslation
    {
        get => _textTranslation;
        set
        {
            _textTranslation =  value;
            OnPropertyChanged(nameof(TextTranslation));
        }
    }
    
    public string Language
    {
        get => _language;
        set
        {
            _language = value;
            OnPropertyChanged(nameof(Language));
        }
    }
    public string TargetLanguage
    {
        get => _targetLanguage;
        set
        {
            _targetLanguage = value;
            OnPropertyChanged(nameof(TargetLanguage));
        }
    }
    
    public float StartTime { get; set; }
    public float EndTime { get; set; }
    
    private bool _isFocus;
    
    public bool IsFocus
    {
        get => _isFocus;
        set
        {
            _isFocus = value;
            OnPropertyChanged(nameof(IsFocus));
        }
    }

    private bool _isTranslationSuccess;
    
    public bool IsTranslationSuccess
    {
        get => _isTranslationSuccess;
        set
        {
            _isTranslationSuccess = value;
            OnPropertyChanged(nameof(IsTranslationSuccess));
        }
    }
    
    private bool _isEditing;
    
    public bool IsEditing
    {
        get => _isEditing;
        set
        {
            _isEditing = value;
            OnPropertyChanged(nameof(IsEditing));
        }
    }

    private bool _isLatestSentence;
    
    public bool IsLatestSentence
    {
        get => _isLatestSentence;
        set
        {
            _isLatestSentence = value;
            OnPropertyChanged(nameof(IsLatestSentence));
        }
    }
    
    /// <summary>
    /// Unlike the other flags, this one raises no PropertyChanged, so changing it does not update
    /// bound views.
    /// </summary>
    public bool IsWaitingForTranslationResponse { get; set; }

    private void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    
    public event PropertyChangedEventHandler? PropertyChanged;
    
    /// <summary>
    /// Builds the copy with an object initializer, so each setter fires on the new instance, which
    /// has no handlers yet. IsEditing is not copied, so every clone starts with IsEditing false.
    /// All copied values are value types or immutable strings, so changing the clone never affects
    /// the original.
    /// </summary>
    public SentenceModel Clone()
    {
        return new SentenceModel
        {
            Index = Index,
            SpeakerId = SpeakerId,
            SpeakerIndex = SpeakerIndex,
            TextSpeech = TextSpeech,
            TextTranslation = TextTranslation,
            Language = Language,
            TargetLanguage = TargetLanguage,
            StartTime = StartTime,
            EndTime = EndTime,
            IsFocus = IsFocus,
            IsTranslationSuccess = IsTranslationSuccess,
            IsLatestSentence = IsLatestSentence,
            IsWaitingForTranslationResponse = IsWaitingForTranslationResponse
        };
    }
}

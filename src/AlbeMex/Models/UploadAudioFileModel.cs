/*
 * One audio file queued for upload: its path, name, duration, size, editable topic, upload status
 * and validation status. InvalidStatusText turns the validation status into a message and fills in
 * the quota amount and unit from QuotaTimeValue. SourceLanguages starts as every batch recognition
 * key. It narrows to a single key when SelectedIndexOfLanguage selects a language that the batch
 * list supports. Each instance starts with a new CancellationTokenSource.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using AlbeMex.Assets;
using AlbeMex.ViewModels.Overlays;
using Microsoft.Extensions.DependencyInjection;

namespace AlbeMex.Models;

public class UploadAudioFileModel : INotifyPropertyChanged
{
    /// <summary>
    /// Computed on each read, and changing Status raises no notification for it. A status without a
    /// case, including the default one, gives an empty string.
    /// </summary>
    public string InvalidStatusText =>
        Status switch
        {
            UploadFileInvalidStatus.NotSupportedExtension => Assets.Resources.NotSupportedExtension,
            UploadFileInvalidStatus.ExceedLimitOfFileSize => Assets.Resources.ExceedLimitOfFileSize,
            UploadFileInvalidStatus.ExceedAvailableSeconds =>
                string.Format(Assets.Resources.ExceedAvailableSeconds, QuotaTimeValue.Value, QuotaTimeValue.Unit),
            _ => string.Empty
        };

    private string _meetingTopic = string.Empty;

    public string MeetingTopic
    {
        get => _meetingTopic;
        set
        {
            _meetingTopic = value;
            OnPropertyChanged(nameof(MeetingTopic));
        }
    }

    public UploadFileInvalidStatus Status { get; set; }
    public string FilePath { get; set; } = string.Empty;
    public string FileName { get; set; } = string.Empty;
    public double Duration { get; set; }
    public TimeValue QuotaTimeValue = new();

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

    private int _selectedIndexOfLanguage;

    public int SelectedIndexOfLanguage
    {
        get => _selectedIndexOfLanguage;
        set
        {
            _selectedIndexOfLanguage = value;
            // The index must be valid for the SourceLanguages list of the popup view model. An
            // out-of-range value throws from the list indexer after the field has already been
            // stored.
            var languageSelectKey = App.ServiceProvider.GetRequiredService<OverlayModel>().PopupUploadAudioFilesViewManager.ViewModel.SourceLanguages[_selectedIndexOfLanguage].Key;
            var batchAsrLanguageKeys = App.ServiceProvider.GetRequiredService<AppConfigModel>().BatchAsrLanguageOptions.Select(x => x.Key).ToList();
            // A key of "ja-JP" gives ["ja-JP"], while a key that is not in the batch list leaves
            // all batch keys in place. Neither change raises PropertyChanged.
            SourceLanguages = batchAsrLanguageKeys.Contains(languageSelectKey) ? new List<string> { languageSelectKey } : batchAsrLanguageKeys;
        }
    }

    private UploadStatus _uploadStatus;

    public UploadStatus UploadStatus
    {
        get => _uploadStatus;
        set
        {
            _uploadStatus = value;
            OnPropertyChanged(nameof(UploadStatus));
        }
    }

    public ulong? Size { get; set; }

    /// <summary>
    /// Resolved from App.ServiceProvider when each instance is created, so AppConfigModel must be
    /// registered before any model is built. GetRequiredService throws if it is not.
    /// </summary>
    public List<string> SourceLanguages { get; set; } = App.ServiceProvider.GetRequiredService<AppConfigModel>().BatchAsrLanguageOptions.Select(x => x.Key).ToList();
    public CancellationTokenSource CancellationTokenSource { get; set; } = new();

    private void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public event PropertyChangedEventHandler? PropertyChanged;
}

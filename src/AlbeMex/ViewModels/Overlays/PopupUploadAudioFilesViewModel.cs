using AlbeMex.Assets;
using AlbeMex.Models;
using AlbeMex.Services;
using AlbeMex.Utils;
using AlbeMex.Utils.FileLoaders;
using Avalonia.Collections;
using Avalonia.Platform.Storage;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using Sentry;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace AlbeMex.ViewModels.Overlays;

/// <summary>
/// The "upload audio files" popup: pick the files, check them against the quota, set their topic and language,
/// then hand them to the upload process popup.
/// </summary>
public class PopupUploadAudioFilesViewModel : ViewModelBase
{
    /// <summary>
    /// 1024 × 1024 × 1024 = 1,073,741,824 bytes. A larger file is invalid whatever its duration.
    /// </summary>
    private const long MaxFileSize = 1024L * 1024 * 1024; // 1 GB

    private readonly IAudioFileReader _audioFileReader;
    private readonly IFilesService _filesService;
    private readonly GlobalStateModel _globalState;
    private readonly OverlayModel _overlay;
    private readonly IProcessHelper _processHelper;
    /// <summary>
    /// Resolved from the service container, unlike the services passed to the constructor.
    /// </summary>
    private readonly ILocalStorageService _localStorageService = App.ServiceProvider.GetRequiredService<ILocalStorageService>();

    private bool _isFileSelected;
    private bool _isShowFileList;

    public PopupUploadAudioFilesViewModel(PopupUploadAudioFilesViewManager manager, IAudioFileReader audioFileReader,
        IFilesService filesService, GlobalStateModel globalState, OverlayModel overlay, IProcessHelper processHelper)
    {
        Manager = manager;
        _audioFileReader = audioFileReader;
        _filesService = filesService;
        _globalState = globalState;
        _overlay = overlay;
        _processHelper = processHelper;
        SourceLanguages = AppConfigModel.GenerateBatchAsrLanguageOptions();

        // A personal studio below the Pro plan uploads one file at a time.
        IsShowLimitAlert = _localStorageService.Data.WorkspaceAlias == string.Empty && globalState.UserLevel < 2;
        // Chosen by the same condition as IsShowLimitAlert.
        LimitAlert = IsShowLimitAlert ? Resources.PopupUploadAudioFilesInfoBasicPrefix : Resources.PopupUploadAudioFilesInfo;

        ClickSelectCommand = ReactiveCommand.CreateFromTask(SelectFilesAsync);
        ClickGoToUpgradeCommand = ReactiveCommand.Create(() => _processHelper.OpenLink(App.AppSettings.PricingLink));
        // Confirm leaves the review and drops the invalid files. The list shows only while a valid
        // file remains; otherwise both lists are emptied.
        ClickConfirmCommand = ReactiveCommand.Create(() => ShowStep(false, ValidUploadAudioFilesCollection.Count > 0));
        ClickCancelCommand = ReactiveCommand.Create(ClearFiles);
        ClickUploadCommand = ReactiveCommand.Create(Upload);
        EditMeetingTopicCommand = ReactiveCommand.Create<UploadAudioFileModel>(file => file.IsEditing = true);
        RemoveAudioFileCommand = ReactiveCommand.Create<UploadAudioFileModel>(RemoveAudioFile);
    }

    public PopupUploadAudioFilesViewManager Manager { get; }
    public List<LanguageOptionModel> SourceLanguages { get; }
    public AvaloniaList<UploadAudioFileModel> ValidUploadAudioFilesCollection { get; } = new();
    public AvaloniaList<UploadAudioFileModel> InvalidUploadAudioFilesCollection { get; } = new();

    public bool IsShowLimitAlert { get; }
    public string LimitAlert { get; }
    public string GoToUpgradeText => Resources.PopupUploadAudioFilesInfoBasicLink;
    public string BackupLimitAlert => Resources.PopupUploadAudioFilesInfoBasicSuffix;

    /// <summary>The review of the picked files: the valid ones and the ones that cannot be uploaded.</summary>
    public bool IsFileSelected
    {
        get => _isFileSelected;
        set => this.RaiseAndSetIfChanged(ref _isFileSelected, value);
    }

    /// <summary>The list of the files to upload, with their topic and language.</summary>
    public bool IsShowFileList
    {
        get => _isShowFileList;
        set => this.RaiseAndSetIfChanged(ref _isShowFileList, value);
    }

    public bool IsShowValidFile => ValidUploadAudioFilesCollection.Count > 0;
    public bool IsShowInValidFile => InvalidUploadAudioFilesCollection.Count > 0;

    public ICommand ClickSelectCommand { get; }
    public ICommand ClickGoToUpgradeCommand { get; }
    public ICommand ClickConfirmCommand { get; }
    public ICommand ClickCancelCommand { get; }
    public ICommand ClickUploadCommand { get; }
    public ICommand EditMeetingTopicCommand { get; }
    public ICommand RemoveAudioFileCommand { get; }

    private async Task SelectFilesAsync()
    {
        IReadOnlyList<IStorageFile> files;
        try
        {
            // Under the limit alert the picker allows a single file.
            files = await _filesService.OpenFilesAsync(allowMultiple: !IsShowLimitAlert);
        }
        catch (Exception e)
        {
            SentrySdk.CaptureException(e);
            App.Logger.PrintExceptionDetails(e);
            _overlay.ErrorViewManager.Show(new AppException(e.Message, ErrorCode.PageLobbySelectAudioFilesFail, e));
            return;
        }

        // A null result leaves the popup as it is.
        if (files == null) return;
        // Picked files with no local path are dropped without notice.
        await AddAudioFilesAsync(files.Select(file => file.TryGetLocalPath()).Where(path => path != null).ToList());
    }

    /// <summary>
    /// Checks each file's extension, size and duration against the available quota and sorts it into the valid or
    /// the invalid files; the review shows when a file cannot be uploaded, else the list of files to upload.
    /// </summary>
    public async Task AddAudioFilesAsync(IEnumerable<string> filePaths)
    {
        // No quota counts as zero seconds, so any file with a positive duration is marked as
        // exceeding it.
        var availableSeconds = _globalState.Quota?.AvailableQuotaSeconds ?? 0;
        // FindIndex gives -1 when the stored language is not among the options; Max turns that
        // into the first option.
        var languageIndex = Math.Max(0, SourceLanguages.FindIndex(x => x.Key == _localStorageService.Data.SourceLanguage));
        // Files are appended to whatever both lists already hold; nothing is cleared here.
        foreach (var filePath in filePaths)
        {
            var file = new UploadAudioFileModel
            {
                FilePath = filePath,
                FileName = Path.GetFileName(filePath),
                MeetingTopic = Path.GetFileNameWithoutExtension(filePath),
                Size = (ulong)new FileInfo(filePath).Length,
                QuotaTimeValue = TimeUtil.SecondsToHours(availableSeconds)
            };
            // Only InvalidDataException marks a file unsupported. Any other exception leaves this
            // method with the earlier files already sorted.
            try
            {
                await _audioFileReader.LoadFileAsync(filePath);
                // The reader loads every file first, then size is checked before duration. An
                // oversize file is never measured, so its Duration stays unset.
                if (file.Size > MaxFileSize)
                    file.Status = UploadFileInvalidStatus.ExceedLimitOfFileSize;
                else if ((file.Duration = await Task.Run(() => _audioFileReader.GetTotalSeconds(filePath))) > availableSeconds)
                    file.Status = UploadFileInvalidStatus.ExceedAvailableSeconds;
            }
            catch (InvalidDataException)
            {
                file.Status = UploadFileInvalidStatus.NotSupportedExtension;
            }

            // None means the file passed every check.
            if (file.Status == UploadFileInvalidStatus.None)
            {
                ValidUploadAudioFilesCollection.Add(file);
                // Only valid files get a language, the stored source language or the first option.
                file.SelectedIndexOfLanguage = languageIndex;
            }
            else
            {
                InvalidUploadAudioFilesCollection.Add(file);
            }
        }

        // Example: 3 files with 1 invalid shows the review with 2 valid and 1 invalid; Confirm
        // then lists the 2. If every file is valid, the review is skipped. If nothing was added at
        // all, both lists are emptied.
        var hasInvalidFile = InvalidUploadAudioFilesCollection.Count > 0;
        ShowStep(hasInvalidFile, !hasInvalidFile && ValidUploadAudioFilesCollection.Count > 0);
    }

    /// <summary>
    /// Leaving the review drops the invalid files, and leaving both steps drops the valid ones too.
    /// </summary>
    private void ShowStep(bool isFileSelected, bool isShowFileList)
    {
        if (!isFileSelected) InvalidUploadAudioFilesCollection.Clear();
        if (!isFileSelected && !isShowFileList) ValidUploadAudioFilesCollection.Clear();
        IsFileSelected = isFileSelected;
        IsShowFileList = isShowFileList;
        // The two flags are computed from the counts and raise no change of their own, so they are
        // raised here.
        this.RaisePropertyChanged(nameof(IsShowValidFile));
        this.RaisePropertyChanged(nameof(IsShowInValidFile));
    }

    private void ClearFiles() => ShowStep(false, false);

    private void RemoveAudioFile(UploadAudioFileModel file)
    {
        ValidUploadAudioFilesCollection.Remove(file);
        // Removing a file during the review keeps the review. In the list, removing the last file
        // empties it and returns to the start.
        ShowStep(IsFileSelected, !IsFileSelected && ValidUploadAudioFilesCollection.Count > 0);
    }

    private void Upload()
    {
        // Hands over a new list, so the collection the process popup gets is not this one.
        _overlay.PopupUploadAudioFilesProcessViewManager.Show(
            new AvaloniaList<UploadAudioFileModel>(ValidUploadAudioFilesCollection), _overlay.PopupViewManager);
        // Dismiss comes after the handover; the manager then drops this view model.
        Manager.Dismiss();
    }
}

/*
 * Runs the upload of a batch of audio files and shows its progress: the manager builds the process
 * view model on Show and clears it on Dismiss. Building the view model starts every upload in
 * parallel on the thread pool. For each file, the upload creates a file record, sends the bytes in
 * chunks of at most 5 MB, completes the file, creates a meeting, refreshes the lobby and requests
 * a transcript. Status changes are written to the file model at once, and the list is re-sorted
 * and replaced on the UI thread. Cancelling and retrying go through each file's
 * CancellationTokenSource, and the confirmation dialogs answer through the OnConfirm and OnCancel
 * events of PopupViewManager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AlbeMex.Assets;
using AlbeMex.Models;
using AlbeMex.Models.RequestModels;
using AlbeMex.Services;
using AlbeMex.Utils;
using AlbeMex.ViewModels.Pages;
using AlbeMex.ViewModels.Pages.Lobby;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using Sentry;
using Newtonsoft.Json;
using System.Windows.Input;
using System.Reactive.Linq;
using Avalonia.Collections;
using Avalonia.Threading;
using AlbeMex.Services.ApiService;

namespace AlbeMex.ViewModels.Overlays;

public class PopupUploadAudioFilesProcessViewManager : ViewModelBase
{
    private PopupUploadAudioFilesProcessViewModel _viewModel;
    
    private readonly IValvaTorpiService _valvaTorpiService;
    private readonly IUploadFileService _uploadFileService;

    public PopupUploadAudioFilesProcessViewManager(IValvaTorpiService valvaTorpiService, IUploadFileService uploadFileService)
    {
        _valvaTorpiService = valvaTorpiService;
        _uploadFileService = uploadFileService;
    }

    public PopupUploadAudioFilesProcessViewModel ViewModel
    {
        get => _viewModel;
        set => this.RaiseAndSetIfChanged(ref _viewModel, value);
    }

    internal void Show(AvaloniaList<UploadAudioFileModel> uploadAudioFileModels, PopupViewManager popupViewManager, bool autoClear = false)
    {
        var navigationManager = App.ServiceProvider.GetRequiredService<INavigationManager>();
        // The cast requires the Lobby page's view model to be a PageLobbyViewModel; any other type
        // throws InvalidCastException.
        var pageLobbyViewModel = (PageLobbyViewModel)navigationManager.Pages[(int)PageName.Lobby].ViewModel;

        // Its RefreshMeetings method is handed on as the callback that puts each new meeting in
        // the lobby list. Because the constructor starts the uploads, calling Show is what begins
        // them.
        ViewModel = new PopupUploadAudioFilesProcessViewModel(this, uploadAudioFileModels, _valvaTorpiService, _uploadFileService, popupViewManager, pageLobbyViewModel.RefreshMeetings, App.ServiceProvider.GetRequiredService<ILocalStorageService>(), navigationManager, autoClear);
    }

    internal void Dismiss()
    {
        // This only drops the reference and raises the change; it does not cancel any file's
        // token.
        ViewModel = null;
    }
}

public class PopupUploadAudioFilesProcessViewModel : ViewModelBase
{
    /// <summary>
    /// 5 * 1024 * 1024 = 5,242,880 bytes. The same value gives the chunk count and is passed to the
    /// upload service, so the two always agree.
    /// </summary>
    private const int MaxChunkSize = 5 * 1024 * 1024; // 5MB

    private readonly PopupViewManager _popupViewManager;
    private readonly Action _refreshMeetings;
    private readonly ILocalStorageService _localStorageService;
    private readonly IValvaTorpiService _valvaTorpiService;
    private readonly INavigationManager _navigationManager;
    private readonly IUploadFileService _uploadFileService;
    /// <summary>
    /// When true, the local file is deleted once its upload reaches Finished.
    /// </summary>
    private bool _isAutoClear;

    private bool _isExpanded = true;
    private bool _isVisible = true;
    
    public PopupUploadAudioFilesProcessViewModel(PopupUploadAudioFilesProcessViewManager popupUploadAudioFilesProcessViewManager, AvaloniaList<UploadAudioFileModel> uploadAudioFiles, IValvaTorpiService valvaTorpiService, IUploadFileService uploadFileService, PopupViewManager popupViewManager, Action refreshMeetings, ILocalStorageService localStorageService, INavigationManager navigationManager, bool autoClear = false)
    {
        _valvaTorpiService = valvaTorpiService;
        _uploadFileService = uploadFileService;
        _popupViewManager = popupViewManager;
        _refreshMeetings = refreshMeetings;
        _localStorageService = localStorageService;
        _navigationManager = navigationManager;
        _isAutoClear = autoClear;
        Manager = popupUploadAudioFilesProcessViewManager;
        UploadAudioFiles = uploadAudioFiles;
        CancelCommand = ReactiveCommand.Create(ShowCancelAllPopup);
        DownloadUploadingCommand = ReactiveCommand.Create<UploadAudioFileModel>(DownloadFile);
        CloseUploadingCommand = ReactiveCommand.Create<UploadAudioFileModel>(ShowCancelPopup);
        // A cancelled CancellationTokenSource cannot be reset, so the retry disposes the old one
        // and stores a new one on the model. The token given to Task.Run only stops the task from
        // starting if it is already cancelled.
        RetryCommand = ReactiveCommand.Create<UploadAudioFileModel>((uploadAudioFile) =>
        {
            uploadAudioFile.CancellationTokenSource?.Dispose();
            uploadAudioFile.CancellationTokenSource = new CancellationTokenSource();

            Task.Run(async() => await UploadFileAndCreateMeetingAsync(uploadAudioFile), uploadAudioFile.CancellationTokenSource.Token);
        });
        ShrinkCommand = ReactiveCommand.Create(Shrink);
        ExpandCommand = ReactiveCommand.Create(Expand);

        // Fire and forget: the constructor returns before any upload finishes.
        Task.Run(UploadAudioFilesAndCreateMeetingsAsync);
    }

    public PopupUploadAudioFilesProcessViewManager Manager { get; }
    /// <summary>
    /// UpdateUploadStatus replaces this list with a sorted copy rather than changing it in place,
    /// so the setter is private and changes are raised by hand.
    /// </summary>
    public AvaloniaList<UploadAudioFileModel> UploadAudioFiles { get; private set; } = null!;

    #region Command properties

    public ICommand CancelCommand { get; }
    public ICommand CloseUploadingCommand { get; }
    public ICommand DownloadUploadingCommand { get; }
    public ICommand RetryCommand { get; }
    public ICommand ShrinkCommand { get; }
    public ICommand ExpandCommand { get; }

    #endregion
    
    public bool IsExpanded
    {
        get => _isExpanded;
        set => this.RaiseAndSetIfChanged(ref _isExpanded, value);
    }

    public bool IsVisible
    {
        get => _isVisible;
        set => this.RaiseAndSetIfChanged(ref _isVisible, value);
    }
    
    #region Command functions

    private void ShowCancelAllPopup()
    {
        // If nothing is uploading, the whole overlay closes without asking.
        if (UploadAudioFiles.All(x => x.UploadStatus != UploadStatus.Uploading))
        {
            Manager.Dismiss();
            return;
        }

        // The confirm button means "continue uploading" and the cancel button means "stop". The
        // handlers below are attached after Show.
        IsVisible = false;
        _popupViewManager.Show(new PopupProperty
        {
            Title = Resources.PopupUploadAudioFilesCancelAllTitle,
            Description = Resources.PopupUploadAudioFilesCancelAllDescription,
            CancelButtonTitle = Resources.PopupUploadAudioFilesConfirmCancel,
            ConfirmButtonTitle = Resources.PopupUploadAudioFilesContinueUploading,
            IsClosable = false
        });
        _popupViewManager.OnConfirm += () =>
        {
            IsVisible = true;
            _popupViewManager.ForceDismiss();
        };
        _popupViewManager.OnCancel += () =>
        {
            // ToList takes a snapshot, because RemoveAll then changes UploadAudioFiles while it
            // reads this sequence, and a lazy Where over the same list would fail.
            IEnumerable<UploadAudioFileModel> uploadingFiles = UploadAudioFiles.Where(x => x.UploadStatus == UploadStatus.Uploading).ToList();

            foreach (UploadAudioFileModel file in uploadingFiles)
            {
                // Only entries still Uploading are cancelled and removed; Finished and Failed
                // entries stay listed.
                file.CancellationTokenSource.Cancel();
            }

            UploadAudioFiles.RemoveAll(uploadingFiles);

            // If any entries remain, the progress popup comes back; otherwise the whole overlay is
            // dismissed.
            if (UploadAudioFiles.Count != 0)
            {
                this.RaisePropertyChanged(nameof(UploadAudioFiles));
                IsVisible = true;
            }
            else
            {
                Manager.Dismiss();
            }

            _popupViewManager.ForceDismiss();
        };
    }

    private void DownloadFile(UploadAudioFileModel uploadAudioFile)
    {
        // The copy is skipped without notice when the source file is gone, for example after auto
        // clear has deleted it.
        if (!File.Exists(uploadAudioFile.FilePath))
        {
            return;
        }
        
        DownloadsHelper.CopyToDownloads(uploadAudioFile.FilePath);
    }

    private void ShowCancelPopup(UploadAudioFileModel uploadAudioFile)
    {
        IsVisible = false;
        _popupViewManager.Show(new PopupProperty
        {
            Title = Resources.PopupUploadAudioFilesCancelTitle,
            Description = Resources.PopupUploadAudioFilesCancelDescription,
            CancelButtonTitle = Resources.PopupUploadAudioFilesConfirmCancel,
            ConfirmButtonTitle = Resources.PopupUploadAudioFilesContinueUploading,
            IsClosable = false
        });
        _popupViewManager.OnConfirm += () =>
        {
            IsVisible = true;
            _popupViewManager.ForceDismiss();
        };
        // Unlike cancel-all, this cancels and removes the one file whatever its status, and it
        // shows the popup again even if the list is now empty.
        _popupViewManager.OnCancel += () =>
        {
            uploadAudioFile.CancellationTokenSource.Cancel();
            UploadAudioFiles.Remove(uploadAudioFile);
            this.RaisePropertyChanged(nameof(UploadAudioFiles));

            IsVisible = true;
            _popupViewManager.ForceDismiss();
        };
    }

    #endregion

    private async Task UploadAudioFilesAndCreateMeetingsAsync()
    {
        List<Task> tasks = [];
        
        // The loop reads the list once, so a later replacement of UploadAudioFiles does not
        // disturb it.
        foreach (UploadAudioFileModel uploadAudioFile in UploadAudioFiles)
        {
            Task task = Task.Run(async () => { await UploadFileAndCreateMeetingAsync(uploadAudioFile); }, uploadAudioFile.CancellationTokenSource.Token);
            tasks.Add(task);
        }
        
        await Task.WhenAll(tasks);
    }

    public async Task UploadFileAndCreateMeetingAsync(UploadAudioFileModel uploadAudioFile)
    {
        try
        {
            UpdateUploadStatus(uploadAudioFile, UploadStatus.Uploading);

            // The decimal cast avoids integer division. A 12 MB file is 12,582,912 / 5,242,880 =
            // 2.4, which rounds up to 3 chunks, so it is a chunk upload; a 3 MB file is 1 chunk
            // and not a chunk upload; a 0-byte file is 0 chunks.
            var numberOfChunks = (int)Math.Ceiling((decimal)uploadAudioFile.Size.Value / MaxChunkSize);
            var isChunkUpload = numberOfChunks > 1;

            // The steps must run in this order: each later call needs the file Id or the meeting
            // Id that an earlier one returns.
            var files = await _valvaTorpiService.CreateFilesAsync(new CreateFilesRequestModel
            {
                StorageType = EnumUtils.GetDescription(StorageType.AzureBlob),
                ChunkUpload = isChunkUpload,
                NumberOfChunks = numberOfChunks,
                FileName = Path.GetFileName(uploadAudioFile.FileName)
            });

            await _uploadFileService.UploadFilesToAzureBlobAsync(files, uploadAudioFile, MaxChunkSize);

            await _valvaTorpiService.CompleteFilesAsync(files.Id, new CompleteFilesRequestModel
            {
                NumberOfChunks = numberOfChunks,
                ChunkUpload = isChunkUpload
            });

            var meeting = await _valvaTorpiService.CreateMeetingAsync(new CreateMeetingRequestModel
            {
                FileId = files.Id,
                UploadMethod = UploadMethod.Batch,
                Duration = (int)uploadAudioFile.Duration,
                Name = uploadAudioFile.MeetingTopic
            }, _localStorageService.Data.WorkspaceAlias);

            // The lobby is refreshed as soon as the meeting exists, before its transcript is
            // requested.
            _refreshMeetings();

            await _valvaTorpiService.CreateTranscriptAsync(meeting.Id, new CreateTranscriptRequestModel
            {
                SourceLanguages = uploadAudioFile.SourceLanguages,
            }, _localStorageService.Data.WorkspaceAlias);

            // Finished is set only after the transcript request returns; a failure after the
            // meeting was created still ends as Failed, with the meeting left in place.
            UpdateUploadStatus(uploadAudioFile, UploadStatus.Finished);

            // This must follow the status update, because the delete checks for Finished.
            DeleteFileIfAutoClearEnabled(uploadAudioFile);
        }
        catch (RefreshTokenException e)
        {
            // An expired session is logged at Info level and leads to a forced logout; the file's
            // status stays Uploading.
            SentrySdk.CaptureMessage(e.Message, SentryLevel.Info);
            
            await _navigationManager.ForceLogoutAsync();
        }
        catch (Exception e)
        {
            // The serialized file model is wrapped around the error so the report shows which file
            // failed.
            var exception = new Exception($"file: {JsonConvert.SerializeObject(uploadAudioFile)}", e);
            SentrySdk.CaptureException(exception);
            App.Logger.PrintExceptionDetails(exception);
            
            UpdateUploadStatus(uploadAudioFile, UploadStatus.Failed);
        }
    }

    private void DeleteFileIfAutoClearEnabled(UploadAudioFileModel uploadAudioFile)
    {
        var filePath = uploadAudioFile.FilePath;
        var isUploadFinished = uploadAudioFile.UploadStatus == UploadStatus.Finished;

        // Nothing is deleted unless auto clear is on, the upload is Finished and the path is not
        // blank.
        if (_isAutoClear == false || isUploadFinished == false || string.IsNullOrWhiteSpace(filePath))
        {
            return;
        }

        try
        {
            // File.Delete does not throw when the file is already missing. Other errors are only
            // logged and leave the status unchanged.
            File.Delete(filePath);

            App.Logger.Info($"Auto clean up file deleted");
        }
        catch (Exception e)
        {
            App.Logger.Error($"Auto Clear Fail: {e}");
        }
    }

    private void UpdateUploadStatus(UploadAudioFileModel uploadAudioFile, UploadStatus uploadStatus)
    {
        // The status is set at once on the calling thread; only the list rebuild is posted to the
        // UI thread.
        uploadAudioFile.UploadStatus = uploadStatus;

        Dispatcher.UIThread.Post(() =>
        {
            var orderByUploadAudioFiles = new AvaloniaList<UploadAudioFileModel>();
            // Sorts by the numeric value of UploadStatus, highest first. OrderByDescending is
            // stable, so files with the same status keep their order.
            foreach (var file in UploadAudioFiles.OrderByDescending(x => x.UploadStatus))
            {
                orderByUploadAudioFiles.Add(file);
            }
            UploadAudioFiles = orderByUploadAudioFiles;
            this.RaisePropertyChanged(nameof(UploadAudioFiles));
        });
    }
    
    /// <summary>
    /// Shrink and Expand only toggle IsExpanded; IsVisible is set separately by the cancel dialogs.
    /// </summary>
    private void Shrink()
    {
        IsExpanded = false;
    }

    private void Expand()
    {
        IsExpanded = true;
    }
}

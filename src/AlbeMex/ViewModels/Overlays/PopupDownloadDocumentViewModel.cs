/*
 * Backs the download-document popup, where the user picks what to download and a file format. The
 * two lists prune each other so that translation is never paired with srt. A valid pair plus a
 * non-empty file name enables the command. The command closes the popup, fetches the document as a
 * blob, saves it and reveals it in a folder. On failure the request is logged and the error
 * overlay offers a retry of the same selection.
 */
using Avalonia.Collections;
using AlbeMex.Models;
using AlbeMex.Models.RequestModels;
using AlbeMex.Services;
using AlbeMex.Services.ApiService;
using Newtonsoft.Json;
using ReactiveUI;
using Sentry;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Threading.Tasks;
using System.Windows.Input;

namespace AlbeMex.ViewModels.Overlays {
    public class PopupDownloadDocumentViewModel : ViewModelBase
    {
        private readonly ErrorViewManager _errorViewManager;
        private readonly IFilesService _filesService;
        private readonly IValvaTorpiService _valvaTorpiService;

        private readonly DateTime _createAt;
        private readonly bool _isTranslationExisted;
        private readonly int _meetingId;

        /// <summary>
        /// Both indexes start at -1, which keeps the download command disabled until each list has
        /// a selection.
        /// </summary>
        private int _selectedIndexOfDownloadItem = NoSelectedIndex;
        private int _selectedIndexOfFileExtension   = NoSelectedIndex;
        private string _fileName = string.Empty;

        /// <summary>
        /// Each view model gets fresh lists from the static builders, so removals made here never
        /// affect another popup.
        /// </summary>
        public AvaloniaList<KeyValuePair<string, string>> DownloadItems { get; } = GetAllDownloadItems();
        public AvaloniaList<string> FileExtensions { get; } = GetAllFileExtensions();

        public PopupDownloadDocumentViewModel(
            PopupDownloadDocumentViewManager popupDownloadDocumentViewManager,
            string meetingTitle,
            IValvaTorpiService valvaTorpiService,
            int meetingId,
            DateTime createAt,
            IFilesService filesService,
            bool isTranslationExisted,
            ErrorViewManager errorViewManager,
            INavigationManager navigationManager
        )
        {
            _valvaTorpiService = valvaTorpiService;
            _filesService = filesService;
            _meetingId = meetingId;
            _createAt = createAt;
            _isTranslationExisted = isTranslationExisted;
            _errorViewManager = errorViewManager;
            Manager = popupDownloadDocumentViewManager;
            FileName = meetingTitle;

            // The work starts through Task.Run and its task is only returned as the command
            // result, so the command completes at once while the download runs on the thread pool.
            DownloadDocumentCommand = ReactiveCommand.Create(
                () => Task.Run(async () => await DownloadDocumentAndOpenFolderAsync(navigationManager)),
                this.WhenAnyValue(
                    x => x.SelectedIndexOfDownloadItem,
                    x => x.SelectedIndexOfFileExtension,
                    x => x.FileName,
                    (index1, index2, fileName) => index1 != NoSelectedIndex && index2 != NoSelectedIndex && !string.IsNullOrEmpty(fileName) 
                )
            );

            if (!isTranslationExisted)
            {
                // KeyValuePair equality compares both the key and the localized label, so this
                // removes the exact entry that GetAllDownloadItems added.
                DownloadItems.Remove(TranslationKeyValuePair);
            }
        }

        private const int NoSelectedIndex = -1;
        /// <summary>
        /// Must match the key of TranslationKeyValuePair, because the selection setter compares
        /// against it.
        /// </summary>
        private const string Translation = "translation";

        public PopupDownloadDocumentViewManager Manager { get; }

        public string FileName
        {
            get => _fileName;
            set => this.RaiseAndSetIfChanged(ref _fileName, value);
        }

        public ICommand DownloadDocumentCommand { get; }

        public static AvaloniaList<KeyValuePair<string, string>> GetAllDownloadItems()
            => [
                new("transcript+summary", Assets.Resources.PopupDownloadDocumentTranscriptAndSummary),
                TranslationKeyValuePair
            ];

        public const string SRT = "srt";
        /// <summary>
        /// srt comes last, so Add puts it back in its original position after a removal.
        /// </summary>
        public static AvaloniaList<string> GetAllFileExtensions() => ["docx", "odt", "txt", SRT];

        public int SelectedIndexOfDownloadItem
        {
            get => _selectedIndexOfDownloadItem;
            set
            {
                // Example: with items [transcript+summary, translation], choosing index 1 removes
                // srt and leaves docx, odt and txt; choosing index 0 appends srt again.
                this.RaiseAndSetIfChanged(ref _selectedIndexOfDownloadItem, value);

                if (DownloadItems[value].Key == Translation)
                {
                    FileExtensions.Remove(SRT);
                }
                else
                {
                    if (!FileExtensions.Contains(SRT))
                    {
                        FileExtensions.Add(SRT);
                    }
                }
            }
        }

        public int SelectedIndexOfFileExtension
        {
            get => _selectedIndexOfFileExtension;
            set
            {
                this.RaiseAndSetIfChanged(ref _selectedIndexOfFileExtension, value);

                // Without a translation, the constructor removed that entry and it must stay out,
                // so pruning applies only when a translation exists.
                if (_isTranslationExisted)
                {
                    // Example: choosing index 3 (srt) drops the translation entry and leaves only
                    // transcript+summary; choosing docx appends it again.
                    if (FileExtensions[value] == SRT)
                    {
                        DownloadItems.Remove(TranslationKeyValuePair);
                    }
                    else
                    {
                        if (!DownloadItems.Contains(TranslationKeyValuePair))
                        {
                            DownloadItems.Add(TranslationKeyValuePair);
                        }
                    }
                }
            }
        }

        public static KeyValuePair<string, string> TranslationKeyValuePair { get; } = new("translation", Assets.Resources.PopupDownloadDocumentTranslation);

        public async Task DownloadDocumentAndOpenFolderAsync(INavigationManager navigationManager)
        {
            // The popup closes before the request, but the selections and FileName are still read
            // from this object, and a retry reuses them.
            Manager.Dismiss();

            var fileExtension = FileExtensions[SelectedIndexOfFileExtension];
            var downloadDocumentRequestModel = new DownloadDocumentRequestModel
            {
                Id = _meetingId,
                FileType = fileExtension,
                DownloadType = DownloadItems[SelectedIndexOfDownloadItem].Key,
                FileName = FileName,
                CreateAt = _createAt
            };

            try
            {
                var blob = await _valvaTorpiService.GetBlobOfDownloadDocumentAsync(downloadDocumentRequestModel);
                _filesService.OpenFolderAndSelectItem(_filesService.SaveBlobToFile(blob, FileName, fileExtension));
            }
            catch (RefreshTokenException ex)
            {
                // A failed token refresh is not retried; it logs the user out instead.
                SentrySdk.CaptureMessage(ex.Message);
                await navigationManager.ForceLogoutAsync();
                return;
            }
            catch (Exception ex)
            {
                // The serialized request is attached to the logged exception and appended to the
                // message the user sees.
                var message = "body: " + JsonConvert.SerializeObject(downloadDocumentRequestModel);
                var exp = new Exception(message, ex);
                SentrySdk.CaptureException(exp);
                App.Logger.PrintExceptionDetails(exp);

                // The handler waits 1 ms so OnClickRetry can dismiss the error view before the
                // download runs again; a repeated failure then subscribes a new handler.
                _errorViewManager.OnRetry += async () =>
                {
                    await Task.Delay(1);
                    await DownloadDocumentAndOpenFolderAsync(navigationManager);
                };

                _errorViewManager.Show(new AppException(ex.Message + ". " + message, ErrorCode.PopupDownloadDocumentRequestDownloadDocumentFail, ex));
            }
        }
    }
}

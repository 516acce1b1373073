/*
 * Opens and closes the download-document popup. Show builds a new view model from this manager's
 * stored API and file services, plus the error and navigation managers passed on each call.
 * Dismiss only drops the view model, and the view model calls it itself before starting a
 * download.
 */
using AlbeMex.Services;
using AlbeMex.Services.ApiService;
using ReactiveUI;
using System;

namespace AlbeMex.ViewModels.Overlays {
    public class PopupDownloadDocumentViewManager : ViewModelBase {
        private readonly IValvaTorpiService _valvaTorpiService;
        private readonly IFilesService _filesService;
        private PopupDownloadDocumentViewModel? _viewModel;

        public PopupDownloadDocumentViewManager(IValvaTorpiService valvaTorpiService, IFilesService filesService) {
            _valvaTorpiService = valvaTorpiService;
            _filesService = filesService;
        }

        public PopupDownloadDocumentViewModel? ViewModel
        {
            get => _viewModel;
            set => this.RaiseAndSetIfChanged(ref _viewModel, value);
        }

        internal void Show(string meetingTitle, int meetingId, DateTime createAt, bool isTranslationExisted, ErrorViewManager errorViewManager, INavigationManager navigationManager) {
            ViewModel = new PopupDownloadDocumentViewModel(this, meetingTitle, _valvaTorpiService, meetingId, createAt, _filesService, isTranslationExisted, errorViewManager, navigationManager);
        }

        /// <summary>
        /// Background and close clicks behave the same and run no callback.
        /// </summary>
        public void ClickBackgroundCommand() {
            Dismiss();
        }

        public void ClickCloseCommand() {
            Dismiss();
        }

        internal void Dismiss() {
            ViewModel = null;
        }
    }
}

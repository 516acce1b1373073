/*
 * Downloads a file from a link into the user's Downloads folder in the background, then lets the
 * user run it and close the main window. The constructor builds the destination path, makes sure
 * the folder exists and starts a fire-and-forget download task. IsDownloading becomes false only
 * after the download completes inside the exception handler, so an error reported there leaves it
 * true.
 */
using AlbeMex.Models;
using AlbeMex.Services;
using AlbeMex.Utils;
using ReactiveUI;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;

namespace AlbeMex.ViewModels.Overlays
{
    public class PopupDownloadInstallerViewModel : ViewModelBase
    {
        #region members

        private readonly string _destination;
        private readonly IProcessHelper _processHelper;
        private bool _isDownloading = true;

        #endregion members

        #region constructor

        public PopupDownloadInstallerViewModel(
            string downloadLink,
            IDownloadFileService downloadFileService,
            IProcessHelper processHelper,
            ExceptionHandler exceptionHandler)
        {
            _processHelper = processHelper;
            var userProfilePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            // The file name is the last segment of the link, e.g. a link ending in /setup.exe
            // gives <user profile>/Downloads/setup.exe.
            _destination = Path.Combine(userProfilePath, "Downloads", Path.GetFileName(downloadLink));
            Directory.CreateDirectory(Path.GetDirectoryName(_destination)!);

            // The task is discarded so the constructor returns at once, and IsDownloading may then
            // be set from a thread-pool thread.
            _ = Task.Run(async () =>
            {
                await exceptionHandler.TryExecuteAsync(async () =>
                {
                    await downloadFileService.DownloadFileAsync(downloadLink, _destination);
                    IsDownloading = false;
                }, ErrorCode.PopupDownloadInstallerDownloadDocumentFail, $"download link: {downloadLink}, destination: {_destination}");
            });

            RestartAndInstallCommand = ReactiveCommand.Create(CloseAppAndLaunchInstaller);
        }

        #endregion constructor

        #region properties

        public bool IsDownloading
        {
            get => _isDownloading;
            set => this.RaiseAndSetIfChanged(ref _isDownloading, value);
        }

        public ICommand RestartAndInstallCommand { get; }

        #endregion properties

        #region private methods

        private void CloseAppAndLaunchInstaller()
        {
            // The file is launched before the main window closes; if no main window is found, only
            // the launch happens.
            _processHelper.ExecuteFile(_destination);
            MainWindowHelper.GetCurrentMainWindow()?.Close();
        }

        #endregion private methods
    }
}

/*
 * Manages a share-settings popup. The manager holds the current view model: Show creates a new
 * one, and Dismiss, which both click handlers call, clears it. The view model exposes the
 * meeting's share link, copies it to the clipboard and opens it through the process helper.
 * Changing IsPublic sends the new visibility to the service in the background. A token-refresh
 * failure forces a logout; any other failure is logged and shown in the error view, with a retry
 * that resends the same value.
 */
using AlbeMex.Models;
using AlbeMex.Services;
using AlbeMex.Services.ApiService;
using AlbeMex.Utils;
using ReactiveUI;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace AlbeMex.ViewModels.Overlays;

public class PopupShareSettingViewManager : ViewModelBase
{
	private PopupShareSettingViewModel? _viewModel;

	public PopupShareSettingViewModel? ViewModel { get => _viewModel; set => this.RaiseAndSetIfChanged(ref _viewModel, value); }

	internal void Show(Uri shareLink, IProcessHelper processHelper, IValvaTorpiService valvaTorpiService, int meetingId, ErrorViewManager errorViewManager, INavigationManager navigationManager)
	{
		ViewModel = new PopupShareSettingViewModel(this, shareLink, processHelper, valvaTorpiService, meetingId, errorViewManager, navigationManager);
	}

	public void ClickBackgroundCommand() => Dismiss();

	public void ClickCloseCommand() => Dismiss();

	internal void Dismiss()
	{
		// Clearing ViewModel is the whole dismissal; the next Show builds a fresh instance.
		ViewModel = null;
	}
}

public class PopupShareSettingViewModel : ViewModelBase
{
	private readonly ErrorViewManager _errorViewManager;
	private readonly Uri _shareLink;
	private readonly IValvaTorpiService _valvaTorpiService;
	private readonly INavigationManager _navigationManager;
	private readonly IProcessHelper _processHelper;
	private readonly int _meetingId;
	/// <summary>
	/// Starts as public; this class never loads the current server value.
	/// </summary>
	private bool _isPublic = true;

	public PopupShareSettingViewModel(PopupShareSettingViewManager popupShareSettingViewManager, Uri shareLink, IProcessHelper processHelper, IValvaTorpiService valvaTorpiService, int meetingId, ErrorViewManager errorViewManager, INavigationManager navigationManager)
	{
		_processHelper = processHelper;
		_shareLink = shareLink;
		_valvaTorpiService = valvaTorpiService;
		_meetingId = meetingId;
		_errorViewManager = errorViewManager;
		_navigationManager = navigationManager;
		Manager = popupShareSettingViewManager;

		CopyCommand = ReactiveCommand.CreateFromTask(CopyShareLinkAsync);
		ViewPageCommand = ReactiveCommand.Create(OpenShareLink);
	}

	public PopupShareSettingViewManager Manager { get; }
	/// <summary>
	/// The same absolute URI string is used for display and for the clipboard copy.
	/// </summary>
	public string ShareLink => _shareLink.AbsoluteUri;
	public ICommand CopyCommand { get; }
	public ICommand ViewPageCommand { get; }

	public bool IsPublic
	{
		get => _isPublic;
		set
		{
			// The comparison ensures that only real changes send a request.
			if (_isPublic != value)
			{
				this.RaiseAndSetIfChanged(ref _isPublic, value);
				// The request is fire-and-forget, so the setter returns at once. The checkbox
				// value is not reverted if the request fails.
				Task.Run(async () => await ModifyPublicMeetingAsync(value));
			}
		}
	}

	private async Task ModifyPublicMeetingAsync(bool isPublic)
	{
		try
		{
			await _valvaTorpiService.PublicMeetingAsync(_meetingId, new AlbeMex.Models.RequestModels.PublicMeetingRequestModel()
			{
				IsPublic = isPublic,
			});
		}
		catch (RefreshTokenException ex)
		{
			// An expired session is recorded at info level and the user is logged out, with no
			// retry offered.
			Sentry.SentrySdk.CaptureMessage(ex.Message, Sentry.SentryLevel.Info);
			await _navigationManager.ForceLogoutAsync();
		}
		catch (Exception ex)
		{
			// The meeting ID and requested value are attached to the logged exception and the
			// error message.
			var additionalContext = $"meeting ID: {_meetingId}, is public: {isPublic}";
			var exceptionWithContext = new Exception(additionalContext, ex);
			Sentry.SentrySdk.CaptureException(exceptionWithContext);
			App.Logger.PrintExceptionDetails(exceptionWithContext);

			// Retry resends the same requested value. The one-millisecond delay yields before the
			// call starts again.
			_errorViewManager.OnRetry += async () =>
			{
				await Task.Delay(1);
				await ModifyPublicMeetingAsync(isPublic);
			};
			_errorViewManager.Show(new AppException(ex.Message + ". " + additionalContext, ErrorCode.PopupShareSettingModifyIsPublicFail, ex));
		}
	}

	private async Task CopyShareLinkAsync()
	{
		// The null-forgiving operator assumes a clipboard is always available from the main
		// window.
		var clipboard = MainWindowHelper.GetClipboard()!;
		await clipboard.SetTextAsync(ShareLink);
	}

	private void OpenShareLink()
	{
		_processHelper.OpenLink(_shareLink);
	}
}

/*
 * Runs a recording popup that starts capturing audio as soon as it is built and tracks elapsed
 * time against the user's remaining quota. A one-second DispatcherTimer raises the elapsed count
 * and lowers the remaining count. The recorder's level events feed a 500-point sliding waveform
 * list, which is updated on the UI thread. Finishing saves on a background task and passes the
 * file to the upload popup; finishing can come from the confirm popup, from the quota running out,
 * or from the disk-space popup. Cancelling discards the recording. The label strings are rebuilt
 * inside the IsRunning and RecordedSeconds setters.
 */
using Avalonia.Collections;
using Avalonia.Threading;
using AlbeMex.Assets;
using AlbeMex.Domain;
using AlbeMex.Models;
using AlbeMex.Utils;
using ReactiveUI;
using SIPSorceryMedia.Abstractions;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace AlbeMex.ViewModels.Overlays;

public class PopupRecordNonRealtimeMeetingViewModel : ViewModelBase
{
	/// <summary>
	/// Size of the waveform list; the constructor fills it to this count and Push keeps it there.
	/// </summary>
	private const int MaxPoints = 500;
	/// <summary>
	/// Lower clamp bound for level values, and the fill value, so the waveform starts as a flat
	/// line at the floor.
	/// </summary>
	private const double MinDd = -55f;
	private const double MaxDd = 0f;
	private readonly AlbeMex.Domain.AudioRecorder _recorder = new AlbeMex.Domain.AudioRecorder();
	private AvaloniaList<double> _dbValues = new AvaloniaList<double>();
	private int _recordedSeconds;
	private string _recordedSecondsString = "00:00:00";
	private string _recordedSecondsStringForNormalMode = string.Format(AlbeMex.Assets.Resources.CommonRecording);
	private string _recordedSecondsStringForCompactMode = "00:00:00";
	private int _remainingSeconds;
	private string _remainingSecondsString = "04:00:00";
	private bool _isRunning;
	private bool _isMute;
	private bool _isCompactMode;
	private bool _hasShownLowDiskSpaceWarning;
	private readonly DispatcherTimer _timer;
	private readonly OverlayModel _overlay;
	private readonly Action _dismissAction;
	private readonly Action<double> _dbHandler;
	private readonly TimeValue _quotaTimeValue;

	public PopupRecordNonRealtimeMeetingViewModel(Action dismiss, OverlayModel overlay, GlobalStateModel globalState)
	{
		_overlay = overlay;
		_dismissAction = dismiss;

		ToggleCompactCommand = ReactiveCommand.Create(ToggleCompactMode);
		ClickCancelCommand = ReactiveCommand.Create(ShowPopupCancelRecord);
		ClickDoneCommand = ReactiveCommand.Create(ShowPopupCompleteRecord);
		StartCommand = ReactiveCommand.Create(Start);
		PauseCommand = ReactiveCommand.Create(Pause);
		ToggleMuteCommand = ReactiveCommand.Create(ToggleMute);

		// A missing quota counts as 0. Remaining time is the smaller of total and available, e.g.
		// total 14400 and available 3600 gives 3600 (01:00:00). Setting it here cannot call Stop,
		// because the previous value is still 0; this matters because _timer is not assigned yet.
		var totalSeconds = globalState.Quota?.QuotaSeconds ?? 0;
		var availableSeconds = globalState.Quota?.AvailableQuotaSeconds ?? 0;
		_quotaTimeValue = TimeUtil.SecondsToHours(totalSeconds);
		RemainingSeconds = Math.Min(totalSeconds, availableSeconds);

		_timer = new DispatcherTimer()
		{
			Interval = TimeSpan.FromSeconds(1)
		};
		_timer.Tick += OnTick;

		// Fills the chart to full width before any level arrives.
		DbValues.AddRange(Enumerable.Repeat(MinDd, MaxPoints));
		_dbHandler = Push;
		// The delegate is kept in a field so Stop and ForceDismiss can unsubscribe the same
		// instance.
		_recorder.OnDbfsAvailable += _dbHandler;
		_recorder.OnAudioSourceError += OnAudioError;

		// Recording begins immediately; the popup never opens idle.
		Start();
	}

	public bool IsCompactMode
	{
		get => _isCompactMode;
		set => this.RaiseAndSetIfChanged(ref _isCompactMode, value);
	}

	public bool IsRunning
	{
		get => _isRunning;
		set
		{
			this.RaiseAndSetIfChanged(ref _isRunning, value);
			// Both the normal-mode and compact labels depend on this flag, so Pause and Start must
			// go through the setter for the paused text to appear.
			RecordedSecondsStringForNormalMode = value ? string.Format(Resources.CommonRecording) : string.Format(Resources.CommonRecordPause);
			UpdateCompactModeRecordedTime(RecordedSeconds);
		}
	}

	public bool IsMute { get => _isMute; set => this.RaiseAndSetIfChanged(ref _isMute, value); }

	private int RecordedSeconds
	{
		get => _recordedSeconds;
		set
		{
			this.RaiseAndSetIfChanged(ref _recordedSeconds, value);
			// 3725 seconds formats as "01:02:05".
			RecordedSecondsString = TimeSpan.FromSeconds(value).ToString(@"hh\:mm\:ss");
			UpdateCompactModeRecordedTime(value);
		}
	}

	private int RemainingSeconds
	{
		get => _remainingSeconds;
		set
		{
			var previousRemainingSeconds = _remainingSeconds;
			// Negative values are clamped. A tick at 0 would give -1, which is stored as 0.
			var newValue = Math.Max(0, value);
			this.RaiseAndSetIfChanged(ref _remainingSeconds, newValue);
			var timeValue = TimeSpan.FromSeconds(newValue);
			RemainingSecondsString = string.Format(Resources.PopupRecordNonRealtimeRemainingTime, timeValue.ToString(@"hh\:mm\:ss"));

			// Stop fires only on the step from positive to zero, e.g. from 1 to 0. Later ticks
			// stay at 0 and do not trigger it again.
			if (newValue <= 0 && previousRemainingSeconds > 0)
			{
				Stop();
			}
		}
	}

	public string RecordedSecondsString { get => _recordedSecondsString; set => this.RaiseAndSetIfChanged(ref _recordedSecondsString, value); }

	public string RecordedSecondsStringForCompactMode
	{
		get => _recordedSecondsStringForCompactMode;
		set => this.RaiseAndSetIfChanged(ref _recordedSecondsStringForCompactMode, value);
	}

	public string RecordedSecondsStringForNormalMode
	{
		get => _recordedSecondsStringForNormalMode;
		set => this.RaiseAndSetIfChanged(ref _recordedSecondsStringForNormalMode, value);
	}

	public string RemainingSecondsString { get => _remainingSecondsString; set => this.RaiseAndSetIfChanged(ref _remainingSecondsString, value); }

	public AvaloniaList<double> DbValues { get => _dbValues; set => this.RaiseAndSetIfChanged(ref _dbValues, value); }
	public ICommand ToggleCompactCommand { get; init; }
	public ICommand ClickCancelCommand { get; init; }
	public ICommand ClickDoneCommand { get; init; }
	public ICommand StartCommand { get; init; }
	public ICommand PauseCommand { get; init; }
	public ICommand ToggleMuteCommand { get; init; }

	private void Push(double db)
	{
		// DbValues is bound to the view, so it is changed only on the UI thread. The level
		// callback may arrive on the recorder's thread.
		Dispatcher.UIThread.Post(() =>
		{
			// Clamped into the range -55 to 0, e.g. -70 becomes -55 and 3 becomes 0.
			var normalized = Math.Min(MaxDd, Math.Max(MinDd, db));

			// move the waveform faster by push the same value 3 times
			for (var i = 0; i < 3; i++)
			{
				// The oldest point is dropped before each add, so the count stays at 500 and the
				// waveform scrolls.
				if (DbValues.Count >= MaxPoints)
				{
					DbValues.RemoveAt(0);
				}

				DbValues.Add(normalized);
			}
		});
	}

	private void Start()
	{
		// The timer state doubles as the running flag, so a second Start does not restart the
		// recorder.
		if (_timer.IsEnabled)
		{
			return;
		}

		IsRunning = true;
		_timer.Start();
		_recorder.Start();
	}

	private void Pause()
	{
		if (!_timer.IsEnabled)
		{
			return;
		}

		IsRunning = false;
		_timer.Stop();
		_recorder.Pause();
	}

	private void Stop()
	{
		// Stopping the timer first prevents more ticks, and so another Stop through
		// RemainingSeconds, while saving.
		_timer.Stop();
		if (_dbHandler is not null)
		{
			_recorder.OnDbfsAvailable -= _dbHandler;
		}

		// The save runs on the thread pool. The popup is dismissed right away without waiting, and
		// the loading overlay covers the gap.
		Task.Run(() =>
		{
			_overlay.LoadingViewManager.ToggleDisplay(true);
			_overlay.LoadingViewManager.SetMessage("Saving audio file…");
			try
			{
				var (path, duration, size) = _recorder.StopAndSave();
				App.Logger.Info("Stop saved to: " + path);

				var fileName = Path.GetFileName(path);
				var files = new AvaloniaList<UploadAudioFileModel>();
				// The meeting topic defaults to the saved file's name without its extension.
				files.Add(new UploadAudioFileModel
				{
					FilePath = path,
					FileName = fileName,
					MeetingTopic = Path.GetFileNameWithoutExtension(fileName),
					Status = UploadFileInvalidStatus.None,
					Duration = duration,
					Size = size,
					QuotaTimeValue = _quotaTimeValue
				});

				_overlay.LoadingViewManager.ToggleDisplay(false);

				_overlay.PopupUploadAudioFilesProcessViewManager.Show(files, _overlay.PopupViewManager, true);
			}
			catch (Exception ex)
			{
				App.Logger.Error("Saving audio file failed: " + ex);
				_overlay.LoadingViewManager.ToggleDisplay(false);
			}
		});

		_dismissAction.Invoke();
	}

	private void ToggleCompactMode()
	{
		IsCompactMode = !IsCompactMode;
	}

	private void ToggleMute()
	{
		IsMute = !IsMute;
	}

	/// <summary>
	/// The status text is followed by the elapsed time, e.g. 65 seconds while paused gives the
	/// pause text then "00:01:05".
	/// </summary>
	private void UpdateCompactModeRecordedTime(int seconds) => RecordedSecondsStringForCompactMode = IsRunning
		? string.Format(Resources.CommonRecording) + " " + TimeSpan.FromSeconds(seconds).ToString(@"hh\:mm\:ss")
		: string.Format(Resources.CommonRecordPause) + " " + TimeSpan.FromSeconds(seconds).ToString(@"hh\:mm\:ss");

	private void OnTick(object? sender, EventArgs e)
	{
		RecordedSeconds++;
		RemainingSeconds--;
	}

	/// <summary>
	/// Discards the recording instead of saving it, then closes the popup.
	/// </summary>
	public void ForceDismiss()
	{
		_timer.Stop();
		if (_dbHandler is not null)
		{
			_recorder.OnDbfsAvailable -= _dbHandler;
		}

		_recorder.StopWithoutSave();
		_dismissAction.Invoke();
	}

	private void ShowPopupCancelRecord()
	{
		var popupProperty = new PopupProperty
		{
			Title = Resources.PopupCancelRecordingTitle,
			Description = Resources.PopupCancelRecordingDescription,
			CancelButtonTitle = Resources.CommonCancelWithConfirm,
			ConfirmButtonTitle = Resources.CommonContinueRecording
		};

		_overlay.PopupViewManager.Show(popupProperty);
		// Here the cancel button is the one that discards the recording; the confirm button keeps
		// recording and has no handler attached.
		_overlay.PopupViewManager.OnCancel += ForceDismiss;
	}

	private void ShowPopupCompleteRecord()
	{
		var popupProperty = new PopupProperty
		{
			Title = Resources.CommonCompleteRecording,
			Description = Resources.PopupCompleteRecordingDescription,
			CancelButtonTitle = Resources.CommonCancel,
			ConfirmButtonTitle = Resources.CommonCompleteRecording
		};

		_overlay.PopupViewManager.Show(popupProperty);
		// Confirming completes the recording through Stop, which saves and uploads.
		_overlay.PopupViewManager.OnConfirm += Stop;
	}

	private void OnAudioError(string message)
	{
		App.Logger.Error(message);

		// Matches the exact message text; the flag limits this warning to once per popup.
		if (message == "Running out of space." && !_hasShownLowDiskSpaceWarning)
		{
			_hasShownLowDiskSpaceWarning = true;
			var popupProperty = new PopupProperty
			{
				Title = Resources.PopupDiskSpaceHintTitle,
				Description = Resources.PopupDiskSpaceHintDescription,
				ConfirmButtonTitle = Resources.CommonConfirm,
				IsVisibleCancelButton = false
			};

			_overlay.PopupViewManager.Show(popupProperty);
		}

		// Pauses recording and offers a choice: the cancel button completes and saves through
		// Stop, and confirm resumes through Start.
		if (message == "Recording paused due to low disk space.")
		{
			var popupProperty = new PopupProperty
			{
				Title = Resources.PopupDiskSpaceErrorTitle,
				Description = Resources.PopupDiskSpaceErrorDescription,
				CancelButtonTitle = Resources.CommonCompleteRecording,
				ConfirmButtonTitle = Resources.CommonConfirm
			};
			_overlay.PopupViewManager.Show(popupProperty);
			_overlay.PopupViewManager.OnCancel += Stop;
			_overlay.PopupViewManager.OnConfirm += Start;
			Pause();
		}
	}
}

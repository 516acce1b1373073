/*
 * Shows a popup that collects a comment on a summary. The manager builds the view model and
 * subscribes its own Dismiss ahead of the caller's callbacks, so the popup closes before they run.
 * Background, close and the wrong-button all cancel. Submit is enabled only while the comment has
 * non-whitespace text, and it sends the sentiment and comment through the exception handler.
 * Success is raised only after the request returns.
 */
using AlbeMex.Models;
using AlbeMex.Models.RequestModels;
using AlbeMex.Services.ApiService;
using AlbeMex.Utils;
using ReactiveUI;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace AlbeMex.ViewModels.Overlays;

public class PopupSummaryFeedbackViewManager : ViewModelBase
{
	private PopupSummaryFeedbackViewModel? _viewModel;

	public PopupSummaryFeedbackViewModel? ViewModel { get => _viewModel; set => this.RaiseAndSetIfChanged(ref _viewModel, value); }

	internal void Dismiss() => ViewModel = null;

	internal void Show(Action cancelCallback, bool feedbackSentiment, int summaryId, IValvaTorpiService valvaTorpiService, ExceptionHandler exceptionHandler, Action successCallback)
	{
		ViewModel = new PopupSummaryFeedbackViewModel(feedbackSentiment, summaryId, valvaTorpiService, exceptionHandler);
		// Handlers run in subscription order, so Dismiss runs before cancelCallback, and likewise
		// before successCallback.
		ViewModel.OnCancel += Dismiss;
		ViewModel.OnCancel += cancelCallback;
		ViewModel.OnSuccess += Dismiss;
		ViewModel.OnSuccess += successCallback;
	}
}

public class PopupSummaryFeedbackViewModel : ViewModelBase
{
	public event Action? OnCancel;
	public event Action? OnSuccess;
	private string _feedbackComment = string.Empty;

	public PopupSummaryFeedbackViewModel(bool feedbackSentiment, int summaryId, IValvaTorpiService valvaTorpiService, ExceptionHandler exceptionHandler)
	{
		// All three commands only raise OnCancel; none of them sends anything.
		ClickBackgroundCommand = ReactiveCommand.Create(() => OnCancel?.Invoke());
		CloseCommand = ReactiveCommand.Create(() => OnCancel?.Invoke());
		ClickWrongCommand = ReactiveCommand.Create(() => OnCancel?.Invoke());
		// The second argument is the can-execute stream: an empty or whitespace-only comment
		// disables Submit.
		SubmitCommand = ReactiveCommand.CreateFromTask(
									async () => await CreateSummaryFeedbackAsync(summaryId, valvaTorpiService, exceptionHandler),
									this.WhenAnyValue(x => x.FeedbackComment, (feedbackComment) => !string.IsNullOrWhiteSpace(feedbackComment))
								);
		FeedbackSentiment = feedbackSentiment;
	}

	public ICommand ClickBackgroundCommand { get; }
	public ICommand CloseCommand { get; }
	public ICommand ClickWrongCommand { get; }
	public ICommand SubmitCommand { get; }
	public bool FeedbackSentiment { get; }

	public string FeedbackComment { get => _feedbackComment; set => this.RaiseAndSetIfChanged(ref _feedbackComment, value); }

	private async Task CreateSummaryFeedbackAsync(int summaryId, IValvaTorpiService valvaTorpiService, ExceptionHandler exceptionHandler)
	{
		// Failures are reported through the handler with the error code and context string below.
		// A throw skips OnSuccess, so the popup stays open.
		await exceptionHandler.TryExecuteAsync(async () =>
		{
			// Sentiment and comment are read at submit time, not from the constructor's arguments.
			await valvaTorpiService.CreateSummaryFeedbackAsync(summaryId, new CreateSummaryFeedbackRequestModel
			{
				Sentiment = FeedbackSentiment,
				Comment = FeedbackComment
			});
			OnSuccess?.Invoke();
		}, ErrorCode.CreateSummaryFeedbackFail, $"summary ID: {summaryId}, feedback sentiment: {FeedbackSentiment}, feedback comment: {FeedbackComment}");
	}
}

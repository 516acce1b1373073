/*
 * Holds the current summary-settings popup view model. Show builds it from the meeting's title,
 * participants, services and template editor, plus the summary-language options taken from the
 * app-wide service provider. The background and close clicks clear it through Dismiss. The private
 * setter limits changes to Show and Dismiss.
 */
using Avalonia.Collections;
using AlbeMex.Models;
using AlbeMex.Models.ResponseModels;
using AlbeMex.Services;
using AlbeMex.Services.ApiService;
using AlbeMex.Utils;
using AlbeMex.ViewModels.Pages.ReviewMeeting;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;

namespace AlbeMex.ViewModels.Overlays;

public class PopupSummarySettingViewManager : ViewModelBase
{
	private PopupSummarySettingViewModel? _viewModel;

	public PopupSummarySettingViewManager()
	{

	}

	public PopupSummarySettingViewModel? ViewModel { get => _viewModel; private set => this.RaiseAndSetIfChanged(ref _viewModel, value); }

	public void ClickBackgroundCommand() => Dismiss();

	public void ClickCloseCommand() => Dismiss();

	internal void Dismiss()
	{
		ViewModel = null;
	}

	internal void Show(string meetingTitle, AvaloniaList<SpeakerModel> participants, int meetingId, TabSummaryViewModel tabSummaryViewModel, IValvaTorpiService valvaTorpiService, ErrorViewManager errorViewManager, IProcessHelper processHelper, INavigationManager navigationManager, ILocalStorageService localStorageService, PopupTemplateEditorViewManager popupTemplateEditorViewManager)
	{
		// Language options are resolved on each Show; GetRequiredService throws if AppConfigModel
		// is not registered.
		ViewModel = new PopupSummarySettingViewModel(this, meetingTitle, participants, meetingId,
			tabSummaryViewModel, valvaTorpiService, errorViewManager, processHelper, localStorageService, navigationManager,
			App.ServiceProvider.GetRequiredService<AppConfigModel>().SummaryLanguageOptions, popupTemplateEditorViewManager);
	}
}

/*
 * Shows one application error at a time and runs retry work supplied by callers. Callers subscribe
 * to OnRetry and then call Show. Retry, restart and dismiss all end by clearing the view model and
 * resetting OnRetry to a no-op, so handlers never carry over to the next error.
 */
using System.Reactive;
using AlbeMex.Models;
using AlbeMex.Services;
using AlbeMex.ViewModels.Pages.ReviewMeeting;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;

namespace AlbeMex.ViewModels.Overlays;

public class ErrorViewManager : ViewModelBase
{
    private readonly OverlayModel _overlay;
    private ErrorViewModel? _viewModel;

    public ErrorViewManager(OverlayModel overlay)
    {
        _overlay = overlay;
        // Starting with an empty delegate lets OnClickRetry invoke it without a null check.
        OnRetry = () => { };
    }

    public ErrorViewModel? ViewModel
    {
        get => _viewModel;
        set => this.RaiseAndSetIfChanged(ref _viewModel, value);
    }

    // Custom delegate type for retry callbacks
    public event ErrorViewRetryDelegate OnRetry;

    public void Show(AppException appError)
    {
        ViewModel = new ErrorViewModel(this)
        {
            Error = appError
        };
    }

    public void OnClickRetry()
    {
        // Handlers run before Dismiss, so a handler that subscribes again synchronously is wiped
        // by the reset that follows.
        OnRetry();
        Dismiss();
    }

    public void OnClickRestart()
    {
        Dismiss();
        _overlay.ClearAll();
        var navigationManager = App.ServiceProvider.GetRequiredService<INavigationManager>();
        if (navigationManager.CurrentPage?.ViewModel is PageReviewMeetingViewModel reviewMeetingViewModel)
        {
            reviewMeetingViewModel.StopAudio();
        }
        navigationManager.ResetRouterAndOnFocus();
    }

    public void Dismiss()
    {
        ViewModel = null;
        OnRetry = () => { };
    }

    public delegate void ErrorViewRetryDelegate();
}

/*
 * Owns the lifetime of the non-realtime recording popup. Show enables the sleep inhibitor,
 * disables the record buttons on the lobby's Home and MeetingList tabs, creates the popup view
 * model with Dismiss as its close callback, and marks the recorder running; Dismiss undoes each
 * step and clears ViewModel.
 */
using Avalonia.Threading;
using AlbeMex.Models;
using AlbeMex.Services;
using AlbeMex.Utils;
using AlbeMex.ViewModels.Pages;
using AlbeMex.ViewModels.Pages.Lobby;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;

namespace AlbeMex.ViewModels.Overlays;

public class PopupRecordNonRealtimeMeetingViewManager : ViewModelBase
{
    public PopupRecordNonRealtimeMeetingViewManager(
        GlobalStateModel globalState,
        OverlayModel overlay)
    {
        _globalState = globalState;
        _overlay = overlay;
    }

    public PopupRecordNonRealtimeMeetingViewModel? ViewModel
    {
        get => _viewModel;
        set => this.RaiseAndSetIfChanged(ref _viewModel, value);
    }

    public void Show()
    {
        App.SleepInhibitor?.Enable("App is running");

        // The lobby is found by using the PageName.Lobby value as an index into the navigation
        // manager's pages; if that view model is not a PageLobbyViewModel, the buttons are left
        // unchanged.
        var pageLobby = App.ServiceProvider!.GetRequiredService<INavigationManager>().Pages[(int)PageName.Lobby].ViewModel;
        if (pageLobby is PageLobbyViewModel lobbyViewModel)
        {
            lobbyViewModel.TabContents.Home.IsEnabledRecord = false;
            lobbyViewModel.TabContents.MeetingList.IsEnabledRecord = false;
        }

        ViewModel = new PopupRecordNonRealtimeMeetingViewModel(Dismiss, _overlay, _globalState);
        _globalState.IsRecorderRunning = true;
    }

    public void Dismiss()
    {
        App.SleepInhibitor?.Disable();

        var pageLobby = App.ServiceProvider!.GetRequiredService<INavigationManager>().Pages[(int)PageName.Lobby].ViewModel;
        if (pageLobby is PageLobbyViewModel lobbyViewModel)
        {
            lobbyViewModel.TabContents.Home.IsEnabledRecord = true;
            lobbyViewModel.TabContents.MeetingList.IsEnabledRecord = true;
        }

        ViewModel = null;
        _globalState.IsRecorderRunning = false;
    }

    /// <summary>
    /// 後始末を行いポップアップを閉じる
    /// </summary>
    public void ForceDismiss()
    {
        // Does nothing when no popup is open; otherwise lets the view model clean up before the
        // shared Dismiss runs.
        if (ViewModel == null) return;
        ViewModel.ForceDismiss();
        Dismiss();
    }

    GlobalStateModel _globalState;
    OverlayModel _overlay;
    PopupRecordNonRealtimeMeetingViewModel? _viewModel = null;
}

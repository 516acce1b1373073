/*
 * Drives a meeting filter popup: Show stores the meeting list and builds a view model for it, and
 * Dismiss clears ViewModel to null. A background click and the close button both dismiss, and
 * Reset makes every stored meeting visible again before dismissing.
 */
using Avalonia.Collections;
using AlbeMex.Models;
using ReactiveUI;
using System.Windows.Input;

namespace AlbeMex.ViewModels.Overlays;

public class PopupFilterMeetingsViewManager : ViewModelBase
{
    #region members

    private PopupFilterMeetingsViewModel _viewModel;

    private AvaloniaList<MeetingContentModel> _meetings;

    #endregion members

    #region constructor

    public PopupFilterMeetingsViewManager()
    {
        ClickBackgroundCommand = ReactiveCommand.Create(Dismiss);
        ClickCloseCommand = ReactiveCommand.Create(Dismiss);
        ResetCommand = ReactiveCommand.Create(Reset);
    }

    #endregion constructor

    #region commands

    public ICommand ClickBackgroundCommand { get; }

    public ICommand ClickCloseCommand { get; }

    public ICommand ResetCommand { get; }

    public PopupFilterMeetingsViewModel ViewModel
    {
        get => _viewModel;
        // Raises a change notification only when the reference actually changes.
        set => this.RaiseAndSetIfChanged(ref _viewModel, value);
    }

    #endregion commands

    #region public methods

    internal void Show(AvaloniaList<MeetingContentModel> meetings)
    {
        _meetings = meetings;
        // Each call builds a new view model over the same list object that Reset later walks.
        ViewModel = new PopupFilterMeetingsViewModel(this, meetings);
    }

    internal void Reset()
    {
        // Show must have run first, since _meetings is only set there.
        foreach (var meeting in _meetings) meeting.IsVisible = true;
        Dismiss();
    }

    internal void Dismiss()
    {
        ViewModel = null;
    }

    #endregion public methods
}

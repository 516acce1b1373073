/*
 * Backs the meeting-filter popup, which keeps a search text, a date range and three status
 * toggles. When applied, it sets IsVisible on each meeting in the shared list in place instead of
 * building a new list. The date range defaults to the year ending today, and the same span sets
 * the picker limits. The date texts show a placeholder until a date is picked, and applying closes
 * the popup through the manager.
 */
using Avalonia.Collections;
using AlbeMex.Models;
using ReactiveUI;
using System;
using System.Windows.Input;

namespace AlbeMex.ViewModels.Overlays;

public class PopupFilterMeetingsViewModel : ViewModelBase
{
    #region members

    private readonly AvaloniaList<MeetingContentModel> _meetings;

    private DateTime _selectedEndDate;

    private DateTime _selectedStartDate;

    private bool _isFailedChecked;

    private bool _isFinishedChecked;

    private bool _isProcessingChecked;

    private string _endDateText = Assets.Resources.PopupFilterMeetingsPleaseSelectDate;

    private string _searchText = string.Empty;

    private string _startDateText = Assets.Resources.PopupFilterMeetingsPleaseSelectDate;

    #endregion members

    #region constructor

    public PopupFilterMeetingsViewModel(PopupFilterMeetingsViewManager popupFilterMeetingsViewManager, AvaloniaList<MeetingContentModel> meetings)
    {
        _meetings = meetings;
        Manager = popupFilterMeetingsViewManager;
        ClickFinishedButtonCommand = ReactiveCommand.Create(ToggleIsFinishedChecked);
        ClickFailedButtonCommand = ReactiveCommand.Create(ToggleIsFailedChecked);
        ClickProcessingButtonCommand = ReactiveCommand.Create(ToggleIsProcessingChecked);
        ApplyCommand = ReactiveCommand.Create(FilterMeetings);
        // The end date and its maximum are today, and the start date and its minimum are one year
        // earlier, so the range first covers the past year.
        _selectedEndDate = MaxValueOfEndDate = DateTime.Today;
        _selectedStartDate = MinValueOfStartDate = MaxValueOfEndDate.AddYears(-1);
    }

    #endregion constructor

    #region commands

    public PopupFilterMeetingsViewManager Manager { get; }

    public ICommand ClickFinishedButtonCommand { get; }

    public ICommand ClickFailedButtonCommand { get; }

    public ICommand ClickProcessingButtonCommand { get; }

    public ICommand ApplyCommand { get; }

    #endregion commands

    #region properties

    public string SearchText
    {
        get => _searchText;
        set => this.RaiseAndSetIfChanged(ref _searchText, value);
    }

    public string StartDateText
    {
        get => _startDateText;
        set => this.RaiseAndSetIfChanged(ref _startDateText, value);
    }

    public string EndDateText
    {
        get => _endDateText;
        set => this.RaiseAndSetIfChanged(ref _endDateText, value);
    }

    public DateTime MinValueOfStartDate { get; }

    public DateTime MaxValueOfEndDate { get; }

    public DateTime SelectedStartDate
    {
        get => _selectedStartDate;
        set
        {
            this.RaiseAndSetIfChanged(ref _selectedStartDate, value);
            // Setting a date replaces the placeholder with a yyyy-MM-dd string; setting the same
            // date again still rewrites the text.
            StartDateText = SelectedStartDate.ToString("yyyy-MM-dd");
        }
    }

    public DateTime SelectedEndDate
    {
        get => _selectedEndDate;
        set
        {
            this.RaiseAndSetIfChanged(ref _selectedEndDate, value);
            EndDateText = SelectedEndDate.ToString("yyyy-MM-dd");
        }
    }

    public bool IsFinishedChecked
    {
        get => _isFinishedChecked;
        set => this.RaiseAndSetIfChanged(ref _isFinishedChecked, value);
    }

    public bool IsFailedChecked
    {
        get => _isFailedChecked;
        set => this.RaiseAndSetIfChanged(ref _isFailedChecked, value);
    }

    public bool IsProcessingChecked
    {
        get => _isProcessingChecked;
        set => this.RaiseAndSetIfChanged(ref _isProcessingChecked, value);
    }

    #endregion properties

    #region private methods

    private void ToggleIsFinishedChecked()
    {
        IsFinishedChecked = !IsFinishedChecked;
    }

    private void ToggleIsFailedChecked()
    {
        IsFailedChecked = !IsFailedChecked;
    }

    private void ToggleIsProcessingChecked()
    {
        IsProcessingChecked = !IsProcessingChecked;
    }

    #endregion private methods

    #region public methods

    public void FilterMeetings()
    {
        foreach (var meeting in _meetings)
        {
            var shouldShow = true;
            // The name match is an ordinal, case-sensitive substring search, so "Sync" does not
            // match "weekly sync".
            if (SearchText != string.Empty && !meeting.Name.Contains(SearchText))
            {
                shouldShow = false;
            }

            var createdAt = meeting.CreatedAt;
            // Meetings without a creation date are never hidden by the date range.
            if (createdAt.HasValue)
            {
                var createdAtDate = createdAt.Value.Date;
                // Both bounds are inclusive and use the meeting's date part, so a meeting created
                // late on the end day still passes when SelectedEndDate is midnight of that day.
                if (createdAtDate < SelectedStartDate || createdAtDate > SelectedEndDate)
                {
                    shouldShow = false;
                }
            }

            var meetingStatus = meeting.Status;
            // With no status toggle on, every status passes; once any toggle is on, the unchecked
            // statuses are hidden. The processing toggle covers both None and Processing, e.g.
            // checking only Failed hides Finished, None and Processing meetings.
            if (IsFailedChecked || IsFinishedChecked || IsProcessingChecked)
            {
                if ((!IsFailedChecked && meetingStatus == Status.Failed)
                    || (!IsFinishedChecked && meetingStatus == Status.Finished)
                    || (!IsProcessingChecked && (meetingStatus == Status.None || meetingStatus == Status.Processing)))
                {
                    shouldShow = false;
                }
            }

            // Only meetings whose visibility actually changes are reassigned.
            if (meeting.IsVisible != shouldShow)
            {
                meeting.IsVisible = shouldShow;
            }
        }

        // The popup closes after every apply, and all meetings are evaluated again each time, so
        // meetings hidden earlier can reappear.
        Manager.Dismiss();
    }

    #endregion public methods
}

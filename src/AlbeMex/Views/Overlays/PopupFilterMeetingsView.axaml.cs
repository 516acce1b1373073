/*
 * Handles taps on two calendars in a meeting filter popup. When a tap lands on a day button, the
 * calendar's selected date is copied into the view model's start or end date and that button's
 * flyout closes. Taps elsewhere, such as on headers or arrows, change nothing.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using AlbeMex.ViewModels.Overlays;

namespace AlbeMex.Views.Overlays;

public partial class PopupFilterMeetingsView : UserControl
{
    public PopupFilterMeetingsView()
    {
        InitializeComponent();
    }
    
    private void OnStartCalendarTapped(object? sender, TappedEventArgs e)
    {
        if (sender is not Calendar calendar)
        {
            return;
        }

        // The cast and the forced SelectedDate read assume the DataContext is this view model and
        // that tapping a day has already selected a date.
        if (IsTappedOnCalendarDayButton(calendar, e))
        {
            ((PopupFilterMeetingsViewModel)DataContext!).SelectedStartDate = calendar.SelectedDate!.Value;
            StartDateButton.Flyout?.Hide();
        }
    }

    private void OnEndCalendarTapped(object? sender, TappedEventArgs e)
    {
        if (sender is not Calendar calendar)
        {
            return;
        }

        if (IsTappedOnCalendarDayButton(calendar, e))
        {
            ((PopupFilterMeetingsViewModel)DataContext!).SelectedEndDate = calendar.SelectedDate!.Value;
            EndDateButton.Flyout?.Hide();
        }
    }
    
    private static bool IsTappedOnCalendarDayButton(Calendar calendar, TappedEventArgs e)
    {
        // Hit-testing returns the innermost element under the tap, which may be text inside the
        // button, so the loop climbs parents until it finds a day button or runs out.
        var visual = calendar.InputHitTest(e.GetPosition(calendar)) as Visual;

        while (visual != null)
        {
            if (visual is CalendarDayButton)
            {
                return true;
            }

            visual = visual.GetVisualParent();
        }

        return false;
    }
}

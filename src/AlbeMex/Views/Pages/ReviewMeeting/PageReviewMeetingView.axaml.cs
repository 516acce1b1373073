/*
 * Switches the meeting title between a read-only text block and an editable text box, and passes
 * the participants grid width to the view model. Clicking the block hides it and focuses the box;
 * pressing Enter or leaving the box swaps them back.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using AlbeMex.ViewModels.Pages.ReviewMeeting;
using System;

namespace AlbeMex.Views.Pages.ReviewMeeting;

public partial class PageReviewMeetingView : UserControl
{
    private readonly TextBlock _readonlyMeetingTitle;
    private readonly TextBox _editableMeetingTitle;

    public PageReviewMeetingView()
    {
        // Must run before the name lookups below, because it creates the named controls they find.
        InitializeComponent();

        _readonlyMeetingTitle = this.FindControl<TextBlock>("ReadonlyMeetingTitle");
        _readonlyMeetingTitle.PointerPressed += OnTextBlockClicked;

        _editableMeetingTitle = this.FindControl<TextBox>("EditableMeetingTitle");
        _editableMeetingTitle.KeyDown += OnTextBoxKeyDown;
        _editableMeetingTitle.LostFocus += OnTextBoxLostFocus;
    }

    private void OnTextBlockClicked(object sender, PointerPressedEventArgs e)
        => OnEditMeetingTitleClicked(sender, e);

    private void OnEditMeetingTitleClicked(object sender, RoutedEventArgs e)
    {
        _readonlyMeetingTitle.IsVisible = false;
        _editableMeetingTitle.IsVisible = true;
        _editableMeetingTitle.Focus();
    }

    private void OnTextBoxKeyDown(object sender, KeyEventArgs e)
    {
        // Enter ends editing through the same path as losing focus, and other keys are ignored
        // here.
        if (e.Key == Key.Enter)
            OnTextBoxLostFocus(sender, e);
    }

    private void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
    {
        _editableMeetingTitle.IsVisible = false;
        _readonlyMeetingTitle.IsVisible = true;
    }

    private void OnParticipantsGridLayoutUpdated(object sender, EventArgs e)
    {
        if (sender is Grid grid)
        {
            double width = grid.Bounds.Width;
            // For a grid 300 wide, ParticipantsMaxWidth becomes 274; with another DataContext
            // nothing is set.
            if (DataContext is PageReviewMeetingViewModel vm)
            {
                vm.ParticipantsMaxWidth = width - 26; // Horizontal paddings of participants items offset
            }
        }
    }
}

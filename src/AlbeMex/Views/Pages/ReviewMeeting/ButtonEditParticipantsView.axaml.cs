/*
 * Code-behind for a flyout that edits or merges participants. The view model's merge and
 * cancel-merge commands hide or reopen the button's flyout. Clicking a participant's name starts
 * an edit, but only outside merge mode, and any edit already open is saved or restored first.
 * Clicking a participant's border toggles its check mark, but only in merge mode. Enter in the
 * name box saves or restores the current edit.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.ReactiveUI;
using Avalonia.Threading;
using AlbeMex.Models;
using AlbeMex.ViewModels.Pages.ReviewMeeting;
using ReactiveUI;

namespace AlbeMex.Views.Pages.ReviewMeeting;

public partial class ButtonEditParticipantsView : ReactiveUserControl<ButtonEditParticipantsViewModel>
{
    public ButtonEditParticipantsView()
    {
        InitializeComponent();

        // The commands are wired only if DataContext is already the view model when the view
        // activates.
        this.WhenActivated(disposableRegister =>
        {
            if (DataContext is ButtonEditParticipantsViewModel viewModel)
            {
                viewModel.MergeParticipantsCommand
                    .Subscribe(_ =>
                    {
                        Button.Flyout?.Hide();
                    });

                viewModel.CancelMergeParticipantsCommand
                    .Subscribe(_ =>
                    {
                        // Cancelling a merge reopens the flyout, anchored on the button.
                        Button.Flyout?.ShowAt(Button);
                    });
            }
        });
    }

    private void CloseImagePointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (DataContext is ButtonEditParticipantsViewModel viewModel)
        {
            // While merging, the flyout stays open and closing only resets the participant states.
            if (viewModel.IsMergingParticipants == false)
            {
                Button.Flyout?.Hide();
            }

            viewModel.ResetParticipantStates();
        }
    }

    private void ParticipantTextBoxKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key is Key.Enter
            && DataContext is ButtonEditParticipantsViewModel viewModel)
        {
            // The save or restore runs on a pool thread, and the task is not awaited, so the key
            // handler returns at once.
            _ = Task.Run(viewModel.UpdateOrRestoreParticipantAsync);
        }
    }

    // The name's text box takes the keys as soon as it shows (else Enter clicks the focused merge button).
    private void ParticipantTextBoxPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        if (e.Property == IsVisibleProperty && e.NewValue is true)
            ((TextBox)sender!).Focus();
    }

    private void ParticipantTextBlockPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (sender is TextBlock textBlock
            && textBlock.DataContext is SpeakerModel participant
            && DataContext is ButtonEditParticipantsViewModel viewModel)
        {
            if (viewModel.IsMergingParticipants == true)
            {
                return;
            }

            if (viewModel.HasEditingParticipant())
            {
                // The pending edit must finish before the clicked participant becomes the edited
                // one, so both steps run in order on the UI thread.
                _ = Dispatcher.UIThread.InvokeAsync(
                    async () =>
                    {
                        await viewModel.UpdateOrRestoreParticipantAsync();
                        StoreOriginalSpeakerIdAndSetParticipantEditing(viewModel, participant);
                    });
            }
            else
            {
                StoreOriginalSpeakerIdAndSetParticipantEditing(viewModel, participant);
            }
        }
    }

    private static void StoreOriginalSpeakerIdAndSetParticipantEditing(
        ButtonEditParticipantsViewModel viewModel,
        SpeakerModel participant)
    {
        participant.Editing = true;
        // Keeps the speaker id from before the edit, looked up by the participant's index, for
        // UpdateOrRestoreParticipantAsync.
        viewModel.OriginalSpeakerIdForEditing = viewModel.GetSpeakerId(participant.SpeakerIndex);
    }

    private void ParticipantBorderPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (sender is Border border
            && border.DataContext is SpeakerModel participant
            && DataContext is ButtonEditParticipantsViewModel viewModel)
        {
            // Border clicks change the selection only in merge mode.
            if (viewModel.IsMergingParticipants == false)
            {
                return;
            }

            participant.IsChecked = !participant.IsChecked;
            var participants = viewModel.PageReviewMeetingViewModel.TabContents.Speech.Participants;
            // Rechecks every participant of the speech tab, so the flag stays true while at least
            // one is still checked.
            viewModel.HasCheckedParticipant = participants.Any(x => x.IsChecked);
        }
    }
}

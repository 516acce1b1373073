/*
 * Handles renaming and merging of meeting participants on the review page, working directly on the
 * speech tab's Participants list and Sentences. Merging takes two steps: MergeCommand marks one
 * speaker as the target, then MergeParticipantsCommand asks for confirmation before moving
 * sentences from the checked speakers to the target. UpdateOrRestoreParticipantAsync either
 * applies an edited id to matching sentences or restores the original id. After either change, the
 * transcript is reloaded and the translation speakers are refreshed from it.
 */
using Avalonia.Collections;
using AlbeMex.Assets;
using AlbeMex.Models;
using AlbeMex.ViewModels.Overlays;
using ReactiveUI;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace AlbeMex.ViewModels.Pages.ReviewMeeting;

public class ButtonEditParticipantsViewModel : ViewModelBase
{
    private bool _isMergingParticipants;
    private bool _hasCheckedParticipant;
    /// <summary>
    /// Holds the speaker id from before editing; UpdateOrRestoreParticipantAsync puts it back when
    /// the edited id is empty or already taken.
    /// </summary>
    private string _originalSpeakerIdForEditing = string.Empty;

    public ButtonEditParticipantsViewModel(PageReviewMeetingViewModel pageReviewMeetingViewModel, PopupViewManager popupViewManager)
    {
        this.PageReviewMeetingViewModel = pageReviewMeetingViewModel;

        // MergeParticipantsAsync takes the first participant with IsMergeTarget set as the target;
        // this also turns off Editing on every participant.
        MergeCommand = ReactiveCommand.Create((SpeakerModel speaker) =>
        {
            IsMergingParticipants = true;
            speaker.IsMergeTarget = true;
            foreach (var item in this.PageReviewMeetingViewModel.TabContents.Speech.Participants)
            {
                item.Editing = false;
            }
        });

        CancelMergeParticipantsCommand = ReactiveCommand.Create(() => { });

        // The WhenAnyValue observable is the canExecute argument, so the command stays disabled
        // until HasCheckedParticipant is true.
        MergeParticipantsCommand = ReactiveCommand.Create(() =>
        {
            // Confirming merges first and then clears all edit, target and check flags; cancelling
            // only runs the cancel command.
            popupViewManager.OnConfirm += async () =>
            {
                await MergeParticipantsAsync();
                ResetParticipantStates();
            };
            popupViewManager.OnCancel += () =>
            {
                CancelMergeParticipantsCommand.Execute().Subscribe();
            };
            popupViewManager.Show(new PopupProperty()
            {
                ConfirmButtonTitle = Resources.PageReviewMeetingMerge,
                Description = Resources.PageReviewMeetingMergeParticipantsDescription,
                Title = Resources.PageReviewMeetingMergeParticipantsTitle,
            });
        }, this.WhenAnyValue(x => x.HasCheckedParticipant));
    }

    private async Task MergeParticipantsAsync()
    {
        AvaloniaList<SpeakerModel> speakers = this.PageReviewMeetingViewModel.TabContents.Speech.Participants;
        // First throws if no participant is marked as the merge target.
        var mergeTargetParticipant = speakers.First(x => x.IsMergeTarget);
        var checkedParticipants = speakers.Where(x => x.IsChecked).ToList();

        foreach (var checkedParticipant in checkedParticipants)
        {
            // 統合元と一致する speakerId を持つ transcript を、統合先の speakerId を持つように変更する
            foreach (var transcript in this.PageReviewMeetingViewModel.TabContents.Speech.Sentences.Where(x => x.SpeakerIndex == checkedParticipant.SpeakerIndex))
            {
                // Sentences are matched by SpeakerIndex, so both fields are copied; e.g. merging
                // index 2 into index 0 gives its sentences index 0 and the target's id.
                transcript.SpeakerId = mergeTargetParticipant.SpeakerId;
                transcript.SpeakerIndex = mergeTargetParticipant.SpeakerIndex;
            }
            // Removing here works because the loop walks the ToList copy rather than speakers
            // itself.
            speakers.Remove(checkedParticipant);
        }
        // The reload and translation update run once, after all checked participants are merged.
        await this.PageReviewMeetingViewModel.TabContents.Speech.ReloadTranscriptAsync();
        this.PageReviewMeetingViewModel.TabContents.Translation.ReplaceSpeakerByTranscript();
    }

    public PageReviewMeetingViewModel PageReviewMeetingViewModel { get; }

    public ICommand MergeCommand { get; }

    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> CancelMergeParticipantsCommand { get; }

    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> MergeParticipantsCommand { get; }

    public string OriginalSpeakerIdForEditing
    {
        get => _originalSpeakerIdForEditing;
        set => this.RaiseAndSetIfChanged(ref _originalSpeakerIdForEditing, value);
    }

    public bool IsMergingParticipants
    {
        get => _isMergingParticipants;
        set => this.RaiseAndSetIfChanged(ref _isMergingParticipants, value);
    }

    public bool HasCheckedParticipant
    {
        get => _hasCheckedParticipant;
        set => this.RaiseAndSetIfChanged(ref _hasCheckedParticipant, value);
    }

    public async Task UpdateOrRestoreParticipantAsync()
    {
        // Precondition: some participant must have Editing set; otherwise Value throws
        // InvalidOperationException.
        var speakerIndex = GetEditingSpeakerIndex()!.Value;
        // A new model replaces the old one instead of changing it, and only SpeakerIndex and
        // SpeakerId are set on it.
        var participant = new SpeakerModel { SpeakerIndex = speakerIndex };

        string newSpeakerId = GetSpeakerId(speakerIndex);
        // The id is accepted only if it is non-empty and no other index holds it; e.g. renaming
        // index 1 to an id used by index 3 restores OriginalSpeakerIdForEditing.
        if (newSpeakerId != string.Empty && !PageReviewMeetingViewModel.TabContents.Speech.Participants.Any(x => x.SpeakerIndex != speakerIndex && x.SpeakerId == newSpeakerId))
        {
            // 更新先と全く一致する speakerId を持っていない場合 → 更新成功
            participant.SpeakerId = newSpeakerId;
            await UpdateSpeakerIdOfSentencesAsync(speakerIndex, newSpeakerId);
        }
        else
        {
            // 一致する speakerId がある場合 → 更新せず、editing の speakerId を元に戻す
            participant.SpeakerId = OriginalSpeakerIdForEditing;
        }
        ReplaceParticipant(speakerIndex, participant);
    }

    private int? GetEditingSpeakerIndex()
    {
        return PageReviewMeetingViewModel.TabContents.Speech.Participants.FirstOrDefault(x => x.Editing)?.SpeakerIndex;
    }

    public string GetSpeakerId(int speakerIndex)
    {
        return GetParticipant(speakerIndex).SpeakerId;
    }

    public SpeakerModel GetParticipant(int speakerIndex)
    {
        // First throws if no participant has the given index.
        return PageReviewMeetingViewModel.TabContents.Speech.Participants.First(x => x.SpeakerIndex == speakerIndex);
    }

    private async Task UpdateSpeakerIdOfSentencesAsync(int speakerIndex, string newSpeakerId)
    {
        foreach (var transcript in this.PageReviewMeetingViewModel.TabContents.Speech.Sentences.Where(x => x.SpeakerIndex == speakerIndex))
        {
            transcript.SpeakerId = newSpeakerId;
        }
        await this.PageReviewMeetingViewModel.TabContents.Speech.ReloadTranscriptAsync();
        this.PageReviewMeetingViewModel.TabContents.Translation.ReplaceSpeakerByTranscript();
    }

    private void ReplaceParticipant(int speakerIndex, SpeakerModel speakerModel)
    {
        // Removing and then inserting at the same index swaps the instance while keeping list
        // order, and raises collection change notifications.
        var index = this.PageReviewMeetingViewModel.TabContents.Speech.Participants.IndexOf(GetParticipant(speakerIndex));
        this.PageReviewMeetingViewModel.TabContents.Speech.Participants.RemoveAt(index);
        this.PageReviewMeetingViewModel.TabContents.Speech.Participants.Insert(index, speakerModel);
    }

    public bool HasEditingParticipant()
    {
        return PageReviewMeetingViewModel.TabContents.Speech.Participants.Any(x => x.Editing);
    }

    /// <summary>
    /// Called after a confirmed merge; clears the page-level flags and each participant's edit,
    /// target and check flags.
    /// </summary>
    public void ResetParticipantStates()
    {
        IsMergingParticipants = false;
        HasCheckedParticipant = false;
        foreach (var item in PageReviewMeetingViewModel.TabContents.Speech.Participants)
        {
            item.Editing = false;
            item.IsMergeTarget = false;
            item.IsChecked = false;
        }
    }
}

/*
 * Backs a popup that picks a target language and turns live translation on. The options are the
 * configured translation languages minus any live source language, and the selection starts on the
 * current target or else on the first option. Starting dismisses the popup, stores the chosen key
 * on the model and in local storage, enables translation and asks the caller to translate
 * sentences that have no translation yet. Closing dismisses the popup and turns both the toggle
 * and translation off.
 */
using AlbeMex.Assets;
using AlbeMex.Models;
using AlbeMex.Services;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Input;

namespace AlbeMex.ViewModels.Overlays
{
    public class PopupEnableLiveTranslationViewModel : ViewModelBase
    {
        private int _selectedLanguageIndex;

        #region constructor

        public PopupEnableLiveTranslationViewModel(LiveTranslationModel liveTranslation,
            Action dismiss, ILocalStorageService localStorageService, Action translateSentencesWithEmptyTranslation,
            List<LanguageOptionModel> translationLanguageOptions, IEnumerable<string> liveSourceLanguages)
        {
            LiveTranslation = liveTranslation;

            ClickBackgroundCommand = ReactiveCommand.Create(() => { DismissAndDisableLiveTranslation(dismiss); });
            ClickCloseButtonCommand = ReactiveCommand.Create(() => { DismissAndDisableLiveTranslation(dismiss); });

            // The command can run only while LiveTranslation.IsToggleEnabled is true, because that
            // observed value gates execution.
            ClickStartTranslationCommand = ReactiveCommand.Create(() =>
                {
                    dismiss();
                    var targetLanguage = LanguageOptions[SelectedLanguageIndex].Key;
                    LiveTranslation.TargetLanguage = targetLanguage;
                    localStorageService.SetData(targetLanguage: targetLanguage);
                    LiveTranslation.IsEnabled = true;
                    translateSentencesWithEmptyTranslation();
                },
                this.WhenAnyValue(vm => vm.LiveTranslation.IsToggleEnabled)
            );

            LanguageOptions = translationLanguageOptions.Where(x => !liveSourceLanguages.Contains(x.Key)).ToList();
            // FindIndex yields -1 when the current target is not among the options, e.g. when it
            // is also a live source language. The selection then falls back to the first option,
            // or stays -1 if the list is empty.
            SelectedLanguageIndex = LanguageOptions.FindIndex(x => x.Key == LiveTranslation.TargetLanguage);
            if (SelectedLanguageIndex == -1 && LanguageOptions.Count > 0)
            {
                SelectedLanguageIndex = 0;
            }
        }

        #endregion constructor

        #region commands

        public LiveTranslationModel LiveTranslation { get; }

        public ICommand ClickBackgroundCommand { get; }

        public ICommand ClickCloseButtonCommand { get; }

        public ICommand ClickStartTranslationCommand { get; }

        public List<LanguageOptionModel> LanguageOptions { get; }

        public int SelectedLanguageIndex
        {
            get => _selectedLanguageIndex;
            set => this.RaiseAndSetIfChanged(ref _selectedLanguageIndex, value);
        }

        #endregion commands

        #region private methods

        private void DismissAndDisableLiveTranslation(Action dismiss)
        {
            dismiss();
            // The chained assignment sets IsEnabled to false first, then IsToggleEnabled.
            LiveTranslation.IsToggleEnabled = LiveTranslation.IsEnabled = false;
        }
        #endregion private methods
    }
}

/*
 * Holds the live-translation popup currently shown, or null when it is closed. Show builds a new
 * view model from the live translation state, the storage service, the retranslation callback and
 * the live source languages. It takes the target language options from the app configuration,
 * resolved through the global service provider, so that configuration must be registered before
 * Show is called.
 */
using AlbeMex.Assets;
using AlbeMex.Models;
using AlbeMex.Services;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using System;
using System.Collections.Generic;

namespace AlbeMex.ViewModels.Overlays;

public class PopupEnableLiveTranslationViewManager : ViewModelBase
{
    #region members

    private PopupEnableLiveTranslationViewModel _viewModel;

    #endregion members

    #region properties

    public PopupEnableLiveTranslationViewModel ViewModel
    {
        get => _viewModel;
        set => this.RaiseAndSetIfChanged(ref _viewModel, value);
    }

    #endregion properties

    #region public methods

    internal void Dismiss()
    {
        ViewModel = null;
    }

    internal void Show(LiveTranslationModel liveTranslation, ILocalStorageService localStorageService, Action translateSentencesWithEmptyTranslation, IEnumerable<string> liveSourceLanguages)
    {
        ViewModel = new PopupEnableLiveTranslationViewModel(liveTranslation, Dismiss, localStorageService, translateSentencesWithEmptyTranslation, App.ServiceProvider.GetRequiredService<AppConfigModel>().TranslationLanguageOptions, liveSourceLanguages);
    }

    #endregion public methods
}

/*
 * Backs the popup shown before a recording starts. It loads the saved source language, target
 * language and language mode from local storage, keeps the source-language selection within its
 * cap, writes every change back to storage, and recomputes whether the start button is enabled.
 * The constructor restores state with InitializeIndexes before hooking CollectionChanged, then
 * runs OnSelectedSourceLanguagesChanged once by hand so option enablement, mode and storage match
 * the restored selection. Starting either navigates to the Record page with a JSON payload when
 * live translation is on, or opens the non-realtime popup through the overlay model, and then
 * closes this popup.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using AlbeMex.Models;
using AlbeMex.Services;
using AlbeMex.Utils;
using AlbeMex.ViewModels.Pages;
using Newtonsoft.Json.Linq;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;

namespace AlbeMex.ViewModels.Overlays;

public class PopupRecordMinutesViewModel : ViewModelBase
{
    private readonly ILocalStorageService _localStorageService;
    private readonly INavigationManager _navigationManager;
    /// <summary>
    /// Closes this popup; the same delegate backs the background and close-button commands and is
    /// called last by NavigateRecordPageAndDismissPopup.
    /// </summary>
    private readonly Action _dismiss;

    public PopupRecordMinutesViewModel(
        ILocalStorageService localStorageService,
        INavigationManager navigationManager,
        Action dismiss,
        GlobalStateModel globalState,
        AppConfigModel appConfig,
        OverlayModel overlayModel)
    {
        _localStorageService = localStorageService;
        _navigationManager = navigationManager;
        _dismiss = dismiss;

        // Kept only to reach PopupRecordNonRealtimeMeetingViewManager when recording starts
        // without live translation.
        _overlayModel = overlayModel;

        // 録音できる時間を更新（↓頻繁に変更されてしまうので、録音開始までローカル変数でキープする。）
        QuotaContents = QuotaHelpers.GetQuotaContents(globalState.Quota.AvailableQuotaSeconds);

        ClickStartRecordingCommand = ReactiveCommand.Create(NavigateRecordPageAndDismissPopup);
        ClickBackgroundCommand = ReactiveCommand.Create(dismiss);
        ClickCloseButtonCommand = ReactiveCommand.Create(dismiss);
        RemoveSourceLanguageCommand = ReactiveCommand.Create<LanguageOptionViewModel>(RemoveSourceLanguage);

        TargetLanguageOptions = appConfig.TranslationLanguageOptions;
        // Each option is wrapped in a new LanguageOptionViewModel, and the selection holds these
        // same instances, so IndexOf and Contains match by reference and IsEnabled can be toggled
        // per option.
        SourceLanguageOptions = appConfig.StreamingAsrLanguageOptions
            .Select(x => new LanguageOptionViewModel(x))
            .ToList();

        // 双方向翻訳トグルの状態を反映
        IsBidirectionalTranscriptEnabled = globalState.FeatureToggles?.BidirectionalTranscript ?? false;

        // Must be set before InitializeIndexes, which restores a secondary language only when this
        // is true, and before the first OnSelectedSourceLanguagesChanged run, which caps the
        // selection at 2 when true and 1 otherwise.
        IsBidirectionalTranscriptEnabled = globalState.FeatureToggles?.BidirectionalTranscript ?? false;

        // The handler is attached after restoring, so the adds inside InitializeIndexes raise no
        // handler calls; the manual Reset call then applies enablement, mode sync, storage writes
        // and the start check once.
        InitializeIndexes(appConfig);
        SelectedSourceLanguages.CollectionChanged += OnSelectedSourceLanguagesChanged;
        OnSelectedSourceLanguagesChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }

    /// <summary>
    /// Holds the quota text computed once in the constructor; it starts as three empty strings.
    /// </summary>
    public List<string> QuotaContents
    {
        get => _quotaContents;
        set => this.RaiseAndSetIfChanged(ref _quotaContents, value);
    }

    public ICommand ClickStartRecordingCommand { get; }
    public ICommand ClickBackgroundCommand { get; }
    public ICommand ClickCloseButtonCommand { get; }
    public ICommand RemoveSourceLanguageCommand { get; }

    /// <summary>言語オプション一覧</summary>
    public List<LanguageOptionViewModel> SourceLanguageOptions { get; }
    public List<LanguageOptionModel> TargetLanguageOptions { get; }

    /// <summary>
    /// Index of the first selected option in SourceLanguageOptions, or -1 when nothing is selected;
    /// setting an out-of-range index is ignored.
    /// </summary>
    public int SelectedSourceLanguageIndex
    {
        get
        {
            if (SelectedSourceLanguages.Count <= 0)
            {
                return -1;
            }

            return SourceLanguageOptions.IndexOf(SelectedSourceLanguages[0]);
        }
        set
        {
            if (value >= 0 && value < SourceLanguageOptions.Count)
            {
                var newOption = SourceLanguageOptions[value];

                if (SelectedSourceLanguages.FirstOrDefault() != newOption)
                {
                    // Setting replaces the whole selection with one option; Clear and Add each
                    // fire CollectionChanged, so the handler refreshes storage and enablement.
                    SelectedSourceLanguages.Clear();
                    SelectedSourceLanguages.Add(newOption);
                    this.RaisePropertyChanged(nameof(SelectedSourceLanguageIndex));
                }
            }
        }
    }

    /// <summary>選択された言語のリスト</summary>
    public ObservableCollection<LanguageOptionViewModel> SelectedSourceLanguages { get; } = new();
    
    /// <summary>SourceLanguageButtonNonRealtimeContainerの表示とマイクボタンの状態制御に使用</summary>
    public bool HasSelectedSourceLanguages => SelectedSourceLanguages.Count > 0;
    
    /// <summary>
    /// SourceLanguageの中のcontentには「SelectedSourceLanguagesString」を使用し、
    /// ツールチップには「SelectedSourceLanguages」を使ってホバー時に表示する、
    /// </summary>
    public string SelectedSourceLanguagesString =>
        SelectedSourceLanguages.Count == 0
            ? "Select Language"
            : string.Join(", ", SelectedSourceLanguages.Select(x => x.DisplayName));
    


    public int SelectedTargetLanguageIndex
    {
        get => _selectedTargetLanguageIndex;
        set
        {
            this.RaiseAndSetIfChanged(ref _selectedTargetLanguageIndex, value);
            // Persists the key of the option at the new index and reruns the start check, since
            // index 0 counts as no target while live translation is on.
            _localStorageService.SetData(targetLanguage: TargetLanguageOptions[value].Key);
            UpdateIsEnabledStart();
        }
    }

    /// <summary>
    /// Gates the Record-page navigation and the language-mode UI; IsLiveTranslationOpen separately
    /// gates the target-language check, and the combo box shows only when both are true.
    /// </summary>
    public bool IsLiveTranslateOpen
    {
        get => _isLiveTranslateOpen;
        set
        {
            this.RaiseAndSetIfChanged(ref _isLiveTranslateOpen, value);

            UpdateIsEnabledStart();
        }
    }

    public bool IsLiveTranslationOpen
    {
        get => _isLiveTranslationOpen;
        set
        {
            this.RaiseAndSetIfChanged(ref _isLiveTranslationOpen, value);

            UpdateIsEnabledStart();
        }
    }

    public bool IsVisibleTranslationComboBox
    {
        get => _isVisibleTranslationComboBox;
        set => this.RaiseAndSetIfChanged(ref _isVisibleTranslationComboBox, value);
    }

    public bool IsEnabledStart
    {
        get => _isEnabledStart;
        set => this.RaiseAndSetIfChanged(ref _isEnabledStart, value);
    }

    /// <summary>
    /// The setter body runs on every assignment, even with an unchanged value, so the mode is
    /// written to storage and the dependent flags and start check are refreshed each time.
    /// </summary>
    public LanguageMode SelectedLanguageMode
    {
        get => _selectedLanguageMode;
        set
        {
            this.RaiseAndSetIfChanged(ref _selectedLanguageMode, value);
            _localStorageService.SetData(languageMode: (int)value);

            // Monolingual へ切替時、言語選択を 1 件だけに揃える
            if (_selectedLanguageMode == LanguageMode.Monolingual && SelectedSourceLanguages.Count > 1)
            {
                // Each RemoveAt re-enters OnSelectedSourceLanguagesChanged, which with one item
                // left sets Monolingual again and persists the remaining language; the
                // first-selected language is the one kept.
                while (SelectedSourceLanguages.Count > 1)
                {
                    SelectedSourceLanguages.RemoveAt(SelectedSourceLanguages.Count - 1);
                }
            }

            this.RaisePropertyChanged(nameof(IsMonolingual));
            this.RaisePropertyChanged(nameof(IsBilingual));
            this.RaisePropertyChanged(nameof(IsBilingualMode));
            UpdateIsEnabledStart();
        }
    }

    public bool IsBidirectionalTranscriptEnabled
    {
        get => _isBidirectionalTranscriptEnabled;
        set => this.RaiseAndSetIfChanged(ref _isBidirectionalTranscriptEnabled, value);
    }

    /// <summary>
    /// 言語モード切り替え UI の表示制御
    /// （リアルタイム翻訳オープン かつ 双方向アップグレード適用済み）
    /// </summary>
    public bool IsLanguageModeVisible => IsLiveTranslateOpen && IsBidirectionalTranscriptEnabled;
    public bool IsBilingualMode => SelectedLanguageMode == LanguageMode.Bilingual;

    /// <summary>
    /// Radio-button style pair: setting true switches the mode, while setting false leaves it
    /// unchanged and only re-raises the partner so both buttons redraw.
    /// </summary>
    public bool IsMonolingual
    {
        get => SelectedLanguageMode == LanguageMode.Monolingual;
        set
        {
            if (value)
            {
                SelectedLanguageMode = LanguageMode.Monolingual;
            }
            this.RaisePropertyChanged(nameof(IsBilingual));
        }
    }

    /// <summary>
    /// Same pattern as IsMonolingual, for the bilingual choice.
    /// </summary>
    public bool IsBilingual
    {
        get => SelectedLanguageMode == LanguageMode.Bilingual;
        set
        {
            if (value)
            {
                SelectedLanguageMode = LanguageMode.Bilingual;
            }
            this.RaisePropertyChanged(nameof(IsMonolingual));
            this.RaisePropertyChanged(nameof(IsBilingual));
        }
    }

    private bool _isBidirectionalTranscriptEnabled;

    private List<string> _quotaContents = ["", "", ""];
    private bool _isLiveTranslateOpen;
    private bool _isLiveTranslationOpen;
    private bool _isVisibleTranslationComboBox;
    /// <summary>
    /// Starts true and is replaced by UpdateIsEnabledStart during construction.
    /// </summary>
    private bool _isEnabledStart = true;
    private int _selectedTargetLanguageIndex;
    private LanguageMode _selectedLanguageMode;
    private OverlayModel _overlayModel;

    /// <summary>
    /// Start is enabled only with at least one source language, exactly two in Bilingual mode, and
    /// a non-zero target index when live translation is on; for example, Bilingual with one
    /// language, or live translation with target index 0, disables it.
    /// </summary>
    private void UpdateIsEnabledStart()
    {
        // IsLiveTranslationOpen が true のときだけ、ターゲット言語 Index が 0 でないか（「-」でない）をチェック
        var isTargetIndexValid = !IsLiveTranslationOpen || SelectedTargetLanguageIndex != 0;

        var isLanguageModeValid = SelectedLanguageMode == LanguageMode.Monolingual || SelectedSourceLanguages.Count == 2;

        // 上記2つすべて満たす場合は有効にする
        IsEnabledStart = isTargetIndexValid && isLanguageModeValid && SelectedSourceLanguages.Count > 0;
        // Recomputed here because both live flags route through this method; IsLanguageModeVisible
        // is raised for the same reason.
        IsVisibleTranslationComboBox = IsLiveTranslationOpen && IsLiveTranslateOpen;
        this.RaisePropertyChanged(nameof(IsLanguageModeVisible));
    }

    private void InitializeIndexes(AppConfigModel appConfig)
    {
        // ローカルストレージの前回値 Key に一致する項目があれば、ソース言語の Index に随時セットする
        var selectedSourceLanguageIndex = SourceLanguageOptions.FindIndex(
            item => item.Key == _localStorageService.Data.SourceLanguage
        );
        // Falls back from the stored source-language key to the stored Language key, then to the
        // configured default index; a default outside the option range leaves the selection empty.
        if (selectedSourceLanguageIndex == -1)
        {
            selectedSourceLanguageIndex = SourceLanguageOptions.FindIndex(item => item.Key == _localStorageService.Data.Language);
        }

        var resolvedSourceIndex = selectedSourceLanguageIndex != -1
            ? selectedSourceLanguageIndex
            : appConfig.AsrSourceLanguageDefaultIndex;

        if (resolvedSourceIndex >= 0 && resolvedSourceIndex < SourceLanguageOptions.Count)
        {
            SelectedSourceLanguages.Add(SourceLanguageOptions[resolvedSourceIndex]);
        }

        // 双方向翻訳: ローカルストレージの言語モードと副言語 ID を反映
        var persistedLanguageMode = _localStorageService.Data.LanguageMode;
        // A secondary language is restored only when bidirectional transcripts are on, the stored
        // mode is Bilingual, the key is found, and it differs from the primary.
        if (IsBidirectionalTranscriptEnabled && persistedLanguageMode == (int)LanguageMode.Bilingual)
        {
            var secLang = _localStorageService.Data.SecondarySourceLanguage;
            if (!string.IsNullOrEmpty(secLang))
            {
                var idx = SourceLanguageOptions.FindIndex(item => item.Key == secLang);
                if (idx != -1 && !SelectedSourceLanguages.Contains(SourceLanguageOptions[idx]))
                {
                    SelectedSourceLanguages.Add(SourceLanguageOptions[idx]);
                }
            }
        }

        if (IsBidirectionalTranscriptEnabled
            && persistedLanguageMode == (int)LanguageMode.Bilingual
            && SelectedLanguageMode != LanguageMode.Bilingual)
        {
            // Goes through the setter, which persists the mode and runs the start check; the later
            // manual handler call still resets it to Monolingual if only one language was
            // restored.
            SelectedLanguageMode = LanguageMode.Bilingual;
        }

        var selectedTargetLanguageIndex = TargetLanguageOptions.FindIndex(
            item => item.Key == _localStorageService.Data.TargetLanguage
        );
        // Written to the field, not the property, so restoring does not write back to storage; the
        // start check later reads this field.
        _selectedTargetLanguageIndex = selectedTargetLanguageIndex != -1
            ? selectedTargetLanguageIndex
            : appConfig.AsrTargetLanguageDefaultIndex;
    }

    private void OnSelectedSourceLanguagesChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // Example: with bidirectional on and two languages selected, every other option is
        // disabled; removing one drops the count below the cap of 2 and re-enables all options.
        var maxSelections = IsBidirectionalTranscriptEnabled ? 2 : 1;
        
        if (SelectedSourceLanguages.Count >= maxSelections)
        {
            // 選択数が上限に達したとき、選択されていない全ての LanguageOptionViewModel の IsEnabled を false にする
            foreach (var option in SourceLanguageOptions)
            {
                if (!SelectedSourceLanguages.Contains(option))
                {
                    option.IsEnabled = false;
                }
            }
        }
        else
        {
            // 選択数が上限未満のとき、すべての LanguageOptionViewModel の IsEnabled を true にする
            foreach (var option in SourceLanguageOptions)
            {
                option.IsEnabled = true;
            }
        }
        
        // 双方向モード下で言語が 2 件選択されていれば Bilingual、1 件なら Monolingual に自動同期
        if (SelectedSourceLanguages.Count == 2)
        {
            // A count of zero leaves the mode as it was.
            SelectedLanguageMode = LanguageMode.Bilingual;
        }
        else if (SelectedSourceLanguages.Count == 1)
        {
            SelectedLanguageMode = LanguageMode.Monolingual;
        }

        // ローカルストレージに first / second ソース言語を永続化
        if (SelectedSourceLanguages.Count > 0)
        {
            // With an empty selection the last stored primary key is kept, while the secondary key
            // is always rewritten, as empty when there is no second language or bidirectional is
            // off.
            _localStorageService.SetData(sourceLanguage: SelectedSourceLanguages[0].Key);
        }
        _localStorageService.SetData(
            secondarySourceLanguage: (IsBidirectionalTranscriptEnabled && SelectedSourceLanguages.Count > 1)
                ? SelectedSourceLanguages[1].Key
                : string.Empty);

        this.RaisePropertyChanged(nameof(SelectedSourceLanguagesString));
        this.RaisePropertyChanged(nameof(HasSelectedSourceLanguages));
        // These computed properties have no setters of their own, so they are raised here after
        // every selection change.
        this.RaisePropertyChanged(nameof(SelectedSourceLanguageIndex));
        UpdateIsEnabledStart();
    }

    private void RemoveSourceLanguage(LanguageOptionViewModel languageOption)
    {
        if (SelectedSourceLanguages.Contains(languageOption))
        {
            // Removal fires CollectionChanged, so the handler re-enables options, syncs the mode
            // and persists the change.
            SelectedSourceLanguages.Remove(languageOption);
        }
    }

    private void NavigateRecordPageAndDismissPopup()
    {
        if (IsLiveTranslateOpen)
        {
            // sourceLanguage falls back to "en-US" when nothing is selected; targetLanguage is
            // looked up by the current target index.
            var json = new JObject
            {
                ["sourceLanguage"] = SelectedSourceLanguages.FirstOrDefault()?.Key ?? "en-US",
                ["targetLanguage"] = TargetLanguageOptions[_selectedTargetLanguageIndex].Key,
                ["isLiveTranslationOpen"] = IsLiveTranslationOpen,
                ["languageMode"] = (int)SelectedLanguageMode,
            };

            // 双方向 + Bilingual 時のみ機能
            if (SelectedLanguageMode == LanguageMode.Bilingual && SelectedSourceLanguages.Count >= 2)
            {
                // Carries the first two selected keys in selection order, only in Bilingual mode
                // with at least two languages.
                json["liveSourceLanguages"] = new JArray(
                    SelectedSourceLanguages[0].Key,
                    SelectedSourceLanguages[1].Key
                );
            }

            App.Logger.Info(
                $"NavigateRecordPage sourceLanguage = {json["sourceLanguage"]} | targetLanguage = {json["targetLanguage"]} | mode = {SelectedLanguageMode}"
            );
            _navigationManager.Navigate(PageName.Record, json, true);
        }
        else
        {
            App.Logger.Info("PopupRecordNonRealtimeMeetingViewManager Show");
            _overlayModel.PopupRecordNonRealtimeMeetingViewManager.Show();
        }

        // Runs in both branches, after navigating or after showing the other popup.
        _dismiss();
    }
}

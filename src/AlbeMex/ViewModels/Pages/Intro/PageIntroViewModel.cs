/*
 * Drives the intro slideshow. Setting SelectedIndex recomputes the first-page and last-page flags
 * and recolors the page dots. Skipping goes to login and writes a flag to local storage.
 */
using System.Collections.ObjectModel;
using AlbeMex.Services;
using ReactiveUI;

namespace AlbeMex.ViewModels.Pages.Intro;

public class PageIntroViewModel : PageViewModelBase
{
    private readonly INavigationManager _navigationManager;
    private readonly ILocalStorageService _localStorageService;

    private int _selectedIndex;
    private bool _isFirstPageOfSlide;
    private bool _isLastPageOfSlide;
    /// <summary>
    /// Starts with five entries and the first one highlighted, so ItemCount must not exceed five or
    /// UpdateDotColors indexes past the end.
    /// </summary>
    private ObservableCollection<object> _dotColors;

    public PageIntroViewModel(INavigationManager navigationManager, ILocalStorageService localStorageService)
    {
        _navigationManager = navigationManager;
        _localStorageService = localStorageService;
        _isFirstPageOfSlide = true;
        _dotColors =
        [
            App.AppSettings.ThemeColor?.PrimaryMain,
            App.AppSettings.ThemeColor?.DisabledMain,
            App.AppSettings.ThemeColor?.DisabledMain,
            App.AppSettings.ThemeColor?.DisabledMain,
            App.AppSettings.ThemeColor?.DisabledMain
        ];
    }

    /// <summary>
    /// IntroPage's index
    /// </summary>
    public int SelectedIndex
    {
        get => _selectedIndex;
        set
        {
            // The field is set without a change notification for SelectedIndex itself; only the
            // derived flags and the dots notify.
            _selectedIndex = value;
            IsFirstPageOfSlide = SelectedIndex == 0;
            // ItemCount must be set before the index changes. Example: ItemCount 5 and
            // SelectedIndex 4 make IsLastPageOfSlide true and IsFirstPageOfSlide false.
            IsLastPageOfSlide = SelectedIndex == ItemCount - 1;
            UpdateDotColors();
        }
    }

    /// <summary>
    /// Is on first IntroPage
    /// </summary>
    public bool IsFirstPageOfSlide
    {
        get => _isFirstPageOfSlide;
        private set => this.RaiseAndSetIfChanged(ref _isFirstPageOfSlide, value);
    }

    /// <summary>
    /// Is on last IntroPage
    /// </summary>
    public bool IsLastPageOfSlide
    {
        get => _isLastPageOfSlide;
        private set => this.RaiseAndSetIfChanged(ref _isLastPageOfSlide, value);
    }

    /// <summary>
    /// The count of pages
    /// </summary>
    public int ItemCount { get; set; }

    /// <summary>
    /// Update dots color of IntroPage
    /// </summary>
    private void UpdateDotColors()
    {
        // Replacing the items one by one raises a collection change for each dot. Example: index 2
        // of 5 gives disabled, disabled, primary, disabled, disabled.
        for (var i = 0; i < ItemCount; i++)
        {
            if (i == SelectedIndex)
            {
                DotColors[i] = App.AppSettings.ThemeColor.PrimaryMain;
            }
            else
            {
                DotColors[i] = App.AppSettings.ThemeColor.DisabledMain;
            }
        }
    }

    /// <summary>
    /// Dot's color of each page
    /// </summary>
    public ObservableCollection<object> DotColors
    {
        get => _dotColors;
        set => this.RaiseAndSetIfChanged(ref _dotColors, value);
    }

    public void OnClickSkip()
    {
        // Navigation happens before the storage write. SetData gets true as its last argument, and
        // every other argument is null.
        _navigationManager.Navigate(PageName.Login, null, false);
        _localStorageService.SetData(null, null, null, null, null, null, true);
    }
}

/*
 * Drives the record page: inline editing of the meeting title, keeping transcript, translation and
 * sentence panes scrolled to the newest text, and restyling the hosting window for each display
 * mode. The constructor finds the named XAML controls and hooks their events. On activation it
 * subscribes to the view model's CurrentDisplayMode and passes each value to UpdateWindowMode,
 * which reconfigures the Window that is the VisualRoot. The flyout handlers only execute
 * ChangeDisplayModeCommand, so window changes arrive through that subscription. On detach the
 * window is put back to a decorated, opaque, resizable window at the default size.
 */
using AlbeMex.ViewModels.Pages.Record;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using Avalonia.Utilities;
using ReactiveUI;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia.VisualTree;
using System;
using AlbeMex.Utils;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Themes.Fluent;
using Avalonia;
using Avalonia.Threading;
using Avalonia.Rendering;
using Avalonia.Platform;
using Avalonia.Layout;
using Avalonia.Animation;
using Avalonia.Media.Transformation;
using Avalonia.Diagnostics;

namespace AlbeMex.Views.Pages.Record;

public partial class PageRecordView : ReactiveUserControl<PageRecordViewModel>
{
    /// <summary>
    /// The two title controls take turns: edit mode shows the TextBox and hides the TextBlock, and
    /// leaving edit mode reverses this.
    /// </summary>
    private readonly TextBlock _readonlyMeetingTitle;
    private readonly TextBox _editableMeetingTitle;
    /// <summary>
    /// Looked up by name on every access instead of being cached in the constructor like the title
    /// controls.
    /// </summary>
    private Button DisplayModeButton => this.FindControl<Button>("DisplayModeButton")!;

    // default size
    private const double DefaultWindowWidth = 1440d;
    private const double DefaultWindowHeight = 900d;

    // minimize size
    private const double MinimizeWindowWidthRatio = 0.8;         // 80%
    /// <summary>
    /// Used as the width only when no screen can be found for the window.
    /// </summary>
    private const double MinimizeWindowWidthDefault = 800;
    /// <summary>
    /// These bound the height while SizeToContent.Height lets the window follow its content.
    /// </summary>
    private const double MinimizeWindowMinHeight = 122;
    private const double MinimizeWindowMaxHeight = 800;

    /// <summary>
    /// Enters edit mode and focuses the box so typing goes straight in. OnTextBoxLostFocus switches
    /// back.
    /// </summary>
    private void OnEditMeetingTitleClicked(object? sender, RoutedEventArgs e)
    {
        _readonlyMeetingTitle.IsVisible = false;
        _editableMeetingTitle.IsVisible = true;
        _editableMeetingTitle.Focus();
    }

    public PageRecordView()
    {
        // Must run before any FindControl call, because the named controls only exist once the
        // XAML is loaded.
        InitializeComponent();
        _readonlyMeetingTitle = this.FindControl<TextBlock>("ReadonlyMeetingTitle")!;
        _readonlyMeetingTitle.PointerPressed += OnTextBlockClicked;
        _editableMeetingTitle = this.FindControl<TextBox>("EditableMeetingTitle")!;
        _editableMeetingTitle.KeyDown += OnTextBoxKeyDown;
        // Both Enter and losing focus leave edit mode.
        _editableMeetingTitle.LostFocus += OnTextBoxLostFocus; 

        // Each lookup is null-checked, so a layout without one of these named controls simply
        // skips that hook.
        var sentenceItemsControl = this.FindControl<ItemsControl>("MonolingualSentenceItemsControl");
        if (sentenceItemsControl != null)
        {
            sentenceItemsControl.SizeChanged += OnSizeChanged;
        }

        var monolingualLiveTranscriptTextBlock = this.FindControl<TextBlock>("MonolingualLiveTranscriptTextBlock");
        if (monolingualLiveTranscriptTextBlock != null)
        {
            // When live text grows and the TextBlock resizes, its scroll viewer is fetched at that
            // moment and scrolled to the end so the newest words stay visible.
            monolingualLiveTranscriptTextBlock.SizeChanged += (s, e) =>
            {
                var scrollViewer = this.FindControl<ScrollViewer>("MonolingualLiveTranscriptScrollViewer");
                scrollViewer?.ScrollToEnd();
            };
        }
        var monolingualLiveTranslationTextBlock = this.FindControl<TextBlock>("MonolingualLiveTranslationTextBlock");
        if (monolingualLiveTranslationTextBlock != null)
        {
            monolingualLiveTranslationTextBlock.SizeChanged += (s, e) =>
            {
                var scrollViewer = this.FindControl<ScrollViewer>("MonolingualLiveTranslationScrollViewer");
                scrollViewer?.ScrollToEnd();
            };
        }

        // The same variable is reused for the bilingual list, which shares OnSizeChanged with the
        // monolingual one.
        sentenceItemsControl = this.FindControl<ItemsControl>("BilingualSentenceItemsControl");
        if (sentenceItemsControl != null)
        {
            sentenceItemsControl.SizeChanged += OnSizeChanged;
        }

        var bilingualLiveTranscriptTextBlock = this.FindControl<TextBlock>("BilingualLiveTranscriptTextBlock");
        if (bilingualLiveTranscriptTextBlock != null)
        {
            bilingualLiveTranscriptTextBlock.SizeChanged += (s, e) =>
            {
                var scrollViewer = this.FindControl<ScrollViewer>("BilingualLiveTranscriptScrollViewer");
                scrollViewer?.ScrollToEnd();
            };
        }
        var bilingualLiveTranslationTextBlock = this.FindControl<TextBlock>("BilingualLiveTranslationTextBlock");
        if (bilingualLiveTranslationTextBlock != null)
        {
            bilingualLiveTranslationTextBlock.SizeChanged += (s, e) =>
            {
                var scrollViewer = this.FindControl<ScrollViewer>("BilingualLiveTranslationScrollViewer");
                scrollViewer?.ScrollToEnd();
            };
        }

        // The subscription exists only while the view is active and is disposed on deactivation.
        // WhenAnyValue emits the current value first, so the window is set up for the starting
        // mode straight away. No subscription is made if the DataContext is not a
        // PageRecordViewModel at activation.
        this.WhenActivated(disposables =>
        {
            if (DataContext is PageRecordViewModel vm)
            {
                vm.WhenAnyValue(x => x.CurrentDisplayMode)
                  .Subscribe(mode => UpdateWindowMode(mode))
                  .DisposeWith(disposables);
            }
        });
    }

    // change window mode
    private void UpdateWindowMode(DisplayMode mode)
    {
        App.Logger.Info($"[UpdateWindowMode] Mode={mode}");

        // Nothing changes unless the view is hosted directly in a Window.
        if (VisualRoot is Window window)
        {
            // default background color
            var rootGrid = window.FindControl<Grid>("RootGrid");
            // take current setting background color
            IBrush? backgroundBrush = null;
            // If "BackgroundMain" is missing or is not a brush, backgroundBrush stays null. The
            // non-minimize modes then set both backgrounds to null.
            if (Application.Current?.TryFindResource("BackgroundMain", out object? brushResource) == true)
            {
                if (brushResource is IBrush brush)
                {
                    backgroundBrush = brush;
                }
            }
            switch (mode)
            {
                // Minimize makes a borderless, transparent, always-on-top strip with a fixed
                // width, whose height follows the content between 122 and 800.
                case DisplayMode.Minimize:
                    {
                        window.SystemDecorations = SystemDecorations.None;
                        window.TransparencyLevelHint = new List<WindowTransparencyLevel> { WindowTransparencyLevel.Transparent };
                        window.Background = Brushes.Transparent;
                        if (rootGrid != null)
                        {
                            rootGrid.Background = Brushes.Transparent;
                        }

                        var screen = window.Screens.ScreenFromVisual(window);
                        if (screen != null)
                        {
                            // window outer 80% size
                            window.Width = (screen.WorkingArea.Width / screen.Scaling) * MinimizeWindowWidthRatio;
                        }
                        else
                        {
                            window.Width = MinimizeWindowWidthDefault;
                        }
                        // Height tracks the content but stays within MinHeight and MaxHeight, and
                        // CanResize false stops the user from dragging it.
                        window.SizeToContent = SizeToContent.Height;
                        window.MinHeight = MinimizeWindowMinHeight;
                        window.MaxHeight = MinimizeWindowMaxHeight;

                        window.Topmost = true;
                        window.CanResize = false;
                        window.WindowState = WindowState.Normal;
                    }
                    break;

                // FullScreen and Mirror share one path: restore decorations and background, return
                // to the default windowed size, then switch to full screen.
                case DisplayMode.FullScreen:
                case DisplayMode.Mirror:
                    {
                        window.SystemDecorations = SystemDecorations.Full;
                        window.TransparencyLevelHint = new List<WindowTransparencyLevel> { WindowTransparencyLevel.None };
                        window.Background = backgroundBrush;
                        if (rootGrid != null)
                        {
                            rootGrid.Background = backgroundBrush;
                        }
                        window.WindowState = WindowState.Normal;
                        // Manual sizing and an unlimited MaxHeight are set before resizing, so the
                        // Minimize limits cannot clamp the 1440×900 default.
                        window.SizeToContent = SizeToContent.Manual;
                        window.MaxHeight = double.PositiveInfinity;
                        // Set to default window size
                        MainWindowHelper.SetWindowSizeSafe(window, DefaultWindowWidth, DefaultWindowHeight);
                        window.Topmost = false;
                        window.CanResize = true;
                        // 使用 Dispatcher 延遲一個畫面幀後再設置全螢幕
                        Dispatcher.UIThread.Post(() =>
                        {
                            // By the time the posted callback runs the window may already be full
                            // screen, so the assignment is skipped in that case.
                            if (window.WindowState != WindowState.FullScreen)
                            {
                                window.WindowState = WindowState.FullScreen;
                            }
                        }, DispatcherPriority.Render);
                        break;
                    }
                // Any other mode gives a normal decorated window at the default size that the user
                // cannot resize.
                default:
                {
                    window.SystemDecorations = SystemDecorations.Full;
                    window.TransparencyLevelHint = new List<WindowTransparencyLevel> { WindowTransparencyLevel.None };
                    window.Background = backgroundBrush;
                    if (rootGrid != null)
                    {
                        rootGrid.Background = backgroundBrush;
                    }
                    window.WindowState = WindowState.Normal;
                    
                    window.SizeToContent = SizeToContent.Manual;
                    // Clears the 122 minimum left over from Minimize.
                    window.MinHeight = 0;
                    window.MaxHeight = double.PositiveInfinity;
                    
                    MainWindowHelper.SetWindowSizeSafe(window, DefaultWindowWidth, DefaultWindowHeight);
                    window.Topmost = false;
                    window.CanResize = false;

                    break;
                }
            }
        }
    }

    /// <summary>
    /// e.Root is the root the view is leaving, so the window can still be reached here even though
    /// VisualRoot is being detached.
    /// </summary>
    protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
    {
        base.OnDetachedFromVisualTree(e);
        App.Logger.Info("[OnDetachedFromVisualTree] start");

        if (e.Root is Window window)
        {
            App.Logger.Info("[OnDetachedFromVisualTree] reset (exit record page)");
            // Restore default window state
            window.SystemDecorations = SystemDecorations.Full;
            window.TransparencyLevelHint = new List<WindowTransparencyLevel> { WindowTransparencyLevel.None };
            // The background is reapplied only when the resource is a brush; otherwise the current
            // background is left unchanged.
            if (Application.Current?.TryFindResource("BackgroundMain", out object? brushResource) == true &&
                brushResource is IBrush backgroundBrush)
            {
                window.Background = backgroundBrush;
                var rootGrid = window.FindControl<Grid>("RootGrid");
                if (rootGrid != null)
                {
                    rootGrid.Background = backgroundBrush;
                }
            }
            window.WindowState = WindowState.Normal;
            window.SizeToContent = SizeToContent.Manual;
            window.MinHeight = 0;
            window.MaxHeight = double.PositiveInfinity;
            MainWindowHelper.SetWindowSizeSafe(window, DefaultWindowWidth, DefaultWindowHeight);
            window.Topmost = false;
            // Unlike the default display mode, the window is left resizable after leaving this
            // page.
            window.CanResize = true;
        }
    }

    /// <summary>
    /// Both sentence lists use this handler, and it always scrolls "SubtitleScrollViewer" whichever
    /// list resized.
    /// </summary>
    private void OnSizeChanged(object? sender, EventArgs e)
    {
        // Auto scroll to bottom when size changes
        var scrollViewer = this.FindControl<ScrollViewer>("SubtitleScrollViewer");
        scrollViewer?.ScrollToEnd();
    }

    /// <summary>
    /// Clicking the read-only title starts editing.
    /// </summary>
    private void OnTextBlockClicked(object? sender, PointerPressedEventArgs e)
    {
        OnEditMeetingTitleClicked(sender, e);
    }

    private void OnTextBoxKeyDown(object? sender, KeyEventArgs e)
    {
        // Enter reuses the lost-focus handler to leave edit mode. Other keys pass through to the
        // TextBox.
        if (e.Key == Key.Enter)
        {
            OnTextBoxLostFocus(sender, e);
        }
    }

    private void OnTextBoxLostFocus(object? sender, RoutedEventArgs e)
    {
        // Only visibility is switched here; the title text itself is not touched.
        _editableMeetingTitle.IsVisible = false;
        _readonlyMeetingTitle.IsVisible = true;
    }

    private void OnDisplayModeSelected(object? sender, RoutedEventArgs e)
    {
        // The chosen mode comes from the clicked button's DataContext. If the sender, its data or
        // the view model does not match, nothing is executed and the flyout still closes.
        if (sender is Button button &&
            button.DataContext is DisplayMode selectedMode &&
            DataContext is PageRecordViewModel vm)
        {
            // The window is not changed here; UpdateWindowMode runs from the CurrentDisplayMode
            // subscription.
            vm.ChangeDisplayModeCommand.Execute(selectedMode);
        }

        // Hides the flyout in every case.
        DisplayModeButton.Flyout?.Hide();
    }

    private void OnDisplayModeFlyoutOpened(object? sender, EventArgs e)
    {
        // The "flyout-open" class lets styles mark the button while the flyout is showing, and
        // closing the flyout removes it.
        DisplayModeButton?.Classes.Add("flyout-open");
    }

    private void OnDisplayModeFlyoutClosed(object? sender, EventArgs e)
    {
        DisplayModeButton?.Classes.Remove("flyout-open");
    }
}

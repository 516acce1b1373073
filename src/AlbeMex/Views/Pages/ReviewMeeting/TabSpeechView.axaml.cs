/*
 * Keeps the focused sentence centred in the scroll viewer after each layout pass, unless a scroll
 * happened in the last second. Scroll events set a flag and restart a one-shot timer that clears
 * it.
 */
using System.Linq;
using System.Threading;
using Avalonia.Controls;
using Avalonia.VisualTree;
using AlbeMex.ViewModels.Pages.ReviewMeeting;

namespace AlbeMex.Views.Pages.ReviewMeeting;

public partial class TabSpeechView : UserControl
{
    private bool _isUserScrolling;
    private readonly Timer _timer;

    public TabSpeechView()
    {
        InitializeComponent();

        // Created disarmed, with infinite due time and period, so the callback runs only after
        // Change arms it.
        _timer = new Timer(_ =>
        {
            _isUserScrolling = false;
        }, null, Timeout.Infinite, Timeout.Infinite);

        scrollViewer.ScrollChanged += OnScrollViewerScrollChanged;
        
        // 使用 AvaloniaUI 特定的布局完成事件
        itemsControl.LayoutUpdated += (s, e) =>
        {
            if (!_isUserScrolling)
            {
                ScrollToFocusSentence();
            }
        };
    }
    
    private void OnScrollViewerScrollChanged(object? sender, ScrollChangedEventArgs e)
    {
        _isUserScrolling = true;
        // Restarts one 1000 ms one-shot countdown, so the flag clears a second after the last
        // scroll event.
        _timer.Change(1000, Timeout.Infinite);
    }

    private void ScrollToFocusSentence()
    {
        if (scrollViewer != null && itemsControl != null)
        {
            var sentences = (itemsControl.DataContext as TabSpeechViewModel)?.Sentences;

            foreach (var sentence in sentences ?? Enumerable.Empty<Models.SentenceModel>())
            {
                if (sentence.IsFocus)
                {
                    // Takes the first control in descendant order whose DataContext is this
                    // sentence, compared by reference.
                    var control = itemsControl.GetVisualDescendants().OfType<Control>()
                        .FirstOrDefault(c => c.DataContext == sentence);
                    if (control != null)
                    {
                        var bounds = control.Bounds;
                        var h = scrollViewer.Viewport.Height;
                        var offset = scrollViewer.Offset;
                        // Example: Top 800, Height 40 and viewport 400 give 800 - 200 + 20 = 620,
                        // which lines up the control's middle with the viewport's middle. Results
                        // below zero are clamped to 0.
                        var y = System.Math.Max(0, bounds.Top - h / 2 + bounds.Height / 2);
                        scrollViewer.Offset = new Avalonia.Vector(offset.X, y);
                        // Stops at the first focused sentence that has a matching control. A
                        // focused sentence with no control is skipped.
                        break;
                    }
                }
            }
        }
    }
}

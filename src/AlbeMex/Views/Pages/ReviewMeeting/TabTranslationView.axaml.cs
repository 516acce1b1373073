/*
 * Keeps the focused sentence of the translation tab centered: after every layout pass of the item
 * list it scrolls to it, unless the scroll position changed within the last second.
 */
using System;
using System.Linq;
using System.Threading;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.VisualTree;
using AlbeMex.Models;
using AlbeMex.ViewModels.Pages.ReviewMeeting;

namespace AlbeMex.Views.Pages.ReviewMeeting;

public partial class TabTranslationView : UserControl
{
    private bool _isUserScrolling;
    /// <summary>
    /// One-shot timer: each scroll change restarts a one-second countdown, after which the flag is
    /// cleared.
    /// </summary>
    private readonly Timer _timer;

    public TabTranslationView()
    {
        InitializeComponent();

        // Initialize the timer
        _timer = new Timer(_ => { _isUserScrolling = false; }, null, Timeout.Infinite, Timeout.Infinite);

        scrollViewer.ScrollChanged += OnScrollViewerScrollChanged;

        itemsControl.LayoutUpdated += (s, e) =>
        {
            // Only scroll to the focused sentence if the user is not manually scrolling
            if (!_isUserScrolling) ScrollToFocusSentence();
        };
    }

    private void OnScrollViewerScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        _isUserScrolling = true; // Set the flag when the user manually scrolls
        _timer.Change(1000, Timeout.Infinite);
    }

    private void ScrollToFocusSentence()
    {
        // Sentences come from the view model in DataContext; if that is not a
        // TabTranslationViewModel, nothing is scrolled.
        if (scrollViewer != null && itemsControl != null)
            foreach (var item in (itemsControl.DataContext as TabTranslationViewModel)?.Sentences ?? Enumerable.Empty<SentenceModel>())
                if (item.IsFocus)
                {
                    // Matches by data context; if no container is found, later focused sentences
                    // are tried.
                    var matchingContainer = itemsControl.GetVisualDescendants().OfType<Control>().FirstOrDefault(c => c.DataContext == item);
                    if (matchingContainer != null)
                    {
                        var itemBounds = matchingContainer.Bounds;

                        double viewportHeight = scrollViewer.Viewport.Height;
                        var currentOffset = scrollViewer.Offset;
                        // Centers the item: Top 500, Height 40 and viewport 300 give 500 - 150 +
                        // 20 = 370; clamped at zero.
                        double targetOffset = Math.Max(0, itemBounds.Top - viewportHeight / 2 + itemBounds.Height / 2);
                        scrollViewer.Offset = new Point(currentOffset.X, targetOffset);
                        // Stops at the first focused sentence that has a container.
                        break;
                    }
                }
    }
}

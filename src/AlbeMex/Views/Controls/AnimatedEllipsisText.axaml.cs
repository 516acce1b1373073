/*
 * Shows Text with a run of trailing dots that shrinks by one on each timer tick and then wraps
 * back to MaxDots. The timer runs only while the control is in the visual tree: attaching starts
 * it and detaching stops it. Changes to Text or MaxDots redraw the current frame. A change to
 * IntervalMs restarts the timer so the new interval takes effect.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;

namespace AlbeMex.Views.Controls
{
    public partial class AnimatedEllipsisText : UserControl
    {
        // Dependency properties
        public static readonly StyledProperty<string?> TextProperty =
            AvaloniaProperty.Register<AnimatedEllipsisText, string?>(nameof(Text));

        public string? Text
        {
            get => GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public static readonly StyledProperty<int> MaxDotsProperty =
            AvaloniaProperty.Register<AnimatedEllipsisText, int>(nameof(MaxDots), 3);

        public int MaxDots
        {
            get => GetValue(MaxDotsProperty);
            set => SetValue(MaxDotsProperty, value);
        }

        public static readonly StyledProperty<int> IntervalMsProperty =
            AvaloniaProperty.Register<AnimatedEllipsisText, int>(nameof(IntervalMs), 400);

        public int IntervalMs
        {
            get => GetValue(IntervalMsProperty);
            set => SetValue(IntervalMsProperty, value);
        }

        /// <summary>
        /// Number of dots appended right now. It starts at 0, so the first tick jumps straight to
        /// MaxDots.
        /// </summary>
        private int _dots = 0;
        private DispatcherTimer? _timer;

        public AnimatedEllipsisText()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnAttachedToVisualTree(e);
            StartTimer();
        }

        protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnDetachedFromVisualTree(e);
            StopTimer();
        }

        private void StartTimer()
        {
            // Stopping first means a restart replaces the running timer instead of leaving a
            // second one ticking.
            StopTimer();
            // A zero or negative IntervalMs falls back to 400 ms.
            _timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(IntervalMs > 0 ? IntervalMs : 400)
            };
            _timer.Tick += (s, e) =>
            {
                // Counts down and wraps. With MaxDots 3 the sequence is 0, 3, 2, 1, 0, 3.
                _dots = (_dots == 0) ? MaxDots : _dots - 1;
                UpdateContent();
            };
            _timer.Start();

            // 立即刷新一次内容
            UpdateContent();
        }

        private void StopTimer()
        {
            _timer?.Stop();
            _timer = null;
        }

        private void UpdateContent()
        {
            // The named TextBlock is looked up on every update. If it isn't found, the update does
            // nothing.
            var renderText = this.FindControl<TextBlock>("DisplayTextBlock");
            if (renderText != null)
            {
                renderText.Text = $"{Text}{new string('.', _dots)}";
            }
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);

            if (change.Property == TextProperty)
            {
                UpdateContent();
            }
            else if (change.Property == MaxDotsProperty)
            {
                // Only redraws. The current dot count is not clamped, so a new MaxDots applies
                // from the next wrap.
                UpdateContent();
            }
            else if (change.Property == IntervalMsProperty)
            {
                // 如果定时器已经运行，则重启定时器
                if (this.VisualRoot != null)
                {
                    // A non-null VisualRoot means the control is attached and its timer is
                    // running. When detached, the next attach starts a timer with the current
                    // interval anyway.
                    StartTimer();
                }
            }
        }
    }
}

/*
 * Draws a list of decibel values as vertical bars centred on the control's horizontal midline.
 * Only the newest values that fit across the width are shown. Each value is mapped linearly from
 * the MinDb to MaxDb range to 0–1, then scaled to half the height. Assigning Values, or changing
 * an observable list in place, redraws the control. The other properties are read only while
 * rendering.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using System.Collections.Generic;
using System.Collections.Specialized;
using System;

namespace AlbeMex.Views.Controls
{
    public class DbWaveform : Control
    {
        public static readonly DirectProperty<DbWaveform, IList<double>?> ValuesProperty =
            AvaloniaProperty.RegisterDirect<DbWaveform, IList<double>?>(
                nameof(Values),
                o => o.Values,
                (o, v) => o.Values = v);

        private IList<double>? _values;

        public IList<double>? Values
        {
            get => _values;
            set
            {
                // Unhooks the previous list before swapping, so it no longer triggers redraws of
                // this control.
                if (_values is INotifyCollectionChanged oldNotify)
                    oldNotify.CollectionChanged -= OnValuesChanged;

                SetAndRaise(ValuesProperty, ref _values, value);

                if (_values is INotifyCollectionChanged newNotify)
                    newNotify.CollectionChanged += OnValuesChanged;

                InvalidateVisual();
            }
        }

        /// <summary>
        /// Any change to an observable list redraws the whole control. A list that does not raise
        /// change events must be reassigned to be redrawn.
        /// </summary>
        private void OnValuesChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            InvalidateVisual();
        }

        public static readonly StyledProperty<double> MinDbProperty =
            AvaloniaProperty.Register<DbWaveform, double>(nameof(MinDb), -60);

        public double MinDb
        {
            get => GetValue(MinDbProperty);
            set => SetValue(MinDbProperty, value);
        }

        public static readonly StyledProperty<double> MaxDbProperty =
            AvaloniaProperty.Register<DbWaveform, double>(nameof(MaxDb), 0);

        public double MaxDb
        {
            get => GetValue(MaxDbProperty);
            set => SetValue(MaxDbProperty, value);
        }

        public static readonly StyledProperty<double> BarWidthProperty =
            AvaloniaProperty.Register<DbWaveform, double>(nameof(BarWidth), 2);

        public double BarWidth
        {
            get => GetValue(BarWidthProperty);
            set => SetValue(BarWidthProperty, value);
        }

        public static readonly StyledProperty<double> GapProperty =
            AvaloniaProperty.Register<DbWaveform, double>(nameof(Gap), 2);

        public double Gap
        {
            get => GetValue(GapProperty);
            set => SetValue(GapProperty, value);
        }

        public static readonly StyledProperty<IBrush> BarBrushProperty =
            AvaloniaProperty.Register<DbWaveform, IBrush>(nameof(BarBrush), Brushes.White);

        public IBrush BarBrush
        {
            get => GetValue(BarBrushProperty);
            set => SetValue(BarBrushProperty, value);
        }

        public override void Render(DrawingContext ctx)
        {
            base.Render(ctx);

            var values = Values;
            if (values == null || values.Count == 0)
                return;

            // Bars extend both up and down from the vertical centre, so a full bar spans the whole
            // height and each half gets Bounds.Height / 2.
            var bounds = Bounds;
            var width = bounds.Width;
            var height = bounds.Height / 2.0;

            // 计算当前面板可显示的条数
            var count = Math.Min(Math.Max(1, (int)Math.Floor(width / (BarWidth + Gap))), values.Count);

            // 取数组最后 count 条
            int start = Math.Max(0, values.Count - count);

            var pen = new Pen(BarBrush, BarWidth);

            // Draws count bars from left to right, oldest first. For example, a width of 100 with
            // BarWidth 2 and Gap 2 fits floor(100 / 4) = 25 bars, limited to values.Count and
            // never fewer than 1. So the last 25 values are drawn.
            for (int i = 0; i < count; i++)
            {
                double db = values[start + i];
                // Math.Max keeps the divisor positive when MaxDb equals MinDb. With the defaults
                // -60 and 0, a value of -30 dB normalizes to 0.5.
                double normalized = (db - MinDb) / Math.Max(1e-9, MaxDb - MinDb);
                // A NaN or infinite value is drawn as an empty bar instead of breaking the clamp
                // below.
                if (double.IsNaN(normalized) || double.IsInfinity(normalized))
                    normalized = 0;

                normalized = Math.Clamp(normalized, 0, 1);
                double barHeight = normalized * height;

                // The pen stroke is centred on the line, so x is the bar's centre. With BarWidth 2
                // and Gap 2, bars sit at x = 1, 5, 9 and so on.
                double x = i * (BarWidth + Gap) + BarWidth / 2.0;
                // With a height of 40, the half-height is 20. A normalized value of 0.5 then gives
                // a bar of 10 drawn from y 10 to y 30.
                double yTop = height - barHeight;
                double yBottom = height + barHeight;

                ctx.DrawLine(pen, new Point(x, yTop), new Point(x, yBottom));
            }
        }
    }
}

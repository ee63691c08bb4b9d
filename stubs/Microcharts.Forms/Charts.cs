// Stand-in for the Microcharts package (not served): only the members this app calls.
// Charts draw themselves with SkiaSharp, plainly.
using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;

namespace Microcharts
{
    public class Entry
    {
        public Entry(float value)
        {
            Value = value;
        }

        public float Value { get; }

        public string Label { get; set; }

        public string ValueLabel { get; set; }

        public SKColor Color { get; set; } = SKColors.Black;

        public SKColor TextColor { get; set; } = SKColors.Gray;
    }

    public abstract class Chart
    {
        private float? maxValue;
        private float? minValue;

        public IEnumerable<Entry> Entries { get; set; } = Enumerable.Empty<Entry>();

        public SKColor BackgroundColor { get; set; } = SKColors.White;

        public float Margin { get; set; } = 20;

        public float LabelTextSize { get; set; } = 16;

        // Unless set, the scale reaches from the smallest to the largest value, always including 0.
        public float MaxValue
        {
            get => maxValue ?? Math.Max(0, Entries.Select(e => e.Value).DefaultIfEmpty(0).Max());
            set => maxValue = value;
        }

        public float MinValue
        {
            get => minValue ?? Math.Min(0, Entries.Select(e => e.Value).DefaultIfEmpty(0).Min());
            set => minValue = value;
        }

        public void Draw(SKCanvas canvas, int width, int height)
        {
            canvas.Clear(BackgroundColor);
            DrawContent(canvas, width, height);
        }

        protected abstract void DrawContent(SKCanvas canvas, int width, int height);

        protected void DrawText(SKCanvas canvas, string text, SKColor color, float x, float y)
        {
            if (string.IsNullOrEmpty(text))
                return;
            using (var paint = new SKPaint { Color = color, TextSize = LabelTextSize, IsAntialias = true, TextAlign = SKTextAlign.Center })
                canvas.DrawText(text, x, y, paint);
        }
    }

    // One bar per entry, its value above it and its label under it.
    public class BarChart : Chart
    {
        /// <summary>
        /// Only a solid bar and its two labels are drawn for each entry. The Microcharts bar chart
        /// also paints a faded bar area behind each bar.
        /// </summary>
        protected override void DrawContent(SKCanvas canvas, int width, int height)
        {
            var entries = Entries.ToList();
            if (entries.Count == 0)
                return;
            float range = MaxValue - MinValue;
            if (range <= 0)
                range = 1;
            float top = Margin + LabelTextSize, bottom = height - Margin - LabelTextSize;
            float step = (width - 2 * Margin) / entries.Count;
            for (int i = 0; i < entries.Count; i++)
            {
                var entry = entries[i];
                float x = Margin + i * step;
                float zero = bottom - (0 - MinValue) / range * (bottom - top);
                float y = bottom - (Math.Min(Math.Max(entry.Value, MinValue), MaxValue) - MinValue) / range * (bottom - top);
                using (var paint = new SKPaint { Color = entry.Color, Style = SKPaintStyle.Fill })
                    canvas.DrawRect(SKRect.Create(x + step / 4, Math.Min(y, zero), step / 2, Math.Abs(zero - y)), paint);
                DrawText(canvas, entry.ValueLabel, entry.TextColor, x + step / 2, Math.Min(y, zero) - 2);
                DrawText(canvas, entry.Label, entry.TextColor, x + step / 2, height - Margin);
            }
        }
    }

    // One ring per entry, filled in proportion to the entry's value over MaxValue.
    public class RadialGaugeChart : Chart
    {
        /// <summary>
        /// Only the value arcs are drawn. The Microcharts radial gauge also shows a faded full ring
        /// behind each arc, and it shows caption labels.
        /// </summary>
        protected override void DrawContent(SKCanvas canvas, int width, int height)
        {
            var entries = Entries.ToList();
            if (entries.Count == 0)
                return;
            float radius = (Math.Min(width, height) - 2 * Margin) / 2;
            float ring = radius / (entries.Count + 1);
            float max = MaxValue > 0 ? MaxValue : 1;
            for (int i = 0; i < entries.Count; i++)
            {
                var entry = entries[i];
                float r = radius - i * ring - ring / 2;
                var rect = new SKRect(width / 2f - r, height / 2f - r, width / 2f + r, height / 2f + r);
                using (var paint = new SKPaint { Color = entry.Color, Style = SKPaintStyle.Stroke, StrokeWidth = ring * 0.8f, IsAntialias = true })
                using (var path = new SKPath())
                {
                    path.AddArc(rect, -90, 360 * Math.Min(Math.Max(entry.Value / max, 0), 1));
                    canvas.DrawPath(path, paint);
                }
            }
        }
    }
}

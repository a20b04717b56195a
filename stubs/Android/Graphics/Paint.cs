// Stands in for the Android platform: Android.Graphics.Paint, handing on to Skia's paint and font.
using System;
using SkiaSharp;

namespace Android.Graphics
{
    public class Paint : Java.Lang.Object
    {
        // Same order as SKTextAlign.
        public enum Align
        {
            Left,
            Center,
            Right
        }

        public enum Style
        {
            Fill,
            Stroke,
            FillAndStroke
        }

        private Style style = Style.Fill;

        public bool AntiAlias { get; set; }

        public Color Color { get; set; } = Color.Black;

        public bool FilterBitmap { get; set; }

        public float StrokeWidth { get; set; }

        public float TextSize { get; set; } = 12;

        public Align TextAlign { get; set; }

        public void SetStyle(Style value)
        {
            style = value;
        }

        public float Ascent()
        {
            using (SKFont font = ToSKFont())
                return font.Metrics.Ascent;
        }

        public float Descent()
        {
            using (SKFont font = ToSKFont())
                return font.Metrics.Descent;
        }

        // Bounds of the text drawn at (0, 0) on its baseline, rounded out to whole pixels.
        public void GetTextBounds(string text, int start, int end, Rect bounds)
        {
            using (SKFont font = ToSKFont())
            {
                font.MeasureText(text.Substring(start, end - start), out SKRect r);
                bounds.Left = (int)Math.Floor(r.Left);
                bounds.Top = (int)Math.Floor(r.Top);
                bounds.Right = (int)Math.Ceiling(r.Right);
                bounds.Bottom = (int)Math.Ceiling(r.Bottom);
            }
        }

        internal SKPaint ToSKPaint()
        {
            return new SKPaint
            {
                Color = new SKColor((uint)Color.ToArgb()),
                IsAntialias = AntiAlias,
                Style = style == Style.Fill ? SKPaintStyle.Fill : style == Style.Stroke ? SKPaintStyle.Stroke : SKPaintStyle.StrokeAndFill,
                StrokeWidth = StrokeWidth
            };
        }

        internal SKFont ToSKFont()
        {
            return new SKFont(SKTypeface.Default, TextSize) { Edging = AntiAlias ? SKFontEdging.Antialias : SKFontEdging.Alias };
        }
    }
}

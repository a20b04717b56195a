// Stands in for the Android platform: Android.Graphics.Canvas, drawing with Skia on the bitmap's own pixels.
using System;
using SkiaSharp;

namespace Android.Graphics
{
    public class Canvas : Java.Lang.Object
    {
        private readonly Bitmap bitmap;
        private float dx;
        private float dy;
        private int saveCount = 1;

        public Canvas(Bitmap bitmap)
        {
            this.bitmap = bitmap;
        }

        public int Width => bitmap.Width;

        public int Height => bitmap.Height;

        public void Translate(float x, float y)
        {
            dx += x;
            dy += y;
        }

        // The app never restores, so nothing is kept but the count Android returns.
        public int Save()
        {
            return saveCount++;
        }

        public void DrawArc(RectF oval, float startAngle, float sweepAngle, bool useCenter, Paint paint)
        {
            Draw(paint, (canvas, skPaint) => canvas.DrawArc(new SKRect(oval.Left, oval.Top, oval.Right, oval.Bottom), startAngle, sweepAngle, useCenter, skPaint));
        }

        public void DrawRect(Rect rect, Paint paint)
        {
            Draw(paint, (canvas, skPaint) => canvas.DrawRect(new SKRect(rect.Left, rect.Top, rect.Right, rect.Bottom), skPaint));
        }

        public void DrawText(string text, float x, float y, Paint paint)
        {
            using (SKFont font = paint.ToSKFont())
                Draw(paint, (canvas, skPaint) => canvas.DrawText(text, x, y, (SKTextAlign)paint.TextAlign, font, skPaint));
        }

        private void Draw(Paint paint, Action<SKCanvas, SKPaint> draw)
        {
            bitmap.WithPixmap(pixmap =>
            {
                using (SKSurface surface = SKSurface.Create(pixmap))
                using (SKPaint skPaint = paint.ToSKPaint())
                {
                    surface.Canvas.Translate(dx, dy);
                    draw(surface.Canvas, skPaint);
                }
                return true;
            });
        }
    }
}

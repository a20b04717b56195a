// Stands in for the Android platform: Android.Graphics.Bitmap and BitmapFactory, handing on to SkiaSharp.
using System;
using System.IO;
using System.Runtime.InteropServices;
using SkiaSharp;

namespace Android.Graphics
{
    public class Bitmap : Java.Lang.Object
    {
        public enum Config
        {
            Argb8888
        }

        public enum CompressFormat
        {
            Jpeg
        }

        // Premultiplied ARGB_8888 as Android keeps it: each int is 0xAARRGGBB, so the bytes in
        // memory are B, G, R, A (Skia's Bgra8888).
        internal int[] Pixels;

        internal Bitmap(int width, int height)
        {
            Width = width;
            Height = height;
            Pixels = new int[width * height];
        }

        public int Width { get; }

        public int Height { get; }

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            return new Bitmap(width, height);
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            Bitmap dst = new Bitmap(dstWidth, dstHeight);
            var sampling = new SKSamplingOptions(filter ? SKFilterMode.Linear : SKFilterMode.Nearest);
            src.WithPixmap(from => dst.WithPixmap(to => from.ScalePixels(to, sampling)));
            return dst;
        }

        // pixels gets unpremultiplied 0xAARRGGBB colours, row after row stride ints apart.
        public void GetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
        {
            for (int row = 0; row < height; row++)
                for (int col = 0; col < width; col++)
                    pixels[offset + row * stride + col] = Unpremultiply(Pixels[(y + row) * Width + x + col]);
        }

        public void SetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
        {
            for (int row = 0; row < height; row++)
                for (int col = 0; col < width; col++)
                    Pixels[(y + row) * Width + x + col] = Premultiply(pixels[offset + row * stride + col]);
        }

        public Bitmap Copy(Config config, bool isMutable)
        {
            Bitmap copy = new Bitmap(Width, Height);
            Array.Copy(Pixels, copy.Pixels, Pixels.Length);
            return copy;
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            return WithPixmap(pixmap => pixmap.Encode(stream, SKEncodedImageFormat.Jpeg, quality));
        }

        // As on Android, a recycled bitmap has no pixels left to use.
        public void Recycle()
        {
            Pixels = null;
        }

        // Runs a Skia call on these pixels in place.
        internal T WithPixmap<T>(Func<SKPixmap, T> work)
        {
            GCHandle pin = GCHandle.Alloc(Pixels, GCHandleType.Pinned);
            try
            {
                var info = new SKImageInfo(Width, Height, SKColorType.Bgra8888, SKAlphaType.Premul);
                using (var pixmap = new SKPixmap(info, pin.AddrOfPinnedObject()))
                    return work(pixmap);
            }
            finally
            {
                pin.Free();
            }
        }

        static int Unpremultiply(int color)
        {
            int a = (color >> 24) & 255;
            if (a == 255 || a == 0)
                return color;
            return (a << 24) | (Scale(color >> 16, 255, a) << 16) | (Scale(color >> 8, 255, a) << 8) | Scale(color, 255, a);
        }

        static int Premultiply(int color)
        {
            int a = (color >> 24) & 255;
            if (a == 255)
                return color;
            return (a << 24) | (Scale(color >> 16, a, 255) << 16) | (Scale(color >> 8, a, 255) << 8) | Scale(color, a, 255);
        }

        static int Scale(int channel, int mul, int div)
        {
            return Math.Min(255, ((channel & 255) * mul + div / 2) / div);
        }
    }

    public static class BitmapFactory
    {
        // Like Android, a picture that cannot be decoded gives null.
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            using (SKData bytes = SKData.CreateCopy(new ReadOnlySpan<byte>(data, offset, length)))
                return Decode(bytes);
        }

        public static Bitmap DecodeFile(string pathName)
        {
            using (SKData bytes = SKData.Create(pathName))
                return bytes == null ? null : Decode(bytes);
        }

        static Bitmap Decode(SKData bytes)
        {
            using (SKCodec codec = SKCodec.Create(bytes))
            {
                if (codec == null)
                    return null;
                Bitmap bitmap = new Bitmap(codec.Info.Width, codec.Info.Height);
                SKCodecResult result = bitmap.WithPixmap(pixmap => codec.GetPixels(pixmap.Info, pixmap.GetPixels()));
                return result == SKCodecResult.Success || result == SKCodecResult.IncompleteInput ? bitmap : null;
            }
        }
    }
}

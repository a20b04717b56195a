using System;
using System.IO;
using Android.Graphics;

namespace DORREZO.Tests
{
    // Fibre end-face pictures built with the stand-ins: a bright cladding disk on a darker ferrule,
    // dark spots as defects.
    static class Pictures
    {
        public const int Ferrule = 60, Cladding = 200, Spot = 20;

        public static Bitmap Fibre(int cx = 320, int cy = 240, int radius = 48, params (int X, int Y, int R)[] spots)
        {
            int[] pixels = new int[640 * 480];
            for (int y = 0; y < 480; y++)
                for (int x = 0; x < 640; x++)
                {
                    int v = (x - cx) * (x - cx) + (y - cy) * (y - cy) <= radius * radius ? Cladding : Ferrule;
                    if (radius == 0)
                        v = Ferrule;
                    foreach (var s in spots)
                        if ((x - s.X) * (x - s.X) + (y - s.Y) * (y - s.Y) <= s.R * s.R)
                            v = Spot;
                    pixels[y * 640 + x] = unchecked((int)0xFF000000) | v << 16 | v << 8 | v;
                }
            Bitmap bitmap = Bitmap.CreateBitmap(640, 480, Bitmap.Config.Argb8888);
            bitmap.SetPixels(pixels, 0, 640, 0, 0, 640, 480);
            return bitmap;
        }

        public static byte[] Jpeg(Bitmap bitmap)
        {
            var stream = new MemoryStream();
            bitmap.Compress(Bitmap.CompressFormat.Jpeg, 95, stream);
            return stream.ToArray();
        }

        // Binary PPM for the USB camera stand-in.
        public static string Ppm(Bitmap bitmap, string path)
        {
            int[] pixels = new int[bitmap.Width * bitmap.Height];
            bitmap.GetPixels(pixels, 0, bitmap.Width, 0, 0, bitmap.Width, bitmap.Height);
            using (var file = File.Create(path))
            {
                byte[] header = System.Text.Encoding.ASCII.GetBytes("P6\n" + bitmap.Width + " " + bitmap.Height + "\n255\n");
                file.Write(header, 0, header.Length);
                foreach (int p in pixels)
                {
                    file.WriteByte((byte)(p >> 16));
                    file.WriteByte((byte)(p >> 8));
                    file.WriteByte((byte)p);
                }
            }
            return path;
        }
    }
}

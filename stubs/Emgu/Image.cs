// Stands in for Emgu CV: Image<TColor, TDepth> over a plain byte[rows, columns, channels] array, handing on to OpenCV.
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;

namespace Emgu.CV
{
    // Only 8-bit depth is kept. As in Emgu, every operation works on the ROI (the whole image
    // unless ROI is set): Width, Height, the indexer and every copy, conversion or filter.
    public class Image<TColor, TDepth> : IDisposable
        where TColor : struct, IColor
        where TDepth : new()
    {
        internal static readonly int Channels = new TColor().Dimension;

        private Rectangle roi;

        public Image(int width, int height)
        {
            Data = new byte[height, width, Channels];
            roi = new Rectangle(0, 0, width, height);
        }

        public Image(Android.Graphics.Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public byte[,,] Data { get; private set; }

        public int Width => roi.Width;

        public int Height => roi.Height;

        // Setting Rectangle.Empty resets the ROI to the whole image; a rectangle is clipped to it.
        public Rectangle ROI
        {
            get => roi;
            set
            {
                Rectangle whole = new Rectangle(0, 0, Data.GetLength(1), Data.GetLength(0));
                roi = value.IsEmpty ? whole : Rectangle.Intersect(value, whole);
            }
        }

        // Bytes from one row of Data to the next.
        internal int Step => Data.GetLength(1) * Channels;

        // The ROI's first byte, for OpenCV to read or write rows Step bytes apart.
        internal ref byte RoiStart => ref Data[roi.Y, roi.X, 0];

        public TColor this[int row, int column]
        {
            get
            {
                CheckInside(row, column);
                double[] values = new double[4];
                for (int c = 0; c < Channels; c++)
                    values[c] = Data[roi.Y + row, roi.X + column, c];
                TColor color = new TColor();
                color.MCvScalar = new MCvScalar(values[0], values[1], values[2], values[3]);
                return color;
            }
            set
            {
                CheckInside(row, column);
                double[] values = value.MCvScalar.ToArray();
                for (int c = 0; c < Channels; c++)
                    Data[roi.Y + row, roi.X + column, c] = (byte)Math.Clamp(Math.Round(values[c]), 0, 255);
            }
        }

        // Gets a new Android bitmap of the ROI; setting replaces the size and pixels (and works
        // after Dispose).
        public Android.Graphics.Bitmap Bitmap
        {
            get => ToBitmap();
            set
            {
                int width = value.Width;
                int height = value.Height;
                int[] argb = new int[width * height];
                value.GetPixels(argb, 0, width, 0, 0, width, height);
                Data = new byte[height, width, Channels];
                roi = new Rectangle(0, 0, width, height);
                // 0xAARRGGBB ints lie in memory as B, G, R, A bytes: OpenCV's BGRA.
                CvExtern.Check(CvExtern.cve_convert(ref MemoryMarshal.AsBytes(argb.AsSpan())[0], width, height, width * 4, 4,
                    ref RoiStart, Step, Channels));
            }
        }

        public Android.Graphics.Bitmap ToBitmap()
        {
            int[] argb = new int[Width * Height];
            CvExtern.Check(CvExtern.cve_convert(ref RoiStart, Width, Height, Step, Channels,
                ref MemoryMarshal.AsBytes(argb.AsSpan())[0], Width * 4, 4));
            Android.Graphics.Bitmap bitmap = Android.Graphics.Bitmap.CreateBitmap(Width, Height, Android.Graphics.Bitmap.Config.Argb8888);
            bitmap.SetPixels(argb, 0, Width, 0, 0, Width, Height);
            return bitmap;
        }

        // Gray from BGR uses OpenCV's weights, so equal red, green and blue keep their value.
        public Image<TOtherColor, TOtherDepth> Convert<TOtherColor, TOtherDepth>()
            where TOtherColor : struct, IColor
            where TOtherDepth : new()
        {
            Image<TOtherColor, TOtherDepth> result = new Image<TOtherColor, TOtherDepth>(Width, Height);
            CvExtern.Check(CvExtern.cve_convert(ref RoiStart, Width, Height, Step, Channels,
                ref result.RoiStart, result.Step, Image<TOtherColor, TOtherDepth>.Channels));
            return result;
        }

        public Image<TColor, TDepth> Copy()
        {
            return CopyArea(roi);
        }

        // rect is relative to the ROI and must lie inside it. Unlike Emgu, the result is a copy
        // rather than a view sharing the pixels.
        public Image<TColor, TDepth> GetSubRect(Rectangle rect)
        {
            if (rect.X < 0 || rect.Y < 0 || rect.Width <= 0 || rect.Height <= 0 || rect.Right > Width || rect.Bottom > Height)
                throw new ArgumentOutOfRangeException(nameof(rect), "The sub-rectangle lies outside the image");
            rect.Offset(roi.X, roi.Y);
            return CopyArea(rect);
        }

        // A Gaussian blur with a kernelSize x kernelSize kernel, sigma taken from the size.
        public Image<TColor, TDepth> SmoothGaussian(int kernelSize)
        {
            Image<TColor, TDepth> result = new Image<TColor, TDepth>(Width, Height);
            CvExtern.Check(CvExtern.cve_gaussianBlur(ref RoiStart, Width, Height, Step, Channels, ref result.RoiStart, kernelSize));
            return result;
        }

        public Image<TColor, TDepth> PyrDown()
        {
            return Pyramid(Width >> 1, Height >> 1, 0);
        }

        public Image<TColor, TDepth> PyrUp()
        {
            return Pyramid(Width << 1, Height << 1, 1);
        }

        public Image<TColor, TDepth> Resize(int width, int height, Inter interpolationType)
        {
            Image<TColor, TDepth> result = new Image<TColor, TDepth>(width, height);
            CvExtern.Check(CvExtern.cve_resize(ref RoiStart, Width, Height, Step, Channels,
                ref result.RoiStart, width, height, (int)interpolationType));
            return result;
        }

        // OpenCV's HOUGH_GRADIENT on each channel; the result holds one array per channel, the
        // circles in the order OpenCV found them (most votes first).
        public CircleF[][] HoughCircles(TColor cannyThreshold, TColor accumulatorThreshold, double dp, double minDist, int minRadius, int maxRadius)
        {
            double[] canny = cannyThreshold.MCvScalar.ToArray();
            double[] accumulator = accumulatorThreshold.MCvScalar.ToArray();
            CircleF[][] result = new CircleF[Channels][];
            for (int c = 0; c < Channels; c++)
            {
                float[] found = new float[3 * 64];
                int count;
                while ((count = CvExtern.Check(CvExtern.cve_houghCircles(ref RoiStart, Width, Height, Step, Channels, c, dp, minDist,
                    canny[c], accumulator[c], minRadius, maxRadius, found, found.Length / 3))) > found.Length / 3)
                    found = new float[3 * count];
                result[c] = new CircleF[count];
                for (int i = 0; i < count; i++)
                    result[c][i] = new CircleF(new PointF(found[3 * i], found[3 * i + 1]), found[3 * i + 2]);
            }
            return result;
        }

        public void SetZero()
        {
            for (int y = roi.Top; y < roi.Bottom; y++)
                MemoryMarshal.CreateSpan(ref Data[y, roi.X, 0], roi.Width * Channels).Clear();
        }

        // Writes the ROI with OpenCV's imwrite; the file type follows the extension.
        public void Save(string fileName)
        {
            byte[] path = System.Text.Encoding.UTF8.GetBytes(fileName + "\0");
            if (CvExtern.Check(CvExtern.cve_imwrite(path, ref RoiStart, Width, Height, Step, Channels)) == 0)
                throw new InvalidOperationException("Unable to save image to file \"" + fileName + "\"");
        }

        public void Dispose()
        {
            Data = null;
        }

        // area is in Data coordinates.
        private Image<TColor, TDepth> CopyArea(Rectangle area)
        {
            Image<TColor, TDepth> result = new Image<TColor, TDepth>(area.Width, area.Height);
            CvExtern.Check(CvExtern.cve_convert(ref Data[area.Y, area.X, 0], area.Width, area.Height, Step, Channels,
                ref result.RoiStart, result.Step, Channels));
            return result;
        }

        private Image<TColor, TDepth> Pyramid(int width, int height, int up)
        {
            Image<TColor, TDepth> result = new Image<TColor, TDepth>(width, height);
            CvExtern.Check(CvExtern.cve_pyramid(ref RoiStart, Width, Height, Step, Channels, ref result.RoiStart, width, height, up));
            return result;
        }

        private void CheckInside(int row, int column)
        {
            if (row < 0 || column < 0 || row >= Height || column >= Width)
                throw new IndexOutOfRangeException("Pixel (" + column + ", " + row + ") lies outside the image");
        }
    }
}

// Stands in for Emgu CV: CvInvoke and the calls into libcvextern.so (native/cvextern.cpp, over Debian's OpenCV).
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;

namespace Emgu.CV
{
    public static class CvInvoke
    {
        public static void Circle<TColor, TDepth>(Image<TColor, TDepth> img, Point center, int radius, MCvScalar color, int thickness, LineType lineType, int shift)
            where TColor : struct, IColor
            where TDepth : new()
        {
            CvExtern.Check(CvExtern.cve_circle(ref img.RoiStart, img.Width, img.Height, img.Step, Image<TColor, TDepth>.Channels,
                center.X, center.Y, radius, color.V0, color.V1, color.V2, color.V3, thickness, (int)lineType, shift));
        }

        // OpenCV's C API cvCopy on two CvArr headers, found through libcvextern's link to libopencv_core.
        [DllImport("cvextern")]
        public static extern void cvCopy(IntPtr src, IntPtr des, IntPtr mask);
    }

    // Buffers are rows of width * channels bytes, step bytes apart; a result below 0 is OpenCV's error.
    internal static class CvExtern
    {
        private const string Library = "cvextern";

        internal static int Check(int result)
        {
            if (result < 0)
                throw new InvalidOperationException("OpenCV: " + Marshal.PtrToStringUTF8(cve_lastError()));
            return result;
        }

        [DllImport(Library)]
        private static extern IntPtr cve_lastError();

        [DllImport(Library)]
        internal static extern int cve_convert(ref byte src, int width, int height, int srcStep, int srcChannels,
            ref byte dst, int dstStep, int dstChannels);

        [DllImport(Library)]
        internal static extern int cve_gaussianBlur(ref byte src, int width, int height, int step, int channels,
            ref byte dst, int kernelSize);

        [DllImport(Library)]
        internal static extern int cve_pyramid(ref byte src, int width, int height, int step, int channels,
            ref byte dst, int dstWidth, int dstHeight, int up);

        [DllImport(Library)]
        internal static extern int cve_resize(ref byte src, int width, int height, int step, int channels,
            ref byte dst, int dstWidth, int dstHeight, int interpolation);

        [DllImport(Library)]
        internal static extern int cve_houghCircles(ref byte src, int width, int height, int step, int channels, int channel,
            double dp, double minDist, double cannyThreshold, double accumulatorThreshold,
            int minRadius, int maxRadius, float[] circles, int capacity);

        [DllImport(Library)]
        internal static extern int cve_circle(ref byte img, int width, int height, int step, int channels,
            int x, int y, int radius, double v0, double v1, double v2, double v3, int thickness, int lineType, int shift);

        [DllImport(Library)]
        internal static extern int cve_imwrite(byte[] path, ref byte src, int width, int height, int step, int channels);
    }
}

// Stands in for Emgu CV: IColor, the structures (Emgu.CV.Structure) and the enums (Emgu.CV.CvEnum) the code names.
using System;
using System.Drawing;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;

namespace Emgu.CV
{
    // A pixel colour: Dimension channels, held in the first values of an MCvScalar.
    public interface IColor
    {
        int Dimension { get; }

        MCvScalar MCvScalar { get; set; }
    }
}

namespace Emgu.CV.Structure
{
    public struct MCvScalar
    {
        public double V0;
        public double V1;
        public double V2;
        public double V3;

        public MCvScalar(double v0, double v1 = 0, double v2 = 0, double v3 = 0)
        {
            V0 = v0;
            V1 = v1;
            V2 = v2;
            V3 = v3;
        }

        internal double[] ToArray()
        {
            return new[] { V0, V1, V2, V3 };
        }
    }

    public struct Bgr : IColor
    {
        public Bgr(double blue, double green, double red)
        {
            Blue = blue;
            Green = green;
            Red = red;
        }

        public double Blue { get; set; }

        public double Green { get; set; }

        public double Red { get; set; }

        public int Dimension => 3;

        public MCvScalar MCvScalar
        {
            get => new MCvScalar(Blue, Green, Red);
            set
            {
                Blue = value.V0;
                Green = value.V1;
                Red = value.V2;
            }
        }
    }

    public struct Gray : IColor
    {
        public Gray(double intensity)
        {
            Intensity = intensity;
        }

        public double Intensity { get; set; }

        public int Dimension => 1;

        public MCvScalar MCvScalar
        {
            get => new MCvScalar(Intensity);
            set => Intensity = value.V0;
        }
    }

    public struct CircleF
    {
        public CircleF(PointF center, float radius)
        {
            Center = center;
            Radius = radius;
        }

        public PointF Center { get; set; }

        public float Radius { get; set; }
    }

    // The IplImage header fields the code names.
    public struct MIplImage
    {
        public int NChannels;
        public IplDepth Depth;
        public int Width;
        public int ImageSize;
        public IntPtr ImageData;
    }
}

namespace Emgu.CV.CvEnum
{
    // Values are OpenCV's.
    public enum Inter
    {
        Cubic = 2
    }

    public enum LineType
    {
        AntiAlias = 16
    }

    public enum IplDepth
    {
        IplDepth_8U = 8
    }
}

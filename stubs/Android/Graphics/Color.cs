// Stands in for the Android platform: Android.Graphics.Color (Xamarin's struct, named colours as .NET names them).
namespace Android.Graphics
{
    public struct Color
    {
        private readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public byte A => (byte)(argb >> 24);

        public byte R => (byte)(argb >> 16);

        public byte G => (byte)(argb >> 8);

        public byte B => (byte)argb;

        public int ToArgb()
        {
            return argb;
        }

        public static Color Argb(int alpha, int red, int green, int blue)
        {
            return new Color((alpha & 255) << 24 | (red & 255) << 16 | (green & 255) << 8 | (blue & 255));
        }

        public static Color Black => Argb(255, 0, 0, 0);

        public static Color White => Argb(255, 255, 255, 255);

        public static Color Red => Argb(255, 255, 0, 0);

        public static Color Green => Argb(255, 0, 128, 0);

        public static Color Yellow => Argb(255, 255, 255, 0);
    }
}

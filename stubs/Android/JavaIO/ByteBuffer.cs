// Stands in for the Android platform: Java.Nio.ByteBuffer, a plain byte array that USB requests read and fill.
namespace Java.Nio
{
    public class ByteBuffer : Java.Lang.Object
    {
        internal readonly byte[] Bytes;

        private ByteBuffer(int capacity)
        {
            Bytes = new byte[capacity];
        }

        public static ByteBuffer Allocate(int capacity)
        {
            return new ByteBuffer(capacity);
        }

        public sbyte Get(int index)
        {
            return (sbyte)Bytes[index];
        }

        public ByteBuffer Put(int index, sbyte b)
        {
            Bytes[index] = (byte)b;
            return this;
        }
    }
}

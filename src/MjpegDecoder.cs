using System;
using System.IO;
using System.Net.Http;
using System.Threading;

namespace DORREZO
{
    public class FrameReadyEventArgs : EventArgs
    {
        /// <summary>
        /// One whole JPEG, from its FF D8 to its FF D9.
        /// </summary>
        public byte[] FrameBuffer;
    }

    /// <summary>
    /// Reads an MJPEG (multipart/x-mixed-replace) answer on a background thread and raises each
    /// JPEG in it through FrameReady, on the thread that called ParseStream.
    /// </summary>
    public class MjpegDecoder
    {
        public event EventHandler<FrameReadyEventArgs> FrameReady;
        public event EventHandler<ErrorEventArgs> Error;

        SynchronizationContext _context;

        public void ParseStream(Uri uri)
        {
            // Captured here so the handlers run on the caller's thread, as inSpecService does.
            _context = SynchronizationContext.Current;
            new Thread(() => ReadStream(uri)) { IsBackground = true }.Start();
        }

        void ReadStream(Uri uri)
        {
            try
            {
                using (HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
                using (HttpResponseMessage response = client.Send(new HttpRequestMessage(HttpMethod.Get, uri), HttpCompletionOption.ResponseHeadersRead))
                using (Stream stream = response.EnsureSuccessStatusCode().Content.ReadAsStream())
                {
                    byte[] buffer = new byte[65536];
                    int count = 0;
                    while (true)
                    {
                        // A JPEG may span several reads, so the buffer doubles while one is open.
                        if (count == buffer.Length)
                        {
                            Array.Resize(ref buffer, buffer.Length * 2);
                        }
                        int read = stream.Read(buffer, count, buffer.Length - count);
                        if (read == 0)
                        {
                            throw new EndOfStreamException("The camera closed the MJPEG stream");
                        }
                        count += read;
                        count = TakeFrames(buffer, count);
                    }
                }
            }
            catch (Exception e)
            {
                Raise(() => Error?.Invoke(this, new ErrorEventArgs(e)));
            }
        }

        // Raises every complete JPEG in buffer[0, count) and moves the rest to the front;
        // returns the number of bytes kept.
        int TakeFrames(byte[] buffer, int count)
        {
            int start;
            while ((start = IndexOf(buffer, 0, count, 0xD8)) != -1)
            {
                int end = IndexOf(buffer, start + 2, count, 0xD9);
                if (end == -1)
                {
                    return Keep(buffer, start, count);
                }
                byte[] frame = new byte[end + 2 - start];
                Array.Copy(buffer, start, frame, 0, frame.Length);
                Raise(() => FrameReady?.Invoke(this, new FrameReadyEventArgs { FrameBuffer = frame }));
                count = Keep(buffer, end + 2, count);
            }
            // Between frames only a trailing FF can begin the next start marker.
            return count > 0 && buffer[count - 1] == 0xFF ? Keep(buffer, count - 1, count) : 0;
        }

        static int Keep(byte[] buffer, int from, int count)
        {
            Array.Copy(buffer, from, buffer, 0, count - from);
            return count - from;
        }

        // Index of the first FF followed by marker in buffer[from, count), -1 when none.
        static int IndexOf(byte[] buffer, int from, int count, byte marker)
        {
            for (int i = from; i < count - 1; i++)
            {
                if (buffer[i] == 0xFF && buffer[i + 1] == marker)
                {
                    return i;
                }
            }
            return -1;
        }

        void Raise(Action raise)
        {
            if (_context != null)
            {
                _context.Post(o => raise(), null);
            }
            else
            {
                raise();
            }
        }
    }
}

// Stands in for the Wi-Fi cameras: PA250 (MJPEG over HTTP), PA255B (UDP frames) and the TCP camera.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Devices
{
    // PA250: GET /640x480 answers an endless multipart/x-mixed-replace stream of the picture.
    public class Pa250Camera : Camera
    {
        readonly int port;

        public Pa250Camera(byte[] jpeg, int port = 8080) : base(jpeg)
        {
            this.port = port;
        }

        public override void Start()
        {
            Listen(port, Serve);
        }

        void Serve(Socket client)
        {
            var stream = new NetworkStream(client);
            var reader = new StreamReader(stream, Encoding.ASCII);
            string[] request = (reader.ReadLine() ?? "").Split(' ');
            while (!string.IsNullOrEmpty(reader.ReadLine()))
            {
            }
            if (request.Length < 2 || request[0] != "GET" || request[1] != "/640x480")
            {
                Write(stream, "HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                return;
            }
            Write(stream, "HTTP/1.1 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=frame\r\n"
                + "Cache-Control: no-cache\r\nConnection: close\r\n\r\n");
            while (!stopped)
            {
                byte[] jpeg = Picture;
                Write(stream, "--frame\r\nContent-Type: image/jpeg\r\nContent-Length: " + jpeg.Length + "\r\n\r\n");
                stream.Write(jpeg, 0, jpeg.Length);
                Write(stream, "\r\n");
                Thread.Sleep(frameInterval);
            }
        }

        static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }

    // A camera with a line-based control connection that answers "ver" and sends "capture button".
    public abstract class ControlCamera : Camera
    {
        protected readonly int controlPort;

        protected ControlCamera(byte[] jpeg, int controlPort) : base(jpeg)
        {
            this.controlPort = controlPort;
        }

        // What pressing the camera's capture button does.
        public void Capture()
        {
            foreach (Socket control in ClientsOn(controlPort))
                Send(control, "capture button\n");
        }

        protected void ServeControl(Socket control, Action<string> command)
        {
            var reader = new StreamReader(new NetworkStream(control), Encoding.ASCII);
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                line = line.Trim();
                if (line == "ver")
                    Send(control, GetType().Name + " stand-in 1.0\n");
                else
                    command(line);
            }
        }

        protected static void Send(Socket socket, string text)
        {
            try
            {
                socket.Send(Encoding.ASCII.GetBytes(text));
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
            {
            }
        }
    }

    // PA255B: "start" on the control port sends one JPEG per UDP datagram to the caller's port 5003
    // until the control connection closes.
    public class Pa255bCamera : ControlCamera
    {
        public const int MaxDatagram = 65507;
        readonly int udpPort;

        public Pa255bCamera(byte[] jpeg, int controlPort = 5556, int udpPort = 5003) : base(jpeg, controlPort)
        {
            this.udpPort = udpPort;
        }

        public override byte[] Picture
        {
            get { return base.Picture; }
            set
            {
                if (value != null && value.Length > MaxDatagram)
                    throw new ArgumentException("a JPEG of " + value.Length + " bytes does not fit in one UDP datagram ("
                        + MaxDatagram + "); use a smaller or lower-quality picture");
                base.Picture = value;
            }
        }

        public override void Start()
        {
            Listen(controlPort, Serve);
        }

        void Serve(Socket control)
        {
            var peer = new IPEndPoint(((IPEndPoint)control.RemoteEndPoint).Address, udpPort);
            var closed = new ManualResetEventSlim();
            bool sending = false;
            try
            {
                ServeControl(control, line =>
                {
                    if (line != "start" || sending)
                        return;
                    sending = true;
                    Run(() =>
                    {
                        using (var udp = new UdpClient())
                        {
                            while (!closed.Wait(frameInterval) && !stopped)
                            {
                                byte[] jpeg = Picture;
                                try
                                {
                                    udp.Send(jpeg, jpeg.Length, peer);
                                }
                                catch (SocketException)
                                {
                                }
                            }
                        }
                    });
                });
            }
            finally
            {
                closed.Set();
            }
        }
    }

    // TCP camera: "startj" answers "stream started" and streams the picture as JPEG frames back to
    // back to every connection on the data port; "stopj" stops it.
    public class TcpCamera : ControlCamera
    {
        readonly int dataPort;
        volatile bool streaming;

        public TcpCamera(byte[] jpeg, int controlPort = 5556, int dataPort = 5003) : base(jpeg, controlPort)
        {
            this.dataPort = dataPort;
            // The app reads 50000-byte blocks, so frames must come fast for it to show several a second.
            frameInterval = 20;
        }

        public override void Start()
        {
            Listen(controlPort, Serve);
            Listen(dataPort, ServeData);
        }

        void Serve(Socket control)
        {
            try
            {
                ServeControl(control, line =>
                {
                    if (line == "startj")
                    {
                        streaming = true;
                        Send(control, "stream started\n");
                    }
                    else if (line == "stopj")
                        streaming = false;
                });
            }
            finally
            {
                streaming = false;
            }
        }

        void ServeData(Socket data)
        {
            while (!stopped)
            {
                if (streaming)
                    data.Send(Picture);
                Thread.Sleep(frameInterval);
            }
        }
    }
}

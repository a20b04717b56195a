// Stands in for what the Wi-Fi devices share: TCP listeners on 127.0.0.1, one thread per connection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Devices
{
    public abstract class Device : IDisposable
    {
        readonly List<TcpListener> listeners = new List<TcpListener>();
        readonly List<(int Port, Socket Socket)> clients = new List<(int, Socket)>();
        protected volatile bool stopped = true;

        public abstract void Start();

        // .NET sets SO_REUSEADDR on Linux listeners already, so a port frees at once on Stop; setting
        // ReuseAddress by hand would add SO_REUSEPORT and let two stand-ins share a port silently.
        protected void Listen(int port, Action<Socket> serve)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            stopped = false;
            lock (clients)
                listeners.Add(listener);
            Run(() =>
            {
                while (true)
                {
                    Socket client = listener.AcceptSocket();
                    client.NoDelay = true;
                    lock (clients)
                        clients.Add((port, client));
                    Run(() =>
                    {
                        try
                        {
                            serve(client);
                        }
                        finally
                        {
                            lock (clients)
                                clients.Remove((port, client));
                            client.Close();
                        }
                    });
                }
            });
        }

        protected static void Run(Action action)
        {
            new Thread(() =>
            {
                try
                {
                    action();
                }
                // Ends the thread when its socket or listener is closed.
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is System.IO.IOException
                    || e is InvalidOperationException)
                {
                }
            }) { IsBackground = true }.Start();
        }

        // Hangs up the connections accepted on port (their threads close them); the listener goes on accepting.
        protected void CloseClients(int port)
        {
            foreach (Socket s in ClientsOn(port))
                Hangup(s);
        }

        // Shutdown sends FIN at once; closing a socket another thread is sending on could reset it instead.
        static void Hangup(Socket socket)
        {
            try
            {
                socket.Shutdown(SocketShutdown.Both);
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
            {
            }
        }

        protected Socket[] ClientsOn(int port)
        {
            lock (clients)
                return clients.Where(c => c.Port == port).Select(c => c.Socket).ToArray();
        }

        public void Stop()
        {
            stopped = true;
            lock (clients)
            {
                foreach (TcpListener listener in listeners)
                    listener.Stop();
                foreach (var c in clients)
                {
                    Hangup(c.Socket);
                    c.Socket.Close();
                }
                listeners.Clear();
                clients.Clear();
            }
        }

        public void Dispose()
        {
            Stop();
        }
    }

    public abstract class Camera : Device
    {
        protected int frameInterval = 100;
        byte[] picture;

        protected Camera(byte[] jpeg)
        {
            Picture = jpeg;
        }

        // The JPEG served as every frame; may be swapped while running.
        public virtual byte[] Picture
        {
            get { return picture; }
            set
            {
                if (value == null || value.Length < 4 || value[0] != 0xFF || value[1] != 0xD8
                    || value[value.Length - 2] != 0xFF || value[value.Length - 1] != 0xD9)
                    throw new ArgumentException("not a JPEG (FF D8 .. FF D9)");
                picture = value;
            }
        }
    }
}

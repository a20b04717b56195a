/*
 * Drives a camera that sends preview frames as UDP datagrams and reports button presses over a
 * separate TCP control connection. GetImage opens the UDP port, connects the control socket within
 * a time limit, sends a start command and queues WhileCaptureButton on the thread pool. That
 * thread polls CaptureButtonListener and sets Analyzing when a capture press is reported.
 * Meanwhile the frame loop shows frames until execute or Analyzing stops it, then closes the UDP
 * client and runs ImageProcessor on the last frame. The execute, Analyzing, KillThread and
 * capturebutton flags are shared by both threads, and EndStream tears everything down.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Net;
using Android.Graphics;
using Android.Widget;
using System.Threading;
using Emgu.CV.Structure;
using Android.App;
using System.IO;
using System.Drawing;
using Android.Views;
using Android.Content;

namespace DORREZO
{
    public partial class PA255BDecoder : Activity
    {
        private ImageProcessor imageProcessor = new ImageProcessor(640,480);
    public UdpClient receivingUDPClient;
    private IPEndPoint endpoint;
    private int stream_width = 640;
    private int stream_height = 480;
    public Socket highressocket;
    public byte[] buffer;
        public bool execute
            { get; set; }
    public bool ZoomOn = false;
    public Emgu.CV.Image<Bgr, Byte> croppedimage;
    public bool GetImageRunning;
    public bool Analyzing = false;
        public Bitmap returnImage;

        public bool socketconnected;
        /// <summary>
        /// Set by the listener thread when the camera reports a capture press. GetImage resets it
        /// at the end so that the next listener thread loops again.
        /// </summary>
        public bool capturebutton;
        /// <summary>
        /// Stops WhileCaptureButton's loop. It is set by StreamExecute(false) and EndStream and
        /// cleared before each listener thread is queued.
        /// </summary>
        public bool KillThread;
        public void GetImage(ImageView theimage, TextView zonea, TextView zoneb, TextView zoned, TextView mainlabel, TextView results)
    {
            try
            {

                // A new UdpClient binds the port on each call, so the paths below close it again;
                // otherwise a later call could not bind the same port.
                receivingUDPClient = new UdpClient(5003);
                endpoint = new IPEndPoint(IPAddress.Any, 0);

                int dstwidth = DORREZOActivity.widthInPixels;
                int dstheight = DORREZOActivity.previewHeight;

                try
                {

                    
                    if (highressocket == null)
                    {

                        highressocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        
                        // Waits at most 3 s for the connect. On timeout the attempt keeps running
                        // in the background and Connected is checked straight away, so a
                        // connection that completes later is not waited for.
                        CallWithTimeout(ConnectToSocket, 3000, highressocket);
                        
                        if (highressocket != null && highressocket.Connected)
                        {
                            Console.WriteLine("CONNECTED");
                        }
                        else
                        {
                            Console.WriteLine("FAILED");
                        }


                    }
                    else if (highressocket.Connected)
                    {

                        socketconnected = true;
                        
                    }
                    else
                    {

                        Console.WriteLine(ConnectToCamera("test").ToString());
                        Console.WriteLine("Had to reinitialize socket");
                        socketconnected = true;

                    }

                    // When the control socket is not connected, no start command is sent and no
                    // listener thread runs. The frame loop then ends only through StreamExecute or
                    // AnalyzedCalled.
                    if (highressocket.Connected)
                    {
                        string sendmessage = "start\n";
                        byte[] messagesend = Encoding.Default.GetBytes(sendmessage);

                        highressocket.Send(messagesend);

                        // The 2 s timeout makes the listener's blocking reads return periodically,
                        // so it can notice KillThread.
                        highressocket.ReceiveTimeout = 2000;



                        // Cleared before queuing, since a previous EndStream or
                        // StreamExecute(false) left it set and the new listener would otherwise
                        // exit at once.
                        KillThread = false;
                        System.Threading.ThreadPool.QueueUserWorkItem(o => WhileCaptureButton());
                    }
                }
                catch (Exception)
                {
                    Console.WriteLine("Cannot Connect to Camera");
                    // Closed here because the UDP client was opened before the connect attempt.
                    receivingUDPClient.Close();
                    return;
                }


                while (execute && !Analyzing)
                    {
                        try
                        {
                        buffer = receivingUDPClient.Receive(ref endpoint);

                        // A datagram that does not decode is passed over; the last frame stays.
                        Bitmap decoded = BitmapFactory.DecodeByteArray(buffer, 0, buffer.Length);
                        if (decoded == null)
                            continue;
                        returnImage = decoded;


                        RunOnUiThread(() =>
                            {
                            theimage.SetImageBitmap(Bitmap.CreateScaledBitmap(returnImage, dstwidth, dstheight, false));

                        });
                      
                        GC.Collect();
                        }
                        catch (IOException)
                        {
                            // Only an IOException is handled here; other exceptions leave the loop
                            // and reach the outer catch, which calls EndStream.
                            execute = false;
                        }
                    } //<--loop set to go on for ever unless user presses something.
                // Whatever ended the loop, the stream is marked stopped and the port is released
                // before analysis, which then works only on the stored returnImage.
                execute = false;
                receivingUDPClient.Close();
                if (Analyzing)
                {
                    Analyzing = false;
                    DORREZOActivity.live = false;

                    RunOnUiThread(() =>
                    {
                        mainlabel.Text = "ANALYZING";
                    });
                    croppedimage = new Emgu.CV.Image<Bgr, Byte>(returnImage);


                    RunOnUiThread(() =>
                    {
                        String statusCode = "nothing";
                        imageProcessor.processAnalyzeCommand(ref croppedimage, ref theimage, ref mainlabel, ref zonea, ref zoneb, ref zoned, 0, ref statusCode);


                        // A verdict reaches results only when it is not one of the two rejection
                        // messages. These are exact string matches against what
                        // processAnalyzeCommand writes into mainlabel.
                        if (mainlabel.Text != "Image is too dirty or not focused" && mainlabel.Text != "Image is not suffiecently centered")
                        {
                            results.Text = mainlabel.Text;
                            if (mainlabel.Text == "FAIL")
                            {
                                results.SetTextColor(Android.Graphics.Color.Red);

                            }
                            else
                            {
                                results.SetTextColor(Android.Graphics.Color.Green);

                            }

                            DORREZOActivity.textResults28.Text = "P";

                            var drawable = croppedimage.ToBitmap();


                            theimage.SetImageBitmap(drawable);
                        }

                    });

                }

                capturebutton = false;
            }

            catch (Exception e)
            {
                execute = false;

                Console.WriteLine("error occured. Error:" + e.Message);

                EndStream();
            }

        }

        /// <summary>
        /// Runs the action on a delegate worker and waits up to the timeout; on success EndInvoke
        /// rethrows any exception from the action. On timeout it aborts the worker only if the
        /// worker has already recorded itself in threadToKill; otherwise it just returns.
        /// </summary>
        static void CallToTimeout(Action action, int timeoutMilliseconds)
        {
            System.Threading.Thread threadToKill = null;
            Action wrappedAction = () =>
            {
                threadToKill = System.Threading.Thread.CurrentThread;
                action();
            };

            IAsyncResult result = wrappedAction.BeginInvoke(null, null);
            if (result.AsyncWaitHandle.WaitOne(timeoutMilliseconds))
            {
                wrappedAction.EndInvoke(result);

            }
            else
            {
                if (threadToKill != null)
                {
                    threadToKill.Abort();
                }
            }
        }
        /// <summary>
        /// Runs on a thread-pool thread. Each CaptureButtonListener call can block for up to the
        /// socket's receive timeout, so the loop ends within about that long after KillThread is
        /// set. It also ends as soon as a capture press is read, and that press sets Analyzing for
        /// the frame loop.
        /// </summary>
        public void WhileCaptureButton()
        {
            while (!capturebutton && !KillThread)
            {

                capturebutton = CaptureButtonListener();

            }
            if (capturebutton)
            {
                Console.WriteLine("Here We GO!");
                Analyzing = true;

            }
        }
        /// <summary>
        /// Reads one chunk of at most 50 bytes and looks for the camera's messages in it; a timeout
        /// or socket error is swallowed, leaves the text empty and gives false. Only "capture
        /// button" returns true, and "capture complete" differs from other text only in what it
        /// logs. The decoded string keeps the unused tail of the buffer as NUL characters, which
        /// does not stop Contains from matching.
        /// </summary>
        public bool CaptureButtonListener()
        {
            if (execute)
            {
                byte[] checkforbutton = new byte[50];
                String buttoncheck = "";
                try
                {
                    highressocket.ReceiveTimeout = 2000;
                    highressocket.Receive(checkforbutton);
                    buttoncheck = Encoding.ASCII.GetString(checkforbutton);

                }
                catch (Exception)
                {
                }



                if (buttoncheck.Contains("capture button"))
                {
                    Console.WriteLine("Analyze that Fiber Yo!");
                    return true;

                }
                else if (buttoncheck.Contains("capture complete"))
                {
                    Console.WriteLine("Capture Complete ERASED!");
                    return false;
                }
                else
                    return false;
            }
            else
                return false;
        }
        /// <summary>
        /// Discards whatever is waiting on the control socket. The first read decodes the whole
        /// 36-byte array, so any read that does not throw yields a non-empty string and enters the
        /// loop. The loop then decodes only the bytes received and stops when a read fails or times
        /// out after 2 s. It always returns true.
        /// </summary>
        public bool CleanBuffer()
        {
            byte[] TRASH = new byte[36];
            String TrashString = "";
            highressocket.ReceiveTimeout = 2000;
            try
            {
                highressocket.Receive(TRASH);
                TrashString = Encoding.ASCII.GetString(TRASH);
            }
            catch (Exception)
            {
                TrashString = "";
            }
            while (!String.IsNullOrEmpty(TrashString))
            {
                TRASH = new byte[36];
                try
                {
                    // A closed connection reads 0 bytes, which ends the loop.
                    int received = highressocket.Receive(TRASH);
                    TrashString = Encoding.ASCII.GetString(TRASH, 0, received);
                }
                catch (Exception)
                {
                    TrashString = "";
                }
            }
            return true;
        }
        /// <summary>
        /// Setting false also sets KillThread so the listener thread stops. Setting true does not
        /// clear KillThread; GetImage does that itself.
        /// </summary>
        public void StreamExecute(bool State)
        {
            if (!State)
            {
                execute = false;
                KillThread = true;
            }
            else if (State)
            {
                execute = true;
            }
        }
        public void ZoomEnabled(bool request)
        {
            if (request)
            {
                ZoomOn = true;
            }
            else if (!request)
            {
                ZoomOn = false;
            }
        }
        public void AnalyzedCalled(bool request)
        {
            if (request)
            {
                Analyzing = true;
            }
            else if (!request)
            {
                Analyzing = false;
            }
        }
        /// <summary>
        /// Nulling the client makes a repeated call skip the close, and the two flags stop both the
        /// frame loop and the listener thread.
        /// </summary>
        public void EndStream()
        {
            if (receivingUDPClient != null)
            {
                receivingUDPClient.Close();
                receivingUDPClient = null;
            }
            execute = false;
            KillThread = true;
        }

        /// <summary>
        /// Sends the version request and returns the first reply chunk as text. The string is
        /// always 36 characters long, padded with NULs when the reply is shorter, and empty when
        /// sending or reading fails or times out.
        /// </summary>
        public string GetVersionNumber()
        {

            string version = "";
            try
            {
                string sendmessage = "ver\n";
                byte[] messagesend = Encoding.Default.GetBytes(sendmessage);
                highressocket.Send(messagesend);


                byte[] TRASH = new byte[36];
                highressocket.ReceiveTimeout = 2000;
                highressocket.Receive(TRASH);
                version = Encoding.ASCII.GetString(TRASH);


            }
            catch (Exception)
            {
                version = "";
            }

            return version;


        }
        /// <summary>
        /// Connects to the control port on the host named by DORREZO_WIFI_HOST, or on a built-in
        /// default when that is unset; IPAddress.Parse needs a literal IP address. Failures are
        /// swallowed, so callers must check Connected.
        /// </summary>
        private void ConnectToSocket(Socket HighResSocket)
        {
            try
            {
                if (HighResSocket == null)
                {
                    return;
                }

                HighResSocket.Connect(IPAddress.Parse(System.Environment.GetEnvironmentVariable("DORREZO_WIFI_HOST") ?? "10.10.0.1"), 5556);
                

            }
            catch (Exception)
            {
            }
            
        }

        delegate object WorkDelegate(string arg);

        /// <summary>
        /// Runs the action on a task and waits up to the timeout. On timeout the task is left
        /// running rather than cancelled, and any exception from the wait is swallowed.
        /// </summary>
        private void CallWithTimeout(Action<Socket> action, int timeoutMilliseconds, Socket socket)
        {
            try
            {
                Action wrappedAction = () =>
                {
                    
                    action(socket);
                };


                System.Threading.Tasks.Task.Run(wrappedAction).Wait(timeoutMilliseconds);
                
            }
            
            catch (Exception)
            {
            }

        }
        /// <summary>
        /// Replaces highressocket with a new socket and connects synchronously. Unlike
        /// ConnectToSocket, it lets connection errors propagate; the argument is returned
        /// unchanged.
        /// </summary>
        object ASYNCconnect(String arg)
    {
            highressocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            highressocket.Connect(IPAddress.Parse(System.Environment.GetEnvironmentVariable("DORREZO_WIFI_HOST") ?? "10.10.0.1"), 5556);
            return arg;
    }
    }
}

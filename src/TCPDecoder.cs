/*
 * Streams camera frames over two TCP connections: a control socket for commands and status
 * messages, and a data connection whose bytes are cut into frames between a start marker and an
 * end marker. GetImage sends the start command and queues a listener that polls
 * CaptureButtonListener. It waits until that listener reports the stream started, then opens the
 * data connection and reads fixed-size blocks, assembling each frame and posting it to theimage. A
 * capture press on the control socket sets Analyzing, which ends the loop; the stream is then
 * stopped and ImageProcessor analyses the image currently shown. The listener and the frame loop
 * share the execute, Analyzing, KillThread, capturebutton and streamstarted flags.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Threading;
using Android.Graphics;
using Android.Widget;
using Android.App;
using Android.Media;
using Android.Content;
using Emgu.CV;
using Emgu.CV.Structure;
using Android.Views;
using System.Text;
using Android.Runtime;
using System.Drawing;

namespace DORREZO
{
    public partial class TCPDecoder : Activity
    {
        private ImageProcessor imageProcessor = new ImageProcessor(640, 480);

        /// <summary>
        /// Data connection for frame bytes. It is kept across calls and is created only once the
        /// camera reports the stream started.
        /// </summary>
        public TcpClient receivingTCPClient;
        public Socket socket;
        public bool execute
        { get; set; }
        public byte[] buffer;
        public bool ZoomOn = false;
        public Emgu.CV.Image<Bgr, Byte> croppedimage;
        public bool GetImageRunning;
        public bool Analyzing = false;

        public bool socketconnected;
        public bool capturebutton;
        public bool KillThread;
        private int stream_width = 640;
        private int stream_height = 480;

        /// <summary>
        /// Set by the listener thread when "stream started" arrives; GetImage waits on it before
        /// opening the data connection.
        /// </summary>
        public bool streamstarted;

        private int status_code;
        public void GetImage(ImageView theimage, TextView zonea, TextView zoneb, TextView zonec, TextView zoned, TextView mainlabel) //---< getImage will stream images to the imageview
        {
            try
            {
                try
                {
                    if (socket == null)
                        Console.WriteLine(ConnectToCamera("test").ToString());
                    else if (socket.Connected)
                    {
                        socketconnected = true;
                    }
                    else
                    {
                        Console.WriteLine(ConnectToCamera("test").ToString());
                        Console.WriteLine("Had to reinitialize socket");
                        socketconnected = true;

                    }

                    if (socket.Connected)
                    {
                        string sendmessage = "startj\n";
                        byte[] messagesend = Encoding.Default.GetBytes(sendmessage);
                        socket.Send(messagesend);

                        // The 500 ms timeout keeps the listener's reads short while GetImage waits
                        // for "stream started". CaptureButtonListener raises it to 2 s once that
                        // message is seen.
                        socket.ReceiveTimeout = 500;
                        KillThread = false;
                        System.Threading.ThreadPool.QueueUserWorkItem(o =>
                        {

                            // Each CaptureButtonListener call returns after one read or timeout,
                            // so KillThread is rechecked regularly. The loop ends on a capture
                            // press, which also labels the UI and sets Analyzing for the frame
                            // loop.
                            while (!capturebutton && !KillThread)
                            {

                                capturebutton = CaptureButtonListener();

                            }
                            if (capturebutton)
                            {

                                RunOnUiThread(() =>
                                {
                                    mainlabel.Text = "ANALYZING";
                                });
                                Console.WriteLine("Here We GO!");
                                Analyzing = true;

                            }
                        });

                        // Waits about 4.5 s for the camera's "stream started" before giving up.
                        int streamstartedcounter = 0;
                        while (!streamstarted && streamstartedcounter < 10)
                        {
                            Thread.Sleep(streamstartedcounter * 100);
                            streamstartedcounter += 1;
                        }

                        // Without the start report, the attempt counts as a connection failure:
                        // the SocketException thrown below lands in the catch that shows the
                        // dialog.
                        if (streamstarted)
                        {
                            // On first use, streamstarted is cleared and the data connection is
                            // opened after a further second. An existing but disconnected client
                            // is reconnected in place.
                            if (receivingTCPClient == null)
                            {
                                streamstarted = false;
                                Thread.Sleep(1000);
                                receivingTCPClient = new TcpClient();
                                receivingTCPClient.Connect(IPAddress.Parse(System.Environment.GetEnvironmentVariable("DORREZO_WIFI_HOST") ?? "10.10.0.1"), 5003);
                            }
                            else if(!receivingTCPClient.Connected)
                            {
                                receivingTCPClient.Connect(IPAddress.Parse(System.Environment.GetEnvironmentVariable("DORREZO_WIFI_HOST") ?? "10.10.0.1"), 5003);

                            }
                        }
                        else
                            throw new SocketException();

                    }


                }
                catch (Exception)
                {
                    // The dialog is built here and shown through RunOnUiThread; GetImage then
                    // returns without streaming.
                    Android.App.AlertDialog.Builder failed_to_connect = new Android.App.AlertDialog.Builder(this);
                    failed_to_connect.SetMessage("Cannot Connect to Camera");
                    failed_to_connect.SetTitle("Attention!");
                    failed_to_connect.SetNeutralButton("OK", delegate { failed_to_connect.Dispose(); } );
                    RunOnUiThread(() =>
                    {
                        failed_to_connect.Show();
                    });
                    return;
                }
                // The zoom window trims 20% from each edge. For 640x480 it starts at (128, 96) and
                // measures 384 by 288 pixels, the central 60% in each direction.
                int zoomwindow_left = (int)(stream_width * 0.2);
                int zoomwindow_top = (int)(stream_height * 0.2);
                int zoomwindow_width = stream_width;
                int zoomwindow_height = stream_height;

                zoomwindow_width = stream_width - zoomwindow_left * 2;
                zoomwindow_height = stream_height - zoomwindow_top * 2;

                // Frames are assembled in this array, so a frame must fit in 300000 bytes. A
                // larger one makes Array.Copy throw into the outer catch, which ends the stream.
                byte[] framecontents = new byte[300000];

                // ReadBytes is always asked for ReceiveBufferSize bytes, so this value is also the
                // block size that the frame search works on.
                receivingTCPClient.ReceiveBufferSize = 50000;
                receivingTCPClient.SendBufferSize = 50000;

                BinaryReader tcp_stream;
                tcp_stream = new BinaryReader(receivingTCPClient.GetStream());

                // BinaryReader.ReadBytes blocks until the full count has arrived and returns fewer
                // bytes only at the end of the stream.
                byte[] block = tcp_stream.ReadBytes(receivingTCPClient.ReceiveBufferSize);
                byte[] _preamble = { 0xFF, 0xD8 };

                byte[] _postamble = { 0xFF, 0xD9 };

                try
                {
                    while (execute && !Analyzing)
                    {
                        // Find's result is used as the index of the first start marker, with -1
                        // meaning none. The end marker is looked for only in the following blocks,
                        // so the whole rest of this block from the marker on goes into the frame.
                        int found_index = block.Find(_preamble);
                        if (found_index != -1)
                        {
                            // Example: a marker at index 1000 of a 50000-byte block copies 49000
                            // bytes; frame_index counts the bytes stored so far.
                            int frame_index = block.Length - found_index;

                            Array.Copy(block, found_index, framecontents, 0, frame_index);

                            while (true)
                            {

                                Console.WriteLine("Reading" + " " + receivingTCPClient.ReceiveBufferSize + " " + "Bytes");
                                block = tcp_stream.ReadBytes(receivingTCPClient.ReceiveBufferSize);
                                // This is the offset just past the end marker. When Find gives -1
                                // the sum is 1, which is what the test below treats as no marker
                                // in this block.
                                int stream_end_index = block.Find(_postamble) + 2; //0xFF. 0xD9

                                if (stream_end_index != 1)
                                {
                                    // Continuing the example, an end marker at index 3000 gives
                                    // 3002, so 3002 bytes are appended and the frame is 52002
                                    // bytes long.
                                    Array.Copy(block, 0, framecontents, frame_index, stream_end_index);
                                    frame_index += stream_end_index;
                                    byte[] frame = new byte[frame_index];

                                    Array.Copy(framecontents, 0, frame, 0, frame_index);  //<--frame "should" contain the frame end start and middle to form the entire image


                                    // With zoom on, the frame is decoded into an Emgu image whose
                                    // ROI is set to the central window. croppedimage is a field,
                                    // and the UI lambda reads it when it runs.
                                    if (ZoomOn)
                                    {
                                        croppedimage = new Emgu.CV.Image<Bgr, Byte>(BitmapFactory.DecodeByteArray(frame, 0, frame.Length));
                                        croppedimage.ROI = new System.Drawing.Rectangle(zoomwindow_left, zoomwindow_top, zoomwindow_width, zoomwindow_height);

                                        RunOnUiThread(() =>
                                        {
                                            theimage.SetImageBitmap(croppedimage.ToBitmap());
                                        });

                                    }
                                    else
                                    {
                                        RunOnUiThread(() =>
                                        {
                                            theimage.SetImageBitmap(BitmapFactory.DecodeByteArray(frame, 0, frame.Length));
                                        });
                                    }


                                    // The bytes after the end marker move to the front of block
                                    // (Array.Copy handles the overlap), then exactly
                                    // stream_end_index new bytes refill the tail. Block thus keeps
                                    // its size, and the next outer pass searches it for the next
                                    // start marker. With 3002, 46998 bytes move and 3002 are read.
                                    Array.Copy(block, stream_end_index, block, 0, (block.Length - stream_end_index));
                                    byte[] tempbuffer = tcp_stream.ReadBytes(stream_end_index);
                                    Array.Copy(tempbuffer, 0, block, (block.Length - stream_end_index), tempbuffer.Length);
                                    break;
                                }
                                else
                                {

                                    // <--fill our framefragment array with smaller pieces
                                    Array.Copy(block, 0, framecontents, frame_index, block.Length);
                                    frame_index += block.Length;

                                }
                            }
                        }
                        else
                            // No frame start in this block: the next block is read.
                            block = tcp_stream.ReadBytes(receivingTCPClient.ReceiveBufferSize);
                    } //<--loop set to go on for ever unless user presses something.
                }
                catch (IOException)
                {
                    // Only an IOException is handled here; other exceptions reach the outer catch
                    // and EndStream.
                    execute = false;
                }

                execute = false;
                if (Analyzing)
                {

                    Analyzing = false;
                    // StopStream sends the stop command and sets KillThread, so the listener
                    // thread ends too.
                    StopStream();

                    RunOnUiThread(() =>
                    {
                        mainlabel.Text = "ANALYZING";
                    });

                    RunOnUiThread(() =>
                    {
                        // Analysis works on theimage's drawing cache, the frame as the view
                        // renders it, not on the raw frame bytes. Without a cache, a dialog is
                        // shown instead.
                        if (theimage.GetDrawingCache(false) != null)
                        {
                            croppedimage = new Emgu.CV.Image<Bgr, Byte>(theimage.GetDrawingCache(false));
                            String statusCode = "nothing";
                            imageProcessor.processAnalyzeCommand(ref croppedimage, ref theimage, ref mainlabel, ref zonea, ref zoneb, ref zoned, 1, ref statusCode);

                            // Unless mainlabel holds one of the two rejection messages, matched
                            // exactly, the processed croppedimage replaces the display and the
                            // label returns to its idle prompt.
                            if (mainlabel.Text != "Image is too dirty or not focused" && mainlabel.Text != "Image is not suffiecently centered")
                            {

                                var drawable = croppedimage.Bitmap;


                                theimage.SetImageBitmap(drawable);
                                mainlabel.Text = "Press Live to Begin Streaming";
                            }
                        }
                        else
                        {
                            Android.App.AlertDialog.Builder no_image = new Android.App.AlertDialog.Builder(this);
                            no_image.SetTitle("GVIS");
                            no_image.SetMessage("No Image to Analyze");
                            no_image.SetPositiveButton("OK", delegate { no_image.Dispose(); });
                            no_image.Show();
                            mainlabel.Text = "Press Live to Begin Streaming";
                        }

                    });

                }

                // Reset so that the next GetImage's listener thread loops instead of ending at
                // once.
                capturebutton = false;
            }

            catch (Exception e)
            {
                execute = false;

                Console.WriteLine("error occured. Error:" + e.Message);

                EndStream();
            }

        }
        delegate object WorkDelegate(string arg);


        /// <summary>
        /// Throws when the control socket is missing or closed; EndStream catches that.
        /// </summary>
        public void StopStream()
        {
            string sendmessage = "stopj\n";
            byte[] messagesend = Encoding.Default.GetBytes(sendmessage);
            socket.Send(messagesend);
            KillThread = true;
        }
        /// <summary>
        /// Runs the action on a delegate worker and waits up to the timeout. EndInvoke rethrows any
        /// exception from the action; on timeout the worker is aborted and a TimeoutException is
        /// thrown.
        /// </summary>
        static void CallWithTimeout(Action action, int timeoutMilliseconds)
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
                threadToKill.Abort();
                throw new TimeoutException();
            }
        }
        /// <summary>
        /// Reads one control chunk of up to 50 bytes, under whatever receive timeout GetImage or an
        /// earlier "stream started" set; errors and timeouts leave the text empty and give false.
        /// Only "capture button" returns true. "stream started" sets streamstarted and lengthens
        /// the timeout to 2 s, and "capture complete" only logs.
        /// </summary>
        public bool CaptureButtonListener()
        {
            if (execute)
            {
                byte[] checkforbutton = new byte[50];
                String buttoncheck = "";
                try
                {
                    socket.Receive(checkforbutton);
                    buttoncheck = Encoding.ASCII.GetString(checkforbutton);
                }
                catch(Exception)
                {
                }
                
                

                if (buttoncheck.Contains("capture button"))
                {
                    Console.WriteLine("Analyze that Fiber Yo!");
                    return true;

                }
                else if(buttoncheck.Contains("capture complete"))
                {
                    Console.WriteLine("Capture Complete ERASED!");
                    return false;
                }
                else if (buttoncheck.Contains("stream started"))
                {
                    streamstarted = true;
                    socket.ReceiveTimeout = 2000;
                    return false;
                }
                else
                    return false;
            }
            else
                return false;
        }
        /// <summary>
        /// Drains the control socket. A first read that does not throw always yields a 36-character
        /// string and enters the loop, which then decodes only the bytes received and stops on a
        /// timeout or error. No timeout is set here, so each wait lasts as long as the socket's
        /// current ReceiveTimeout. It always returns true.
        /// </summary>
        public bool CleanBuffer()
        {
            byte[] TRASH = new byte[36];
            String TrashString ="";
            try
            {
                socket.Receive(TRASH);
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
                    int received = socket.Receive(TRASH);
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
        /// Setting false also stops the listener thread; setting true leaves KillThread for
        /// GetImage to clear.
        /// </summary>
        public void StreamExecute(bool State)
        {
            if (!State)
            {
                execute = false;
                KillThread = true;
            }
            else if(State)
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
        /// The data connection is closed first. StopStream then sends the stop command, and a
        /// failure on a dead control socket is ignored so the flags are still cleared.
        /// </summary>
        public void EndStream()
        {
            if (receivingTCPClient != null)
            {
                receivingTCPClient.Close();
                receivingTCPClient = null;
            }
            try
            {
                StopStream();
            }
            catch(Exception)
            {
                //do nothing
                    
            }

            execute = false;
            KillThread = true;
        }

        /// <summary>
        /// Returns the first reply chunk to the version request. It is always 36 characters,
        /// NUL-padded when shorter, or empty when sending or reading fails or takes over 2 s.
        /// </summary>
        public string GetVersionNumber()
        {

            string version = "";
            try
            {
                string sendmessage = "ver\n";
                byte[] messagesend = Encoding.Default.GetBytes(sendmessage);
                socket.Send(messagesend);


                byte[] TRASH = new byte[36];
                socket.ReceiveTimeout = 2000;
                socket.Receive(TRASH);
                version = Encoding.ASCII.GetString(TRASH);


            }
            catch (Exception)
            {
                version = "";
            }

            return version;


        }
        /// <summary>
        /// Replaces socket with a new one and connects to the control port on the host from
        /// DORREZO_WIFI_HOST, or on a default. Errors propagate, and the argument is returned
        /// unchanged.
        /// </summary>
        object ASYNCconnect(String arg)
        {
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Connect(IPAddress.Parse(System.Environment.GetEnvironmentVariable("DORREZO_WIFI_HOST") ?? "10.10.0.1"), 5556);
            return arg;
        }
    }
}

using System;
using System.Threading;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using System.Runtime.InteropServices;
using Android.Media;
using Android.Hardware;
using Java.Lang;
using Java.IO;
using Exception = System.Exception;
using Math = System.Math;
using Emgu.CV.CvEnum;
using System.Diagnostics;

using Android.Util;
using Emgu.CV.Structure;

namespace DORREZO
{
    /// <summary>
    /// Started service that polls the native capture library on a timer and publishes each frame
    /// through the static FrameReady event; it has no binding.
    /// </summary>
    [Service]
    public class inSpecService : Service
    {
        private int prepareCam = -1;
        private Timer _timer;

        private int camerabase = -1;

        private int cameraId = 0;
        private int cameraBase = 0;
        private ImageView theImageView = null;
        private const int IMG_WIDTH = 800;
        private const int IMG_HEIGHT = 600;
        private const int ERROR_LOCAL = -1;
        private const int SUCCESS_LOCAL = 0;
      
        private int frameCount = 0;

        /// <summary>
        /// Sized to hold one frame: 800 x 600 = 480000 pixels, one int per pixel, filled in
        /// row-major order.
        /// </summary>
        int[] imageBuffer = new Int32[480000];
        private Emgu.CV.Image<Bgr, byte> image1c = null;
        SynchronizationContext _context;
        private ImageView imageView = null;


   
        [DllImport("libImageProc.so", EntryPoint = "getBuffVal")]
        public static extern uint getBuffVal(int theOffset);
        [DllImport("libImageProc.so", EntryPoint = "getBuffIndex")]
        public static extern int getBuffIndex();
        [DllImport("libImageProc.so", EntryPoint = "startcapturing")]
        public static extern int startcapturing();
        [DllImport("libImageProc.so", EntryPoint = "prepareCameraWithBase")]
        public static extern int prepareCameraWithBase(int videoid, int camerabase);
        [DllImport("libImageProc.so", EntryPoint = "processCamera")]
        public static extern void processCamera();
        [DllImport("libImageProc.so", EntryPoint = "stopCamera")]
        public static extern void stopCamera();

        [DllImport("libImageProc.so", EntryPoint = "checkCamerabase")]
        public static extern int checkCamerabase();
        [DllImport("libImageProc.so", EntryPoint = "opendevice")]
        public static extern int opendevice(int i);
        [DllImport("libImageProc.so", EntryPoint = "closedevice")]
        public static extern int closedevice();
        [DllImport("libImageProc.so", EntryPoint = "initdevice")]
        public static extern int initdevice();
        [DllImport("libImageProc.so", EntryPoint = "uninitdevice")]
        public static extern int uninitdevice();
        [DllImport("libImageProc.so", EntryPoint = "stopcapturing")]
        public static extern int stopcapturing();
        [DllImport("libImageProc.so", EntryPoint = "readframeonce")]
        public static extern int readframeonce();
        [DllImport("libImageProc.so", EntryPoint = "allocate")]
        public static extern int allocate();
        [DllImport("libImageProc.so", EntryPoint = "deallocate")]
        public static extern int deallocate();

        /// <summary>
        /// Static, so subscribers receive frames without binding to the service; handlers run on
        /// the context captured in OnStart.
        /// </summary>
        public static event EventHandler<CameraReadyEventArgs> FrameReady;

        public class CameraReadyEventArgs : EventArgs
        {
            /// <summary>
            /// This is the service's own buffer, not a copy, so the next tick overwrites it while a
            /// handler may still be reading it.
            /// </summary>
            public int[] FrameBuffer;
        }

        public override void OnStart(Intent intent, int startId)
        {
            base.OnStart(intent, startId);
            // Captured so frames can be posted back to the thread that started the service; the
            // timer callback runs on a pool thread.
            _context = SynchronizationContext.Current;
            Android.Util.Log.Debug("inSpecService", "inSpecService started");

            try
            {
                // Only the timer setup runs here; exceptions inside later ticks are caught within
                // the callback and never reach this handler.
                FrameCapture();
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
                Toast.MakeText(this, e.Message, ToastLength.Long).Show();
            }


        }

        public override void OnDestroy()
        {
            base.OnDestroy();  // Always call the superclass
            // Set only by FrameCapture, so this throws if OnDestroy runs before OnStart.
            _timer.Dispose();  // Stop the timer
            Android.Util.Log.Debug("SimpleService", "SimpleService stopped");
        }

        public void FrameCapture()
        {
            Byte n;
            Bitmap _bitmap = Bitmap.CreateBitmap(IMG_WIDTH,
            IMG_HEIGHT, Bitmap.Config.Argb8888);

            // Fires immediately and then every 100 ms; nothing is read until the counter has
            // passed 10, so the first eleven ticks only count.
            _timer = new Timer((o) =>
            {
                if (frameCount++ > 10)
                {
                    try
                    {
                        // Holds the counter near 12 once capture is running, so it never climbs
                        // toward int overflow.
                        if (frameCount > 12)
                            frameCount--;
                        int i = 0;
                        int result = 0;

                        result = readframeonce();
                 
                        // Pixels are copied only after a successful read; on failure the buffer
                        // keeps the previous frame and nothing is posted.
                        if (result == SUCCESS_LOCAL)
                        {
                            n = 255;
                       
                            for (int row = 0; row < IMG_HEIGHT; row++)
                            {
                                for (int col = 0; col < IMG_WIDTH; col++)
                                {
                                    // One native call per pixel: 480000 calls each tick. The uint
                                    // is cast to int, so values above int.MaxValue come out
                                    // negative.
                                    imageBuffer[i] = (int)getBuffVal(i);
                                    i++;
                                }
                            }
                        }
                     


                        try
                        {


                            if (result == SUCCESS_LOCAL)
                            {

                                // The posted handler reads imageBuffer later, by which time the
                                // next tick may already be refilling it.
                                _context.Post((m) => {
                                    if (FrameReady != null)
                                    {
                                        FrameReady(this, new CameraReadyEventArgs { FrameBuffer = imageBuffer });
                                    }
                                }, null);
                            }

                        }
                        catch (System.Exception ex)
                        {

                            Android.Util.Log.WriteLine(Android.Util.LogPriority.Warn, "GVIS", ex.Message);
                        }
                    }
                    catch (System.Exception e)
                    {
                        System.Console.Write(e.Message);

                    }
                    Android.Util.Log.Debug("inSpecService", "Capturing a Frame");

                }
            }, null, 0, 100);
        }

        /// <summary>
        /// Order matters: capture stops before the device is uninitialised, and the device is
        /// uninitialised before it is closed.
        /// </summary>
        private void stopTheCamera()
        {
            stopcapturing();
            uninitdevice();
            closedevice();
        }

        public override IBinder OnBind(Intent intent)
        {
            // Returning null means clients can only start and stop the service, never bind to it.
            return null;
        }
    }
}

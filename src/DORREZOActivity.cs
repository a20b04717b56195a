/*
 * Runs an image inspection screen: it picks one image source, shows its frames live, analyses one
 * frame on request, stamps and saves images, writes HTML reports and tracks a USB power meter.
 * OnCreate picks the source from flags set by the Wi-Fi check: an MJPEG stream feeding
 * mjpeg_FrameReady, decoder objects running GetImage on the thread pool, or the native capture
 * library, whose service raises FrameReady into cameraFrameReady. The buttons set the static flags
 * live, first and save_image, and the frame handlers act on them. Meter state sits in static
 * fields shared with the nested UsbBroadcastReceiver, and request codes 0 to 3 link launched
 * screens to OnActivityResult.
 */
using System;
using System.Text.RegularExpressions;
using System.IO;
using Android.Util;
using Android.App;
using Android.Net;
using Android.OS;
using Android.Content;
using Android.Widget;
using Android.Net.Wifi;
using Android.Support.V4.Content;
using Android.Support.V4.App;
using Android.Content.PM;
using Android.Graphics;
using Android.Runtime;
using Emgu.CV;
using Emgu.CV.Structure;
using Emgu.CV.CvEnum;
using Android.Media;
using Android.Hardware.Usb;
using Android.Views;
using Java.IO;



namespace DORREZO
{
    /// <summary>
    /// Launcher activity locked to portrait. SingleTop keeps a single instance on top of the task.
    /// The two USB intent filters and the device_filter metadata let the system route attach and
    /// detach of devices matching that filter resource to this activity.
    /// </summary>
    [Activity(Label = "RENRODEX",
    ScreenOrientation = ScreenOrientation.Portrait,
    MainLauncher = true,
      LaunchMode = Android.Content.PM.LaunchMode.SingleTop,
      Icon = "@drawable/gicon"
      )]
    [IntentFilter(new[] { UsbManager.ActionUsbDeviceAttached })]
    [IntentFilter(new[] { UsbManager.ActionUsbDeviceDetached })]
    [MetaData(UsbManager.ActionUsbDeviceAttached, Resource = "@xml/device_filter")]
    [MetaData(UsbManager.ActionUsbDeviceDetached, Resource = "@xml/device_filter")]
    public class DORREZOActivity : Activity
    {
        public static bool VISconnected = false;
        public static bool RPconnected = false;
        // True while the meter's USB interface is claimed and a reading loop has been queued. The
        // receiver and OnActivityResult set it; detach clears it, and so does opening the meter
        // settings screen, which releases the interface first.
        public static bool UPMconnected = false;
        // Holds the "UPM" boolean returned by the meter settings screen. OnActivityResult reopens
        // and resets the meter only when it is true.
        public static bool ChangedPMSettings = false;
        // Set true by the receiver each time it opens and claims the meter.
        public static bool UPMstart = false;
        // Set after the "must accept" toast has been shown, so that toast appears at most once
        // while the flag stays true.
        public static bool alreadyshown = false;
        public static bool alreadyinitialized = false;

        private Android.Util.LogPrinter inSpecLog = new Android.Util.LogPrinter(LogPriority.Debug, "RENRODEX");

        // Static so the nested receiver, which has no reference to the activity, can start and
        // drive the same meter object.
        public static UPM100 upmclass = new UPM100();
        // Meter readings, unit toggle, wavelength and reference for the Wi-Fi sources (PA255 and
        // PA255B) go through this object instead of the USB one.
        private UPM100_Wifi upmWifi = new UPM100_Wifi();

        // USB handles are static and shared with UsbBroadcastReceiver. Every path that opens the
        // meter uses interface 0, with endpoint 0 passed to the reading loop and endpoint 1 kept
        // as endpointwrite.
        public static UsbDeviceConnection connection;
        public static UsbEndpoint endpoint;
        public static UsbEndpoint endpointwrite;
        public static UsbDevice device;
        public static UsbManager mUsbManager;
        public static PendingIntent mPermissionIntent;
        public static UsbInterface intf;
        // Registered in InitalizeUSBInterface and on the first resume that re-sends the attach;
        // both are unregistered at destroy.
        private BroadcastReceiver usbReceiver;
        private BroadcastReceiver localUsbReceiver;

        // Size of every direct-camera frame: bmp is created at this size, and SetPixels uses
        // IMG_WIDTH as the row stride.
        private const int IMG_WIDTH = 640;
        private const int IMG_HEIGHT = 480;
        private const int SUCCESS_LOCAL = 0;
        public static string rpstring;
        
        // The failure code that prepareCamera checks against the native calls. Only exactly -1
        // counts as failure; any other value lets setup go on.
        private int ERROR_LOCAL = -1;

        // Frame-skip counter. Each exception in a frame handler, or MJPEG error, adds one; while
        // it is above zero, each live frame subtracts one instead of being shown. After two
        // errors, the next two live frames are dropped and the third is displayed.
        private int displayCount;

        // Decoders for the PA255 and PA255B sources. They are created only in OnCreate's matching
        // branch, so they stay null for every other source.
        public ImageDecoder imgdec;
        public PA255BDecoder PA255BDec;

        private static ImageView imageView;


        // live true means frames are shown as they arrive. live false with first true means the
        // next frame is analysed once; the handler then clears first. override_save is only reset
        // in OkClicked.
        public static bool live = true;
        public static bool first = false;
        public static bool override_save = false;

        private TextView textResults1;
        private TextView textResults14;
        private TextView textResults25;
        private TextView textResults34;
        public static TextView textResults28; //VIS device
        private TextView textResults15;
        private TextView textResults26;
        private TextView textResults29;
        private TextView textResults35;


        // Crop used on MJPEG frames, from (32,24) to (576,432) of the 640x480 frame. That is
        // 544x408, a 4:3 area matching the preview height of width times 0.75. The margins are 32
        // and 64 pixels left and right, and 24 and 48 top and bottom.
        private System.Drawing.Rectangle zoomedimage = System.Drawing.Rectangle.FromLTRB(startpointx, startpointy, endpointx, endpointy);


        // Overall PASS/FAIL label. It is static, and the frame handlers and buttons rewrite it.
        private static TextView results;
        private TextView savefilename;
        // Set by OkClicked or ReportClicked from the dialog entry. The request-2 branch of
        // OnActivityResult names the report file from it, so ReportClicked must run before that
        // result arrives.
        private EditText enteredtext;
        // Target path set by OkClicked before it may show the overwrite dialog. save_the_image
        // writes to this path, not to a path of its own.
        private String filename;

        // Static meter display. Reading loops and the receiver write to it, and the dB button's
        // long press tests its text for "No UPM" and "--.--".
        public static TextView UPMreading; 
        private Button setref;
        private Button dbdbm;
        private Button UPMreport;
        private Button wavelength;

        public static double UPMreference;
        // Unit label last chosen through the dB/dBm button. It also becomes "dB" after a reference
        // is set.
        public static string isdbm;
        // Guards the attach path in the receiver so a second attach broadcast does not open the
        // meter again. Detach clears it.
        public static bool alreadyconnected;


        public static double UPMreadingtotal;
        public static int UPMreadingcount;

        // Set when Analyze starts a one-shot analysis for the MJPEG stream or the direct camera;
        // mjpeg_FrameReady clears it after analysing.
        public bool analyzestarted;
        public bool threadsleeping;

        private ExifInterface exif;

        // Source selectors read by OnCreate and the buttons. DetectNetwork sets PA250 or PA255B
        // from the Wi-Fi SSID, and when none is true the direct camera is used.
        public bool PA250;
        public bool PA255;
        public bool PA255B;
        // Portrait and landscape containers. OnCreate enables the drawing cache on the one
        // matching the current orientation so a save can capture it with its overlays.
        private View mainview;
        private View imagewithstamp;

        private View mainviewhorizontal;
        private View imagewithstamphorizontal;
        // Width of the landscape preview: half the screen width.
        private int halfwidth;
        // Preview size shared with the MJPEG handler, which resizes frames to it. previewHeight is
        // width times 0.75, for example 1080 wide gives 810.
        public static int widthInPixels;
        public static int previewHeight;

        private int imagewidth;
        private int imageheight;

        // Result table, kept hidden until Analyze is pressed and hidden again by Live.
        private TableLayout resultstable;

        public static bool testbool = false;
        public static int testint = 0;

        // Corners of the zoomedimage crop inside the 640x480 MJPEG frame.
        private const int startpointx = 32;
        private const int startpointy = 24;
        private const int endpointx = 576;
        private const int endpointy = 432;

        // singleMode comes from the launch intent and later from the settings result (request 3).
        // selection is passed to the analysis, and singleMode is written into saved EXIF data and
        // into reports.
        private bool singleMode;
        private int selection;

        // Entry points of the native capture library. Of these, this class calls opendevice,
        // initdevice, startcapturing and allocate to set up, and stopcapturing, uninitdevice and
        // closedevice to tear down.
        [System.Runtime.InteropServices.DllImport("libImageProc.so", EntryPoint = "getBuffVal")]
        public static extern uint getBuffVal(int theOffset);
        [System.Runtime.InteropServices.DllImport("libImageProc.so", EntryPoint = "getBuffIndex")]
        public static extern int getBuffIndex();

        [System.Runtime.InteropServices.DllImport("libImageProc.so", EntryPoint = "startcapturing")]
        public static extern int startcapturing();

        [System.Runtime.InteropServices.DllImport("libImageProc.so", EntryPoint = "prepareCameraWithBase")]
        public static extern int prepareCameraWithBase(int videoid, int camerabase);

        [System.Runtime.InteropServices.DllImport("libImageProc.so", EntryPoint = "processCamera")]
        public static extern void processCamera();

        [System.Runtime.InteropServices.DllImport("libImageProc.so", EntryPoint = "stopCamera")]
        public static extern void stopCamera();


        [System.Runtime.InteropServices.DllImport("libImageProc.so", EntryPoint = "checkCamerabase")]
        public static extern int checkCamerabase();

        [System.Runtime.InteropServices.DllImport("libImageProc.so", EntryPoint = "opendevice")]
        public static extern int opendevice(int i);

        [System.Runtime.InteropServices.DllImport("libImageProc.so", EntryPoint = "closedevice")]
        public static extern int closedevice();

        [System.Runtime.InteropServices.DllImport("libImageProc.so", EntryPoint = "initdevice")]
        public static extern int initdevice();

        [System.Runtime.InteropServices.DllImport("libImageProc.so", EntryPoint = "uninitdevice")]
        public static extern int uninitdevice();

        [System.Runtime.InteropServices.DllImport("libImageProc.so", EntryPoint = "stopcapturing")]
        public static extern int stopcapturing();

        [System.Runtime.InteropServices.DllImport("libImageProc.so", EntryPoint = "readframeonce")]
        public static extern int readframeonce();

        [System.Runtime.InteropServices.DllImport("libImageProc.so", EntryPoint = "allocate")]
        public static extern int allocate();

        [System.Runtime.InteropServices.DllImport("libImageProc.so", EntryPoint = "deallocate")]
        public static extern int deallocate();


        // Return code of prepareCamera; the capture service is started only when it is 0.
        private int prepareCam;
        private int cameraId;


        // Camera Video data
        ImageProcessor imageProcessor = new ImageProcessor(IMG_WIDTH, IMG_HEIGHT);
        // Reused for every direct-camera frame. ARGB_8888 matches the int pixel array that
        // SetPixels copies in.
        Bitmap bmp = Bitmap.CreateBitmap(IMG_WIDTH, IMG_HEIGHT, Bitmap.Config.Argb8888);
        private ImageView imageView1;
        // Created in OnCreate at the preview size. image1 supplies the first picture shown;
        // image1c receives each frame to analyse or save.
        Image<Gray, Byte> image1;
        Image<Bgr, Byte> image1c;
        Bitmap imageblank;

        // When true together with first, the next direct-camera frame is saved under a timestamp
        // name instead of being analysed.
        private bool save_image;
        // Blocks a second save of the same analysed image until Live is pressed, which clears it.
        public bool imagesaved;


        private ImageView _isConnectedImage;
        private ImageView _roamingImage;
        private ImageView _wifiImage;

        private Java.IO.File _file;
        private Java.IO.File _dir;


        private int prepareCamera(int cb)
        {
            // Opens the first device that answers, then initialises it, starts capture and
            // allocates buffers. It returns -2 if no device opened, -3 if init failed, -4 if
            // capture would not start, and otherwise startcapturing's result, which is 0.
            int er = -1;
            // Tries indices cb, cb-1, down to 0, and stops at the first open that does not return
            // -1. With cb 4, if opendevice(4) gives -1 and opendevice(3) gives 0, index 3 is used.
            for(; cb >= 0 && er == -1; cb--)
            {
                er = opendevice(cb);
            }

            if (er != ERROR_LOCAL)
            {
                er = initdevice();
            }
            else
                return -2;
            
            if (er != ERROR_LOCAL)
            {
                er = startcapturing();
                // Only a zero result counts as a started capture, and only then are buffers
                // allocated. allocate's own return value is not checked.
                if (er == 0)
                {
                    allocate();
                }
                else
                {
                    // Undoes the setup in reverse order so the device is closed before reporting
                    // -4.
                    stopcapturing();
                    uninitdevice();
                    closedevice();
                    return -4;
                }
            }
            else
                return -3;
            

            return er;
        }

        // Same teardown as the failure path in prepareCamera: stop capture, uninitialise, then
        // close, in the reverse order of setup.
        private void stopTheCamera()
        {
            stopcapturing();
            uninitdevice();
            closedevice();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The event is static: a destroyed screen must not take the next frame to analyse.
            inSpecService.FrameReady -= cameraFrameReady;
            // usbReceiver was registered in OnCreate through InitalizeUSBInterface. The local
            // receiver exists only if a resume created it, hence the null check.
            UnregisterReceiver(usbReceiver);
            if (localUsbReceiver != null)
                LocalBroadcastManager.GetInstance(this).UnregisterReceiver(localUsbReceiver);
            // These flags are static and outlive this instance; a new instance's OnCreate sets
            // live back to true.
            live = false;
            first = false;
            save_image = false;
        }

        protected override void OnPause()
        {
            base.OnPause();
            if (live != true)
                live = false;
            // Clearing these drops any pending one-shot analysis or save, so no frame that arrives
            // while paused takes it.
            first = false;
            save_image = false;
        }

        protected override void OnResume()
        {
            try
            {
                base.OnResume();
                // OnPause has already cleared first and save_image, so after a pause this runs
                // only when the screen was live. An analysed result therefore stays on screen
                // across a pause.
                if (live == true || first == true || save_image == true)
                {
                    live = true;
                    first = false;
                    save_image = false;
                    SetTextFields("");
                }
                if (UPMconnected == false)
                {
                    // Keeps the last device in the list, so with several devices only that one is
                    // checked. With an empty list, device keeps its earlier value.
                    foreach (var d in mUsbManager.DeviceList.Values)
                        device = d;
                    // Only a device with this product id that already has permission is reopened
                    // this way; otherwise the user must reattach it or grant permission.
                    if (device != null && device.ProductId == 62880 && mUsbManager.HasPermission(device))
                    {
                        // Builds a copy of the system attach intent so the local receiver runs the
                        // same attach path, opening the meter without replugging it.
                        Intent attachIntent = new Intent();
                        attachIntent.SetAction(UsbManager.ActionUsbDeviceAttached);
                        attachIntent.PutExtra(UsbManager.ExtraDevice, device);

                        IntentFilter filter = new IntentFilter();
                        filter.AddAction(UsbManager.ActionUsbDeviceAttached);
                        // One receiver serves every resume that reaches here.
                        if (localUsbReceiver == null)
                        {
                            localUsbReceiver = new UsbBroadcastReceiver();
                            LocalBroadcastManager.GetInstance(this).RegisterReceiver(localUsbReceiver, filter);
                        }
                        // Delivered through LocalBroadcastManager, so only receivers in this app
                        // registered there get it.
                        LocalBroadcastManager.GetInstance(this).SendBroadcast(attachIntent);
                    }
                }

            }
            catch (Exception)
            {
                // Any failure here, such as a missing USB service, is logged and the resume goes
                // on.
                Log.WriteLine(LogPriority.Warn, "RENRODEX", "onResume Exception Occured");
            }


        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.my_menu, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnPrepareOptionsMenu(IMenu menu)
        {
            return base.OnPrepareOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Request code 3 returns singleMode and selection, which OnActivityResult stores.
            if (item.ItemId == Resource.Id.menu_preferences)
            {
                Intent intent = new Intent(this, typeof(SettingsActivity));
                intent.PutExtra("singleMode", singleMode);
                intent.PutExtra("selection", selection);
                intent.SetAction(Intent.ActionGetContent);
                StartActivityForResult(intent, 3);
            }
            else if(item.ItemId == Resource.Id.menu_about)
            {
                Intent intent = new Intent(this, typeof(About));
                StartActivity(intent);
            }else if(item.ItemId == Resource.Id.menu_report)
            {
                Intent intent = new Intent(this, typeof(ReportSettings));
                StartActivity(intent);
            }else if(item.ItemId == Resource.Id.menu_updm)
            {
                // Before the meter settings screen opens, the meter is marked disconnected and its
                // interface is released. OnActivityResult (request 1) reopens and reclaims it
                // whether the result is Ok or Canceled.
                if(UPMconnected != false)
                {
                    Intent intent = new Intent(this, typeof(PowerMeterSettings));
                    intent.PutExtra("device", device);
                    UPMconnected = false;
                    intent.SetAction(Intent.ActionGetContent);
                    connection.ReleaseInterface(intf);
                    StartActivityForResult(intent, 1);
                }
                else
                {
                    Toast.MakeText(this, "No Power Meter Connected", ToastLength.Short).Show();
                }
            }
            // Returns the base result after handling, so the selection is not reported as consumed
            // here.
            return base.OnOptionsItemSelected(item);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // A window feature must be requested before content is set, so this precedes
            // SetContentView.
            RequestWindowFeature(WindowFeatures.NoTitle);
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.DORREZO);
            // Subscribed to the service's static event; OnDestroy removes this handler.
            inSpecService.FrameReady += cameraFrameReady;
            results = FindViewById<TextView>(Resource.Id.SelectedImageText);
            imageView = FindViewById<ImageView>(Resource.Id.imageView);

            // Lets a live save read the displayed frame through the view's drawing cache.
            imageView.DrawingCacheEnabled = true;

            imageView1 = FindViewById<ImageView>(Resource.Id.imageView1);


            //Static Text Views
            textResults1 = FindViewById<TextView>(Resource.Id.textResults1); //results
            textResults14 = FindViewById<TextView>(Resource.Id.textViewR14); //Distance from center
            textResults25 = FindViewById<TextView>(Resource.Id.textViewR25); //Distance from center
            textResults34 = FindViewById<TextView>(Resource.Id.textViewR34); //Distnace from center
            textResults28 = FindViewById<TextView>(Resource.Id.textViewR28); //Avg Distance VIS
            textResults28.SetTextColor(Android.Graphics.Color.Green);
            textResults15 = FindViewById<TextView>(Resource.Id.textViewR15); //Area 1
            textResults26 = FindViewById<TextView>(Resource.Id.textViewR26); //Area 2
            textResults29 = FindViewById<TextView>(Resource.Id.textViewR29); //Area 3
            textResults35 = FindViewById<TextView>(Resource.Id.textViewR35); //Area 4

            savefilename = FindViewById<TextView>(Resource.Id.SelectedImage); //What is saved

            savefilename.Text = "";

            UPMreading = FindViewById<TextView>(Resource.Id.textViewUPM);

            dbdbm = FindViewById<Button>(Resource.Id.buttondbm);
            wavelength = FindViewById<Button>(Resource.Id.buttonWavelength);
            UPMreport = FindViewById<Button>(Resource.Id.buttonReport);

            mainview = FindViewById<View>(Resource.Id.linearLayout2);
            imagewithstamp = FindViewById<View>(Resource.Id.imagewithstamp);
            mainviewhorizontal = FindViewById<View>(Resource.Id.linearLayout3);
            imagewithstamphorizontal = FindViewById<View>(Resource.Id.imagewithstamp2);

            Button optionLaunch = FindViewById<Button>(Resource.Id.darkoptions);
            Button createReport = FindViewById<Button>(Resource.Id.buttonReport);


            resultstable = FindViewById<TableLayout>(Resource.Id.tableResults);

            // Hidden until Analyze makes it visible.
            resultstable.Visibility = ViewStates.Invisible;

            // Keeps the display on while this window is shown.
            Window.SetFlags(WindowManagerFlags.KeepScreenOn, WindowManagerFlags.KeepScreenOn);

            //Can get turned to true or false on settings page
            //only need to resent variables in the settings page
            singleMode = Intent.GetBooleanExtra("singleMode", true);
            // Defaults to true and 1 when the intent lacks them. The settings result replaces both
            // later.
            selection = Intent.GetIntExtra("selection", 1);


            //Get width and height of the screen
            DisplayMetrics displayMetrics = Resources.DisplayMetrics;


            //If viewing in portrait mode
            //  First Determine orientation
            if (Resources.Configuration.Orientation == Android.Content.Res.Orientation.Portrait)
            {
                //  Second image to save to first image so have background
                imagewithstamp.DrawingCacheEnabled = true;
                //  Third determine the measurements
                widthInPixels= displayMetrics.WidthPixels;
                // Width times 0.75 gives a 4:3 preview: a 1080-pixel-wide screen yields 810. This
                // matches the 544x408 MJPEG crop, so resizing keeps proportions.
                previewHeight = (int)(widthInPixels * 0.75);

                // Analysis and display images are sized to the preview, not to the 640x480 frame.
                image1 = new Image<Gray, byte>(widthInPixels, previewHeight);
                image1c = new Image<Bgr, byte>(widthInPixels, previewHeight);
                imageView.SetMaxWidth(widthInPixels);
                imageView.SetMaxHeight(previewHeight);
                imageView.SetMinimumHeight(previewHeight);
                imageView.SetMinimumWidth(widthInPixels);

                imagewidth = widthInPixels;
                imageheight = previewHeight;
            }
            else
            {
                imagewithstamphorizontal.DrawingCacheEnabled = true;
                widthInPixels = displayMetrics.WidthPixels;
                int heightInPixels = displayMetrics.HeightPixels;

                //Sets width to half
                halfwidth = widthInPixels / 2;

                 // Landscape uses the full height and half the width, for example 960 of 1920.
                 image1 = new Image<Gray, Byte>(halfwidth, heightInPixels);
                 image1c = new Image<Bgr, Byte>(halfwidth, heightInPixels);
                imageView.SetMaxWidth(halfwidth);
                imageView.SetMaxHeight(heightInPixels);
                imageView.SetMinimumHeight(heightInPixels);
                imageView.SetMinimumWidth(halfwidth);

                imagewidth = halfwidth;
                imageheight = heightInPixels;
            }


            try
            {
                // DetectNetwork sets the source flags. Any exception it throws is ignored here,
                // and the flags keep whatever values they had when it stopped.
                DetectNetwork();
            }
            catch (Exception)
            {

            }
            
            //Limits the threadpool to 20 threads
            System.Threading.ThreadPool.SetMaxThreads(20, 20);


            
            // Exactly one source is set up: the MJPEG stream, a PA255 or PA255B decoder, or the
            // native camera.
            if(PA250)
            {
                MjpegDecoder mjpeg = new MjpegDecoder();
                mjpeg.FrameReady += mjpeg_FrameReady;
                mjpeg.Error += mjpeg_Error;
                // The stream address comes from the DORREZO_PA250_URL environment variable when it
                // is set, otherwise from a built-in default. Decoded frames and errors go to the
                // two handlers below.
                mjpeg.ParseStream(new System.Uri(System.Environment.GetEnvironmentVariable("DORREZO_PA250_URL") ?? "http://192.168.1.1/640x480"));
            }else if(PA255)
            {
                imgdec = new ImageDecoder();
                imgdec.StreamExecute(true);
                // The decoder is set to streaming and not-analysed before GetImage is queued. The
                // Analyze and Live buttons later flip these same two calls.
                imgdec.AnalyzedCalled(false);
                //Starts a thread in the thread pool
                System.Threading.ThreadPool.QueueUserWorkItem((o) => imgdec.GetImage(imageView, textResults14, textResults25, textResults34, textResults1, results));
            }
            else if(PA255B)
            {
                PA255BDec = new PA255BDecoder();
                PA255BDec.StreamExecute(true);
                PA255BDec.AnalyzedCalled(false);
                //Starts a thread in the thread pool
                System.Threading.ThreadPool.QueueUserWorkItem((obj) => PA255BDec.GetImage(imageView, textResults14, textResults25, textResults34, textResults1, results));
                // PA255B also starts the Wi-Fi meter reading loop, writing into UPMreading.
                System.Threading.ThreadPool.QueueUserWorkItem((o) => upmWifi.getPMReading(UPMreading));
            }
            else
            {
                Log.WriteLine(LogPriority.Warn, "RENRODEX", "****** checkCamerabase *******");
                //Not use base cb is just a counter for how many times to try for video
                try
                {
     
                    // Tries device indices 4 down to 0; see prepareCamera for the return codes.
                    prepareCam = prepareCamera(4);


                }
                catch (Exception e)
                {
                    System.Console.WriteLine(e.Message);
                }
                

                if(prepareCam == 0)
                {
                    // The service raises FrameReady, which reaches cameraFrameReady.
                    StartService(new Intent(this, typeof(inSpecService)));
                    Toast.MakeText(this, "Direct Camera Started", ToastLength.Short).Show();


                }
            }
            // Shows the blank preview-sized image until frames arrive.
            imageView.SetImageBitmap(image1.ToBitmap());



            Android.Util.Log.WriteLine(LogPriority.Warn, "RENRODEX", "onCreate executed");
            //Start off with LIVE Button
                results.Text = "";
                // The screen starts in the live state with nothing pending.
                live = true;
                first = false;
                save_image = false;
                SetTextFields("");

            //Analyze Button
            FindViewById<Button>(Resource.Id.button3).Click += (a, b) =>
            {
                // Analysis is allowed only from the live state; otherwise the user is asked to
                // press Live first.
                if (live == true)
                {
                    if (PA255 == true)
                    {
                        imgdec.AnalyzedCalled(true);
                        textResults1.SetTextColor(Color.White);
                        resultstable.Visibility = ViewStates.Visible;
                        live = false;
                    }
                    else if (PA255B == true)
                    {
                        PA255BDec.AnalyzedCalled(true);
                        textResults1.SetTextColor(Color.White);
                        resultstable.Visibility = ViewStates.Visible;
                        live = false;
                    }
                    else
                    {
                        textResults1.Text = "Analyzing";
                        live = false;
                        // For the PA250 stream and the direct camera, setting first with live
                        // false makes mjpeg_FrameReady or cameraFrameReady analyse the next frame
                        // that arrives, once.
                        first = true;
                        save_image = false;
                        textResults1.SetTextColor(Color.White);
                        resultstable.Visibility = ViewStates.Visible;
                        analyzestarted = true;
                        // Gen-0 collection before the frame handler allocates images for analysis.
                        GC.Collect(0);
                    }
                }
                else
                {
                    Toast.MakeText(this, "Please click Live before you Analyze", ToastLength.Long).Show();
                }

            };

            //Live Button
            FindViewById<Button>(Resource.Id.button4).Click += (a, b) =>
            {
                // Acts only when not live. The decoder sources get a fresh GetImage work item, and
                // every source clears results and imagesaved so a new save is allowed.
                if (live != true)
                {
                    if (PA255 == true)
                    {
                        imgdec.StreamExecute(true);
                        imgdec.AnalyzedCalled(false);
                        System.Threading.ThreadPool.QueueUserWorkItem((o) => imgdec.GetImage(imageView, textResults14, textResults25, textResults34, textResults1, results));
                        textResults1.Text = "Press Analyze to Begin Test";
                        textResults1.SetTextColor(Color.White);
                        SetTextFields("");
                        resultstable.Visibility = ViewStates.Invisible;
                        results.Text = "";
                        live = true;
                        first = false;
                        save_image = false;
                        imagesaved = false;
                    }
                    else if (PA255B == true)
                    {
                        PA255BDec.StreamExecute(true);
                        PA255BDec.AnalyzedCalled(false);
                        System.Threading.ThreadPool.QueueUserWorkItem((o) => PA255BDec.GetImage(imageView, textResults14, textResults25, textResults34, textResults1, results));
                        textResults1.Text = "Press Analyze to Begin Test";
                        textResults1.SetTextColor(Color.White);
                        SetTextFields("");
                        resultstable.Visibility = ViewStates.Invisible;
                        results.Text = "";
                        live = true;
                        first = false;
                        save_image = false;
                        imagesaved = false;
                    }
                    else
                    {
                        savefilename.Text = "";
                        live = true;
                        first = false;
                        save_image = false;
                        textResults1.Text = "Press Analyze to Begin Test";
                        textResults1.SetTextColor(Color.White);
                        results.Text = "";
                        SetTextFields("");
                        resultstable.Visibility = ViewStates.Invisible;
                        GC.Collect(0);
                        imagesaved = false;
                    }

                }
            };

            //Save Button
            FindViewById<Button>(Resource.Id.button2).Click += (a, b) =>
            {
                // One save per analysed image: imagesaved is set by a successful analysed save and
                // cleared by Live.
                if (imagesaved == false)
                {
                    savefilename.Text = "";
                    View view = LayoutInflater.Inflate(Resource.Layout.dialog_view, null);

                    Android.App.AlertDialog.Builder dialog = new Android.App.AlertDialog.Builder(this);
                    dialog.SetView(view);
                    dialog.SetPositiveButton("Save", OkClicked);
                    dialog.SetCancelable(true);
                    dialog.SetIconAttribute(Android.Resource.Attribute.AlertDialogIcon);
                    dialog.Create();
                    dialog.Show();
                }
                else
                {
                    Toast.MakeText(this, "Image already saved.", ToastLength.Short).Show();
                }
                


            };

            //View Images Button
            FindViewById<Button>(Resource.Id.buttonImages).Click += (a, b) =>
            {
                {
                    // Creates the Pictures/RENRODEX folder if needed before the picker opens. The
                    // picked path returns as request 0 and opens ImageViewer.
                    Java.IO.File file = new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures)
          + Java.IO.File.Separator + "RENRODEX");

                    if (!file.Exists())
                    {
                        file.Mkdirs();
                    }

                    Intent i = new Intent(this, typeof(FilePickerActivity));
                    i.SetAction(Intent.ActionGetContent);
                    i.SetType("file/*");

                    StartActivityForResult(i, 0);
                }

            };

            // The USB meter takes priority over the Wi-Fi meter. With neither connected the click
            // does nothing.
            wavelength.Click += (a, b) =>
            {
                if (UPMconnected == true)
                {
                    upmclass.changeWavelength();
                }
                else if (PA255B == true || PA255 == true)
                {
                    upmWifi.changeWavelength();
                }


            };

            // The USB meter is told the unit explicitly. The Wi-Fi meter is toggled, and isdbm
            // records the opposite of the unit it showed before: "dBm" before the click gives "dB"
            // after.
            dbdbm.Click += (a, b) =>
            {
                if (UPMconnected == true)
                {
                    if (upmclass.isdbm == "dBm")
                    {
                        upmclass.dbordbm("dB");
                        isdbm = "dB";
                    }
                    else
                    {
                        upmclass.dbordbm("dBm");
                        isdbm = "dBm";
                    }
                }
                else if (PA255 == true)
                {
                    if (upmWifi.isdbm == "dBm")
                    {
                        upmWifi.dbordbm();
                        isdbm = "dB";
                    }
                    else
                    {
                        upmWifi.dbordbm();
                        isdbm = "dBm";
                    }
                }
                else if(PA255B == true)
                {
                    if (upmWifi.isdbm == "dBm")
                    {
                        upmWifi.dbordbm();
                        isdbm = "dB";
                    }
                    else
                    {
                        upmWifi.dbordbm();
                        isdbm = "dBm";
                    }
                }
            };

            // A reference can only be set while the reading is in dBm. "dBm" is tested before "dB"
            // because "dBm" also contains "dB". Blank, "No UPM" and "--.--" readings each give
            // their own toast.
            dbdbm.LongClick += (a, b) =>
            {
                {
                    if (UPMreading.Text != "" && UPMreading.Text != "No UPM" && UPMreading.Text != "--.--")
                    {
                        if (UPMreading.Text.Contains("dBm"))
                        {
                            if (UPMconnected == true)
                            {
                                upmclass.setreference(UPMreading);
                                isdbm = "dB";
                            }
                            else if (PA255 == true)
                            {
                                upmWifi.setreference(UPMreading);
                                isdbm = "dB";
                            }
                            else if (PA255B == true)
                            {
                                upmWifi.setreference(UPMreading);
                                isdbm = "dB";
                            }

                        }
                        else if (UPMreading.Text.Contains("dB"))
                        {
                            Toast.MakeText(this, "Cannot set reference in dB", ToastLength.Short).Show();
                        }
                    }
                    else
                    {
                        if (UPMreading.Text == "--.--")
                        {
                            Toast.MakeText(this, "Cannot set Refernece, No Light", ToastLength.Short).Show();
                        }
                        else if (UPMreading.Text == "No UPM")
                        {
                            Toast.MakeText(this, "No UPM Connected", ToastLength.Short).Show();
                        }
                        else
                            Toast.MakeText(this, "Error Occured", ToastLength.Short).Show();
                    }
                }
            };

            //Report Button
            createReport.Click += (a, b) =>
            {
                // Reuses the save dialog layout with a different prompt. ReportClicked then asks
                // for an image (request 2) and builds the report from it.
                View view = LayoutInflater.Inflate(Resource.Layout.dialog_view, null);
                view.FindViewById<TextView>(Resource.Id.dialogText).Text = "Please enter a name for the Report";

                Android.App.AlertDialog.Builder dialog = new Android.App.AlertDialog.Builder(this);
                dialog.SetView(view);
                dialog.SetPositiveButton("Save", ReportClicked);
                dialog.SetCancelable(true);
                dialog.SetIconAttribute(Android.Resource.Attribute.AlertDialogIcon);
                dialog.Create();
                dialog.Show();
            };


            //Menu Options
            optionLaunch.Click += (a, b) =>
           {

               // The on-screen button opens the same options menu as the menu key.
               OpenOptionsMenu();
           };




            // The broadcast PendingIntent uses the custom permission action that
            // UsbBroadcastReceiver listens for. InitalizeUSBInterface registers that receiver for
            // attach, detach and this action.
            mUsbManager = (UsbManager)GetSystemService(Context.UsbService);
            mPermissionIntent = PendingIntent.GetBroadcast(this, 0, new Intent("com.milalio.RENRODEX.USB_PERMISSION"), 0);
            InitalizeUSBInterface();
            // The splash screen is launched on top once this screen is fully set up.
            StartActivity(new Intent(this, typeof(SplashActivity)));
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Request 0 is the image picker: the chosen path is passed on to ImageViewer.
            if (resultCode == Result.Ok && requestCode == 0)
            {
                string s = data.GetStringExtra("filepath");

                Intent i = new Intent(this, typeof(ImageViewer));
                i.PutExtra("filepath", s);
                StartActivity(i);
            }
            else if (resultCode == Result.Ok && requestCode == 1)
            {
                ChangedPMSettings = data.GetBooleanExtra("UPM", false);
                // A meter unplugged while the settings screen was open is left to the detach
                // receiver, which has already shown "No UPM".
                if (ChangedPMSettings && device != null)
                {
                    // Reopens and force-claims interface 0. The null check comes before
                    // ClaimInterface, so a failed open leaves UPMconnected false.
                    connection = mUsbManager.OpenDevice(device);
                    intf = device.GetInterface(0);
                    endpoint = intf.GetEndpoint(0);
                    endpointwrite = intf.GetEndpoint(1);
                    var result2 = connection != null && connection.ClaimInterface(intf, true);

                    if (connection != null && result2 != false)
                    {

                        // After a settings change the meter restarts in dBm with its reference
                        // cleared, matching the defaults this screen shows.
                        isdbm = "dBm";
                        upmclass.dbordbm("dBm");
                        upmclass.resetreference();
                        // The meter may be at another wavelength now: the first frame sets it again.
                        upmclass.CurrentWavelength = 10;

                        UPMconnected = true;
                        System.Threading.ThreadPool.QueueUserWorkItem((o) => upmclass.getPMReading(connection, endpoint, UPMreading));

                    }
                }
            }
            else if (resultCode == Result.Canceled && requestCode == 1)
            {
                try
                {
                    connection = mUsbManager.OpenDevice(device);
                    intf = device.GetInterface(0);
                    endpoint = intf.GetEndpoint(0);
                    endpointwrite = intf.GetEndpoint(1);
                    var result2 = connection.ClaimInterface(intf, true);

                    if (connection != null && result2 != false)
                    {
                        UPMconnected = true;
                        System.Threading.ThreadPool.QueueUserWorkItem((o) => upmclass.getPMReading(connection, endpoint, UPMreading));
                    }
                }
                catch (Exception)
                {
                    Toast.MakeText(this, "UPM Not Connected", ToastLength.Short).Show();
                    UPMconnected = false;
                }

            }
            else if (resultCode == Result.Ok && requestCode == 2)
            {
                //  Get User Comment from the image, has results to be used for Report
                exif = new ExifInterface(data.GetStringExtra("filepath"));


                //Decode the bitmap

                Bitmap bm = BitmapFactory.DecodeFile(data.GetStringExtra("filepath"));

                // The decoded image is compressed into memory here; the report embeds the file's
                // raw bytes read below instead.
                Stream stream = new MemoryStream();
                //Start compressing the bitmap

                bm.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);

                // The picked image is embedded as Base64 so the report carries its own picture.
                string b64image = System.Convert.ToBase64String(System.IO.File.ReadAllBytes(data.GetStringExtra("filepath")));



                String html;

                // The HTML template is loaded from app assets. Each "odm.*" placeholder is
                // replaced everywhere it appears.
                using (StreamReader streamReader = new StreamReader(Assets.Open("report.html")))
                {
                    html = streamReader.ReadToEnd();
                }

                //Get Report Settings for company name 
                ISharedPreferences settings = GetSharedPreferences("report_settings", FileCreationMode.Private);
                // Company, tester and location come from the report settings, with fallback text
                // when unset.
                html = html.Replace("odm.company", settings.GetString("custcompname", "Customer Company"));
                //get datetime now
                html = html.Replace("odm.date", DateTime.Now.ToString("MM-dd-yyyy_hh-mm-ss"));
                // The date placeholder uses month-day-year and a 12-hour clock (hh), joined by
                // underscores and hyphens.
                html = html.Replace("odm.tester", settings.GetString("tester", "Tester's Name")); //tester's name
                html = html.Replace("odm.image", data.GetStringExtra("filepath"));//image file path
                html = html.Replace("odm.jobid", settings.GetString("testlocation", "Test Location"));//job id or location
                html = html.Replace("odm.power", UPMreading.Text);
                html = html.Replace("odm.pasteimage", "data:image/jpeg;base64," + b64image);

                //Get EXIF data from image which would be results along with zone budges
                string info = exif.GetAttribute("UserComment");
                // OkClicked writes five comma-separated fields: overall result, three zone texts
                // and fiber mode. PASS overall marks every zone PASS; otherwise a zone is FAIL
                // only when its field is "F". So "FAIL,F,x,F,SingleMode" gives zone A FAIL, B
                // PASS, D FAIL, type SingleMode. Zone C is always PASS here.
                if (info != null)
                {
                    string[] user = info.Split(',');
                    if (user[0] == "PASS")
                    {
                        user[1] = "PASS";
                        user[2] = "PASS";
                        user[3] = "PASS";
                    }
                    else
                    {
                        if (user[1] == "F")
                            user[1] = "FAIL";
                        else
                            user[1] = "PASS";
                        if (user[2] == "F")
                            user[2] = "FAIL";
                        else
                            user[2]= "PASS";
                        if (user[3] == "F")
                            user[3] = "FAIL";
                        else
                            user[3] = "PASS";
                    }
                    html = html.Replace("odm.results", user[0]);
                    html = html.Replace("odm.zonea", user[1]);
                    html = html.Replace("odm.zoneb", user[2]);
                    html = html.Replace("odm.zonec", "PASS");
                    html = html.Replace("odm.zoned", user[3]);
                    html = html.Replace("odm.type", user[4]);
                }else {
                    // Live saves write no EXIF comment, so they reach this branch. The type then
                    // comes from the current singleMode setting, not from the image.
                    html = html.Replace("odm.results", "No Results");
                    html = html.Replace("odm.zonea", "No Results");
                    html = html.Replace("odm.zoneb", "No Results");
                    html = html.Replace("odm.zonec", "No Results");
                    html = html.Replace("odm.zoned", "No Results");
                    if (singleMode)
                        html = html.Replace("odm.type", "SingleMode");
                    else
                        html = html.Replace("odm.type", "MultiMode");
                }

                // Reports go to Downloads/RENRODEX, a different folder from the saved images.
                Java.IO.File file = new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads)
                    + Java.IO.File.Separator + "RENRODEX");

                if (!file.Exists())
                {
                    file.Mkdirs();
                }



                // The name comes from enteredtext, which ReportClicked validated. CreateText
                // replaces any report of the same name.
                StreamWriter writer = System.IO.File.CreateText(file.AbsoluteFile + Java.IO.File.Separator + enteredtext.Text + ".html");
                writer.Write(html);
                writer.Close();

            }
            else if (resultCode == Result.Ok && requestCode == 3)
            {
                // Settings return request 3; the values are used by the next analysis and save.
                singleMode = data.GetBooleanExtra("singleMode", true);
                selection = data.GetIntExtra("selection", 1);
            }
        }


        public void ReportClicked(object sender, DialogClickEventArgs e)
        {
            // The sender is the dialog itself, so the entry field is found through it.
            var vw = (AlertDialog)sender;

            enteredtext = (EditText)vw.FindViewById(Resource.Id.dialogEntry);

            // The pattern accepts one or more letters, digits, underscores, spaces or hyphens, so
            // the text is usable as a file name. "Job 12-A" passes; "a/b" and "x.y" fail.
            if (enteredtext.Text != "" && Regex.IsMatch(enteredtext.Text, @"^[a-zA-Z0-9_ \-]+$"))
            {
                Toast.MakeText(this, "Select an image to save reading to", ToastLength.Short).Show();

                Java.IO.File file = new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures)
                    + Java.IO.File.Separator + "RENRODEX");

                if (!file.Exists())
                {
                    file.Mkdirs();
                }

                Intent i = new Intent(this, typeof(FilePickerActivity));
                i.SetAction(Intent.ActionGetContent);
                i.SetType("file/*");

                // Request 2 returns the picked image, and the report is built from it together
                // with enteredtext.
                StartActivityForResult(i, 2);
            }else{
                Toast.MakeText(this, @"ENTERED TEXT NOT VALID.
             NOT SAVED.", ToastLength.Long).Show();
            }

        }

        public void OkClicked(object sender, DialogClickEventArgs e)
        {
            var vw = (AlertDialog)sender;

            enteredtext = (EditText)vw.FindViewById(Resource.Id.dialogEntry);
             
            override_save = false;

//If entered text isn't empty and only contains valid characters
            if (enteredtext.Text != "" && Regex.IsMatch(enteredtext.Text, @"^[a-zA-Z0-9_ \-]+$")){
                // Same name check as reports; a name that fails is rejected with a toast and
                // nothing is written.
                Toast.MakeText(this, "Saving File: " + enteredtext.Text, ToastLength.Short).Show();

                ISharedPreferences settings = GetSharedPreferences("report_settings", FileCreationMode.Private);


                // The folder name comes from the "prefix" report setting, while the live-frame
                // save and the image viewer always use "RENRODEX".
                Java.IO.File file = new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures)
                    + Java.IO.File.Separator + settings.GetString("prefix", "RENRODEX"));


                // The folder is created if missing so the file stream below can be opened.
                if (!file.Exists())
                {
                    file.Mkdirs();
                }

                // Stored in the field so the overwrite dialog's handler, save_the_image, writes to
                // the same path.
                filename = file.AbsoluteFile + Java.IO.File.Separator + enteredtext.Text + ".jpg";
                // An existing file is replaced only after confirmation; OK runs save_the_image and
                // Cancel only shows a toast.
                if (new Java.IO.File(file.AbsoluteFile + Java.IO.File.Separator + enteredtext.Text + ".jpg").Exists())
                {
                    Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);

                    alert.SetTitle("Warning!");
                    alert.SetMessage("Are you sure you would like to overwrite exsiting image?");

                    alert.SetPositiveButton("OK", save_the_image);
                    alert.SetNegativeButton("Cancel", Canceled_save);
                    alert.Show();
                    

                }
                else
                {
                    // Any failure in capture, stamping or writing ends here with a log entry and
                    // an "IMAGE NOT SAVED" toast.
                    try
                    {

                        // Black fill for the label box; the same paint is switched to white before
                        // the text is drawn.
                        Paint paint = new Paint();
                        paint.Color = Color.Black;
                        paint.TextAlign = Paint.Align.Center;
                        paint.TextSize = 20;
                        paint.SetStyle(Paint.Style.FillAndStroke);
                        Rect rect = new Android.Graphics.Rect();
                        Image<Bgr, byte> stampedimage = null;
                        imageView.DestroyDrawingCache();
                        imagewithstamp.DestroyDrawingCache();

                        // Opening and closing the stream creates the file or truncates it to zero
                        // before Emgu writes the image.
                        FileOutputStream outStream = new FileOutputStream(filename);
                        outStream.Close();
                        //if image viwer is the visible view, we need to save that one differently
                        if (Resources.Configuration.Orientation == Android.Content.Res.Orientation.Portrait)
                        {

                            // Capture is done only for portrait. A live save captures imageView
                            // alone, writes no EXIF comment and leaves imagesaved false, so it can
                            // be repeated.
                            if (live == true)
                            {
                                // Rebuilt after the DestroyDrawingCache above, so the capture
                                // shows the current frame. The canvas then draws straight into
                                // this cached bitmap.
                                imageView.BuildDrawingCache();
                                Bitmap livebitmap = imageView.GetDrawingCache(false);
                                // create a canvas for drawing
                                Canvas canvas = new Canvas(livebitmap);

                                //drawing text on bitmap
                                int x = (canvas.Width / 2);
                                // The baseline is set so the text's vertical centre sits 10 pixels
                                // above the bottom. With ascent -18 and descent 5, (5-18)/2 is
                                // -6.5, so the baseline is at height-10+6.5.
                                int y = (int)((canvas.Height - 10) - ((paint.Descent() + paint.Ascent()) / 2));
                                // Bounds come back relative to a left-aligned origin; the lines
                                // below recentre them on x to match the centred text.
                                paint.GetTextBounds(enteredtext.Text, 0, enteredtext.Text.Length, rect);



                                //scootch over for rectangle
                                canvas.Translate(x, y);
                                // Turns the bounds into a box centred on 0 with 1-pixel padding. A
                                // width of 57 is made 58, giving Left -29 and Right 29, then -30
                                // and 30 after padding; Top and Bottom also grow by 1.
                                rect.Left = 0;
                                if (rect.Right % 2 != 0)
                                    rect.Right += 1;
                                rect.Left = ((rect.Right - rect.Left) / 2) * -1;
                                rect.Right = (rect.Right / 2);
                                rect.Left -= 1;



                                rect.Top -= 1;
                                rect.Bottom += 1;
                                
                                 rect.Right += 1;

                                // The box is drawn first so the white text drawn next sits on it.
                                canvas.DrawRect(rect, paint);
                                paint.Color = Color.White;
                                
                                // Drawn at (0,0) after the translate, so centre alignment puts the
                                // text at the bottom centre.
                                canvas.DrawText(enteredtext.Text, 0, 0, paint);
                                canvas.Translate(-x, -y);
                                canvas.Save();

                                // This local shadows the image1 field; the field keeps its preview
                                // image.
                                Image<Bgr, byte> image1 = new Image<Bgr, byte>(livebitmap);

                                image1.Save(filename);

                                Toast.MakeText(this, "Live Image Saved Successfully", ToastLength.Short).Show();
                            }
                            else
                            {
                                // An analysed save captures the whole container, so the results
                                // overlay is part of the image.
                                imagewithstamp.BuildDrawingCache();
                                Bitmap bitmapwithstamp = imagewithstamp.GetDrawingCache(false);

                                // create a canvas for drawing
                                Canvas canvas = new Canvas(bitmapwithstamp);

                                //drawing text on bitmap
                                int x = (canvas.Width / 2);
                                int y = (int)((canvas.Height - 10) - ((paint.Descent() + paint.Ascent()) / 2));
                                paint.GetTextBounds(enteredtext.Text, 0, enteredtext.Text.Length, rect);

                                //scootch over for rectangle
                                canvas.Translate(x, y);
                                rect.Left = 0;
                                if (rect.Right % 2 != 0)
                                    rect.Right += 1;
                                rect.Left = ((rect.Right - rect.Left) / 2) * -1;
                                rect.Right = (rect.Right / 2);
                                rect.Left -= 1;



                                rect.Top -= 1;
                                rect.Bottom += 1;
                                rect.Right += 1;

                                canvas.DrawRect(rect, paint);
                                paint.Color = Color.White;
                                canvas.DrawText(enteredtext.Text, 0, 0, paint);
                                canvas.Translate(-x, -y);

                                canvas.Save();
                                // The stamped bitmap is written as a JPEG through Emgu, and EXIF
                                // is added to that file afterwards.
                                stampedimage = new Image<Bgr, byte>(bitmapwithstamp);
                                stampedimage.Save(filename);

                                //Save exif for image
                                exif = new ExifInterface(filename);
                                // Builds the UserComment as results, the three zone fields and the
                                // fiber mode, separated by commas. The request-2 report branch
                                // splits it in this order.
                                exif.SetAttribute("UserComment", results.Text);
                                exif.SetAttribute("UserComment", exif.GetAttribute("UserComment") +
                                    "," + textResults14.Text);
                                exif.SetAttribute("UserComment", exif.GetAttribute("UserComment") +
                                    "," + textResults25.Text);
                                exif.SetAttribute("UserComment", exif.GetAttribute("UserComment") +
                                    "," + textResults34.Text);
                                String fibermode;
                                if (singleMode)
                                {
                                    fibermode = "SingleMode";

                                    exif.SetAttribute("UserComment", exif.GetAttribute("UserComment") +
                                        "," + fibermode);
                                }
                                else
                                {
                                    fibermode = "MultiMode";
                                    exif.SetAttribute("UserComment", exif.GetAttribute("UserComment") +
                                        "," + fibermode);
                                }

                                // Writes the EXIF block back into the saved JPEG.
                                exif.SaveAttributes();

                                Toast.MakeText(this, "Image Saved Successfully", ToastLength.Short).Show();
                               
                                imageView.SetImageBitmap(stampedimage.Bitmap);
                                // The screen shows the stamped image, and further saves are
                                // blocked until Live.
                                imagesaved = true;
                               

                            }
                        }



                    }
                    catch (Exception)
                    {
                        // Same failure path for every step in the try block.
                        Log.WriteLine(LogPriority.Warn, "RENRODEX", "ERRRROOORRRRRR");
                        Toast.MakeText(this, @"IMAGE NOT SAVED.", ToastLength.Short).Show();
                    }
                }
            }else{
                Toast.MakeText(this, @"ENTERED TEXT NOT VALID.
             NOT SAVED.", ToastLength.Long).Show();
            }


        }

        private void Canceled_save(object sender, DialogClickEventArgs e)
        {
            // Declining the overwrite leaves the existing file as it was.
            Toast.MakeText(this, @"IMAGE NOT SAVED.", ToastLength.Short).Show();
        }

        private void save_the_image(object sender, DialogClickEventArgs e)
        {
            //Same code as above, duplicate to be able to overwrite.
            try
            {

                // Repeats OkClicked's portrait capture and stamping against the stored filename,
                // after the user confirmed the overwrite.
                Paint paint = new Paint();
                paint.Color = Color.Black;
                paint.TextAlign = Paint.Align.Center;
                paint.TextSize = 20;
                paint.SetStyle(Paint.Style.FillAndStroke);
                Rect rect = new Android.Graphics.Rect();
                Image<Bgr, byte> stampedimage = null;
                imageView.DestroyDrawingCache();
                imagewithstamp.DestroyDrawingCache();

                // Truncates the existing file before the new image is written.
                FileOutputStream outStream = new FileOutputStream(filename);
                outStream.Close();

                if (Resources.Configuration.Orientation == Android.Content.Res.Orientation.Portrait)
                {

                    // As in OkClicked, a live overwrite writes no EXIF and leaves imagesaved
                    // unchanged.
                    if (live == true)
                    {
                        imageView.BuildDrawingCache();
                        Bitmap livebitmap = imageView.GetDrawingCache(false);
                        // create a canvas for drawing
                        Canvas canvas = new Canvas(livebitmap);

                        //drawing text on bitmap
                        int x = (canvas.Width / 2);
                        int y = (int)((canvas.Height - 10) - ((paint.Descent() + paint.Ascent()) / 2));
                        paint.GetTextBounds(enteredtext.Text, 0, enteredtext.Text.Length, rect);



                        //scootch over for rectangle
                        canvas.Translate(x, y);

                        rect.Left = 0;
                        if (rect.Right % 2 != 0)
                            rect.Right += 1;
                        rect.Left = ((rect.Right - rect.Left) / 2) * -1;
                        rect.Right = (rect.Right / 2);
                        rect.Left -= 1;



                        rect.Top -= 1;
                        rect.Bottom += 1;
                        rect.Right += 1;
                        canvas.DrawRect(rect, paint);
                        paint.Color = Color.White;
                        
                        canvas.DrawText(enteredtext.Text, 0, 0, paint);
                        canvas.Translate(-x, -y);
                        canvas.Save();
                        Image<Bgr, byte> image1 = new Image<Bgr, byte>(livebitmap);

                        image1.Save(filename);

                        Toast.MakeText(this, "Live Image Saved Successfully", ToastLength.Short).Show();
                    }
                    else
                    {
                        imagewithstamp.BuildDrawingCache();
                        Bitmap bitmapwithstamp = imagewithstamp.GetDrawingCache(false);

                        // create a canvas for drawing
                        Canvas canvas = new Canvas(bitmapwithstamp);
                        //drawing text on bitmap
                        int x = (canvas.Width / 2);
                        int y = (int)((canvas.Height - 10) - ((paint.Descent() + paint.Ascent()) / 2));
                        paint.GetTextBounds(enteredtext.Text, 0, enteredtext.Text.Length, rect);

                        //scootch over for rectangle
                        canvas.Translate(x, y);
                        rect.Left = 0;
                        if (rect.Right % 2 != 0)
                            rect.Right += 1;
                        rect.Left = ((rect.Right - rect.Left) / 2) * -1;
                        rect.Right = (rect.Right / 2);
                        rect.Left -= 1;



                        rect.Top -= 1;
                        rect.Bottom += 1;
                        rect.Right += 1;
                        canvas.DrawRect(rect, paint);
                        paint.Color = Color.White;
                        canvas.DrawText(enteredtext.Text, 0, 0, paint);
                        canvas.Translate(-x, -y);

                        canvas.Save();
                        stampedimage = new Image<Bgr, byte>(bitmapwithstamp);
                        stampedimage.Save(filename);

                        // EXIF is rebuilt from the current result fields, replacing what the old
                        // file held.
                        exif = new ExifInterface(filename);
                        exif.SetAttribute("UserComment", results.Text);
                        exif.SetAttribute("UserComment", exif.GetAttribute("UserComment") +
                            "," + textResults14.Text);
                        exif.SetAttribute("UserComment", exif.GetAttribute("UserComment") +
                            "," + textResults25.Text);
                        exif.SetAttribute("UserComment", exif.GetAttribute("UserComment") +
                            "," + textResults34.Text);
                        String fibermode;
                        if (singleMode)
                        {
                            fibermode = "SingleMode";

                            exif.SetAttribute("UserComment", exif.GetAttribute("UserComment") +
                                "," + fibermode);
                        }
                        else
                        {
                            fibermode = "MultiMode";
                            exif.SetAttribute("UserComment", exif.GetAttribute("UserComment") +
                                "," + fibermode);
                        }

                        exif.SaveAttributes();

                        Toast.MakeText(this, "Image Saved Successfully", ToastLength.Short).Show();
                        imageView.SetImageBitmap(stampedimage.Bitmap);
                        imagesaved = true;
                    }
                }



            }
            catch (Exception)
            {
                Log.WriteLine(LogPriority.Warn, "RENRODEX", "ERRRROOORRRRRR");
                Toast.MakeText(this, @"IMAGE NOT SAVED.", ToastLength.Short).Show();
            }
          
        }


        private void DetectNetwork()
        {
            try
            {
                // The Wi-Fi connection info is read once. Only the SSID text decides the source.
                WifiInfo connection = ((WifiManager)GetSystemService(Context.WifiService)).ConnectionInfo;

                System.Console.WriteLine("WifiInfo: " + connection);
                System.Console.WriteLine("SSID: " + connection.SSID);

                // Contains is used rather than equality, so extra characters around the name do
                // not matter. "GPAD250" is tested on its own because it does not contain "PA250".
                // The PA250 names are checked before the PA255 ones.
                if (connection.SSID.Contains("PA250") == true || connection.SSID.Contains("GPAD250") == true){
                    textResults1.Text = "Press Analyze to Begin Test";
                    PA250 = true;
                }else if(connection.SSID.Contains("PA255") == true || connection.SSID.Contains("GPAD255") == true) {
                    // The PA255 names select the PA255B source. PA255 itself is not set here.
                    textResults1.Text = "Press Analyze to Begin Test";
                    PA255B = true;
                }else {
                    // No match shows a not-found message and sets no flag, which leads OnCreate to
                    // the native camera.
                    textResults1.Text = "No Milalio Wireless Device Found";
                }


            }
            catch (Android.OS.RemoteException)
            {

            }
        }

        

        void cameraFrameReady(object sender, inSpecService.CameraReadyEventArgs e)
        {
            try
            {
                // Handles frames from the capture service. In the live state it only displays; in
                // the one-shot state it either saves the frame or analyses it.
                if (live == true)
                {
                    // Clears the result fields on each live frame so no stale values remain during
                    // preview.
                    SetTextFields("");
                    // Skips this frame while errors are being paid off; see displayCount.
                    if (displayCount <= 0)
                    {
                        displayCount = 0;
                        // Copies the 640x480 frame into the reused bitmap, with a stride of 640
                        // pixels per row.
                        bmp.SetPixels(e.FrameBuffer, 0, IMG_WIDTH, 0, 0, IMG_WIDTH, IMG_HEIGHT);

                        imageView.SetImageBitmap(bmp);
                    }
                    else
                        displayCount--;
                }else if(first == true)
                {
                    // Cleared first so only this frame is taken, even if another arrives during
                    // processing.
                    first = false;
                    bmp.SetPixels(e.FrameBuffer, 0, IMG_WIDTH, 0, 0, IMG_WIDTH, IMG_HEIGHT);

                    // The frame goes into image1c, which both the save and the analysis use.
                    image1c.Bitmap = bmp;

                    if (save_image)
                    {
                        // Timestamped file name in Pictures/RENRODEX; the folder is created if
                        // needed.
                        string str = DateTime.Now.ToString("MM-dd-yyyy_hh-mm-ss");
                        Java.IO.File file = new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures)
                        + Java.IO.File.Separator + "RENRODEX");
                        file.Mkdirs();

                        String filename = file.AbsoluteFile + Java.IO.File.Separator + str + ".jpg";
                        try
                        {

                            // Creates or truncates the file before Emgu writes the JPEG. A failure
                            // is only logged, with no toast.
                            FileOutputStream outStream = new FileOutputStream(filename);
                            outStream.Close();
                            image1c.Save(filename);
                            Toast.MakeText(this, "Image Saved Successfully", ToastLength.Short).Show();
                        }
                        catch (Exception)
                        {
                            Log.WriteLine(LogPriority.Warn, "RENRODEX", "ERRRROOORRRRRR");
                        }
                        
                    }
                    else
                    {
                    String mode = "nothing";
                        // Analysis draws into image1c and fills textResults1 and the three zone
                        // fields. Anything other than "FAIL" or "PASS" in textResults1 is treated
                        // as an unusable image.
                        imageProcessor.processAnalyzeCommand(ref image1c, ref imageView1, ref textResults1, ref textResults14, ref textResults25, ref textResults34, selection, ref mode);
                        imageView.SetImageBitmap(image1c.Bitmap);
                        if (textResults1.Text != "FAIL" && textResults1.Text != "PASS"){
                            Toast.MakeText(this, "Image is too Dirty or not Focused", ToastLength.Long).Show();
                            results.Text = "";
                            SetTextFields("");
                        }else if(textResults1.Text == "FAIL"){
                            results.Text = "FAIL";
                            results.SetTextColor(Color.Red);
                            SetTextFields("PASS");
                        }else{
                            results.Text = "PASS";
                            results.SetTextColor(Color.Green);
                            SetTextFields("PASS");
                         }
                    }
                    // Frees the analysed image once it is shown or saved.
                    image1c.Dispose();
                    

               }

            }
            catch (Exception)
            {
                // Any failure schedules one skipped live frame and runs a gen-0 collection.
                displayCount++;
                GC.Collect(0);
            }
        }

        void mjpeg_FrameReady(object sender, FrameReadyEventArgs e)
        {
            try
            {
                // The live and one-shot checks are separate ifs; since Analyze sets live false,
                // only one of them acts on a given frame.
                if (live == true)
                {
                    if (displayCount <= 0)
                    {
                        displayCount = 0;
                        // Each JPEG frame is decoded, cropped to the 544x408 zoomedimage, then
                        // resized with cubic interpolation to the 4:3 preview size.
                        Image<Bgr, Byte> iToDisp = new Image<Bgr, Byte>(BitmapFactory.DecodeByteArray(e.FrameBuffer, 0, e.FrameBuffer.Length));
                        iToDisp.ROI = zoomedimage;
                        iToDisp = iToDisp.Resize(widthInPixels, previewHeight, Inter.Cubic);
                        imageView.SetImageBitmap(iToDisp.ToBitmap());
                    }
                    else
                        displayCount--;
                }
                if (first == true)
                {
                    first = false;

                    // Analysis runs on the full decoded 640x480 frame, not the cropped one.
                    image1c.Bitmap = BitmapFactory.DecodeByteArray(e.FrameBuffer, 0, e.FrameBuffer.Length);


                        String mode = "nothing";
                        imageProcessor.processAnalyzeCommand(ref image1c, ref imageView1, ref textResults1, ref textResults14, ref textResults25, ref textResults34,selection, ref mode);

                        if (textResults1.Text != "FAIL" && textResults1.Text != "PASS"){
                            Toast.MakeText(this, "Image is too Dirty or not Focused", ToastLength.Long).Show();
                            results.Text = "";
                            results.SetX(imageView.GetX() + 5);
                            SetTextFields("");
                            // Only an unusable result is resized to the preview size before
                            // display; PASS and FAIL images are shown as the analysis left them.
                            image1c = image1c.Resize(widthInPixels, previewHeight, Emgu.CV.CvEnum.Inter.Cubic);

                            imageView.SetImageBitmap(image1c.Bitmap);
                        }else if (textResults1.Text == "FAIL"){
                            results.Text = "FAIL";
                            results.SetTextColor(Color.Red);
                            // Any non-empty string updates only textResults28; see SetTextFields.
                            SetTextFields("P");
                            imageView.SetImageBitmap(image1c.Bitmap);
                        }else{
                            results.Text = "PASS";
                            results.SetTextColor(Color.Green);
                            SetTextFields("P");
                            imageView.SetImageBitmap(image1c.Bitmap);
                        }
                    
                    // Marks the one-shot analysis that Analyze started as finished.
                    analyzestarted = false;
                }
                
            }
            catch (Exception)
            {
                // Same recovery as cameraFrameReady: skip one live frame and collect gen 0.
                displayCount++;
                GC.Collect(0);
            }
        }

        void mjpeg_Error(object sender, ErrorEventArgs e)
        {
            // Each stream error also schedules one skipped live frame.
            displayCount++;
            GC.Collect(0);
        }

        public void SetTextFields(string textString)
        {
            // An empty string clears the three zone fields and textResults28. Any other string
            // sets only textResults28, so SetTextFields("PASS") leaves the zone values in place.
            if (textString == "")
            {
                textResults14.Text = textString;
                textResults25.Text = textString;
                textResults34.Text = textString;
            }
            textResults28.Text = textString;
        }

        int ConvertPixelsToDp(float pixelValue)
        {
            // Divides by display density and truncates: 300 pixels at density 3.0 gives 100.
            return (int)(pixelValue / Resources.DisplayMetrics.Density);
        }

        public int getwidthinpixels()
        {
            return Resources.DisplayMetrics.WidthPixels;
        }

        public int getheightinpixels()
        {
            // Half the screen height by integer division: 2341 gives 1170.
            return Resources.DisplayMetrics.HeightPixels / 2;
        }

        //USB



        //HANDLE USB INTENTS
        private bool InitalizeUSBInterface()
        {
            // Listens for attach, detach and the custom permission action, with one receiver
            // registered on this activity. OnDestroy unregisters it, and the method reports true
            // whatever happens.
            IntentFilter filter = new IntentFilter();
            filter.AddAction(UsbManager.ActionUsbDeviceAttached);
            filter.AddAction(UsbManager.ActionUsbDeviceDetached);
            filter.AddAction("com.milalio.RENRODEX.USB_PERMISSION");
            usbReceiver = new UsbBroadcastReceiver();
            RegisterReceiver(usbReceiver, filter);

            return true;
        }

        // Used both as the activity-registered receiver and as the local one that OnResume feeds.
        // It works only through DORREZOActivity's static fields, so it can run without a reference
        // to the activity.
        [BroadcastReceiver]
        public class UsbBroadcastReceiver : BroadcastReceiver
        {
            public override void OnReceive(Context context, Intent intent)
            {

                string action = intent.Action;

                // A detach with an open connection releases the interface before closing it and
                // forgets the device. A detach without one only resets the flags and the display.
                if (UsbManager.ActionUsbDeviceDetached == action && DORREZOActivity.connection != null)
                {
                    DORREZOActivity.UPMconnected = false;
                    DORREZOActivity.RPconnected = false;
                    DORREZOActivity.UPMreading.Text = "No UPM";
                    DORREZOActivity.alreadyconnected = false;
                    DORREZOActivity.connection.ReleaseInterface(DORREZOActivity.intf);
                    DORREZOActivity.connection.Close();
                    DORREZOActivity.device = null;
                }else if (UsbManager.ActionUsbDeviceDetached == action)
                {
                    // No connection to close here; device keeps its last value.
                    DORREZOActivity.UPMconnected = false;
                    DORREZOActivity.RPconnected = false;
                    DORREZOActivity.UPMreading.Text = "No UPM";
                    DORREZOActivity.alreadyconnected = false;
                }
                else if (UsbManager.ActionUsbDeviceAttached == action)
                {
                    // The device comes from the intent, so a local attach from OnResume and a
                    // system attach take the same path.
                    DORREZOActivity.device = (UsbDevice)intent.GetParcelableExtra(UsbManager.ExtraDevice);
                    // Skips setup if a meter is already open, so repeated attach broadcasts do not
                    // reopen it.
                    if (DORREZOActivity.alreadyconnected == false)
                    {
                        // Waits half a second on the receiver's thread before using the device.
                        System.Threading.Thread.Sleep(500);
                        // Only this product id, with permission already granted, is opened.
                        // Success marks the meter connected and queues its reading loop on the
                        // thread pool.
                        if(DORREZOActivity.device.ProductId == 62880 && DORREZOActivity.mUsbManager.HasPermission(DORREZOActivity.device))
                        {
                            DORREZOActivity.alreadyconnected = true;
                            DORREZOActivity.connection = DORREZOActivity.mUsbManager.OpenDevice(DORREZOActivity.device);
                            DORREZOActivity.intf = DORREZOActivity.device.GetInterface(0);
                            DORREZOActivity.endpoint = DORREZOActivity.intf.GetEndpoint(0);
                            DORREZOActivity.endpointwrite = DORREZOActivity.intf.GetEndpoint(1);
                            // Force-claims interface 0; the reading loop is started only if the
                            // claim succeeds.
                            bool result = DORREZOActivity.connection.ClaimInterface(DORREZOActivity.intf, true);
                            if (DORREZOActivity.connection != null && result != false)
                            {
                                DORREZOActivity.UPMconnected = true;
                                DORREZOActivity.UPMstart = true;
                                System.Threading.ThreadPool.QueueUserWorkItem((o) => DORREZOActivity.upmclass.getPMReading(DORREZOActivity.connection, DORREZOActivity.endpoint, DORREZOActivity.UPMreading));
                            }
                        }
                        else if(DORREZOActivity.device.ProductId == 62880 && !DORREZOActivity.mUsbManager.HasPermission(DORREZOActivity.device) && !DORREZOActivity.alreadyshown)
                        {
                            // A matching device without permission gets a single reminder while
                            // alreadyshown stays false.
                            Toast.MakeText(context, "You must accept to use device", ToastLength.Short).Show();
                            DORREZOActivity.alreadyshown = true;
                        }
                    }
                }
                else if (action == "com.milalio.RENRODEX.USB_PERMISSION")
                {
                    // The permission response carries the device and whether the user granted
                    // access.
                    DORREZOActivity.device = (UsbDevice)intent.GetParcelableExtra(UsbManager.ExtraDevice);

                    System.Threading.Thread.Sleep(500);
                    // Needs both this product id and a granted extra; a missing extra counts as
                    // denied.
                    if (DORREZOActivity.device.ProductId == 62880 && intent.GetBooleanExtra(UsbManager.ExtraPermissionGranted, false))
                    {
                        // Marked connected before the claim, so a later attach broadcast does not
                        // open the device again.
                        DORREZOActivity.alreadyconnected = true;
                        DORREZOActivity.connection = DORREZOActivity.mUsbManager.OpenDevice(DORREZOActivity.device);
                        DORREZOActivity.intf = DORREZOActivity.device.GetInterface(0);
                        DORREZOActivity.endpoint = DORREZOActivity.intf.GetEndpoint(0);
                        DORREZOActivity.endpointwrite = DORREZOActivity.intf.GetEndpoint(1);
                        bool result = DORREZOActivity.connection.ClaimInterface(DORREZOActivity.intf, true);
                        if (DORREZOActivity.connection != null && result != false)
                        {
                            DORREZOActivity.UPMconnected = true;
                            DORREZOActivity.UPMstart = true;
                            System.Threading.ThreadPool.QueueUserWorkItem((o) => DORREZOActivity.upmclass.getPMReading(DORREZOActivity.connection, DORREZOActivity.endpoint, DORREZOActivity.UPMreading));
                        }
                    }
                    else
                    {
                        // A denied request, or a response for another product, only shows this
                        // toast.
                        Toast.MakeText(context, "You must accept permission to use UPM", ToastLength.Short).Show();
                    }
                }
            }

        }
    }
}

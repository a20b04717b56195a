/*
 * Shows camera frames that arrive as UDP datagrams in an ImageView and, once Analyzing is set,
 * hands the latest frame to ImageProcessor and shows its verdict. GetImage runs a blocking receive
 * loop and posts each decoded bitmap through RunOnUiThread. StreamExecute and AnalyzedCalled flip
 * the execute and Analyzing flags that the loop checks between datagrams. Because Receive blocks,
 * a flag change takes effect only after the next datagram arrives.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Android.Graphics;
using Android.Widget;
using Android.App;
using Android.Media;
using Android.Content;
using Emgu.CV;
using Emgu.CV.Structure;
using Android.Views;
using Android.Runtime;

namespace DORREZO
{
    public class ImageDecoder : Activity
    {
        /// <summary>
        /// Binds the listening port as soon as the decoder is constructed, and this same client
        /// serves every GetImage call.
        /// </summary>
        private UdpClient receivingUDPClient = new UdpClient(5003);
        private IPEndPoint endpoint = new IPEndPoint(IPAddress.Any, 0);
        private ImageProcessor imageProcessor = new ImageProcessor(800,600);
        public bool execute = true;
        public bool ZoomOn = false;
        public Emgu.CV.Image<Bgr, Byte> croppedimage;
        public bool GetImageRunning;
        public bool Analyzing = false;
        private byte[] buffer;
        /// <summary>
        /// Holds the most recent frame that decoded. The UI lambdas read this field when they run,
        /// so a posted update may show a newer frame than the one that queued it. Analysis uses
        /// whatever frame was stored last.
        /// </summary>
        public Bitmap returnImage;
        public Emgu.CV.Image<Bgr, Byte> DisplayImage;
        public void GetImage(ImageView theimage, TextView zonea, TextView zoneb, TextView zoned,TextView mainlabel,TextView results) //---< getImage will stream images to the imageview
        {
            int dstwidth = DORREZOActivity.widthInPixels;
            int dstheight = DORREZOActivity.previewHeight;
            while (execute && !Analyzing)
            {
                buffer = receivingUDPClient.Receive(ref endpoint);

                // A datagram that does not decode is passed over; the last frame stays.
                Bitmap decoded = BitmapFactory.DecodeByteArray(buffer, 0, buffer.Length);
                if (decoded == null)
                    continue;
                returnImage = decoded;

                this.RunOnUiThread(() =>
                    {
                        theimage.SetImageBitmap(Bitmap.CreateScaledBitmap(returnImage, dstwidth, dstheight, false));

                    });

                GC.Collect();
            }
            // Reached when the loop ended because of Analyzing rather than execute. The flag is
            // cleared first so that the next GetImage call streams again instead of analysing at
            // once.
            if (Analyzing)
            {

                Analyzing = false;

                this.RunOnUiThread(() =>
                {
                    mainlabel.Text = "ANALYZING";
                });
                croppedimage = new Emgu.CV.Image<Bgr, Byte>(returnImage);


                this.RunOnUiThread(() =>
                {
                    String statusCode = "nothing";
                    imageProcessor.processAnalyzeCommand(ref croppedimage, ref theimage, ref mainlabel, ref zonea, ref zoneb, ref zoned, 0, ref statusCode);

                    // The verdict is read back from mainlabel as processAnalyzeCommand left it.
                    // The two rejection messages must match its text exactly to leave results
                    // alone; FAIL shows red and any other text shows green.
                    if(mainlabel.Text != "Image is too dirty or not focused" && mainlabel.Text != "Image is not suffiecently centered")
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


        }
        public void StreamExecute(bool State)
        {
            if (!State)
            {
                execute = false;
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
    }
}

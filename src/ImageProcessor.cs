/*
 * Inspects a camera frame of a fiber end face for dark defects and reports a pass or fail verdict
 * for the critical, cladding and contact regions through Android text views. processAnalyzeCommand
 * drives the work: findClad locates the circle with Hough searches, and the frame is cropped to a
 * square around it. For each ring or disk, generateOctantMaskImage paints a 16-sector mask,
 * averageIntensityWithinOctantMaskImage stores each sector's mean brightness in
 * octantSignalProcess, and countDefectsWithinCircularMask marks pixels darker than their sector
 * mean and passes them to addDefectToList, which groups touching pixels into numbered labels. The
 * labelling lives in the shared fields theDefectList, lastDefect and defectsize, so these are
 * reset between zones, and the mask, average and count calls must run in that order with the same
 * zone index.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Android.OS;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Runtime;
using Android.Content.Res;
using Android.Util;

using Android.Widget;
using Android.Views.Animations;

using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;

using Point = System.Drawing.Point;
using PointF = System.Drawing.PointF;
using Rectangle = System.Drawing.Rectangle;


namespace DORREZO
{
    /// <summary>
    /// Results of the latest analysis are left in the public arrays and counters below, which
    /// processAnalyzeCommand reallocates on every run.
    /// </summary>
    public class ImageProcessor : Activity
    {
        private const double	CLAD_RADIUS_TOLERANCE = 0.5;
		
		/// <summary>
		/// Labels of contact-zone defects that failed, stored from index 1 upward with slot 0 left
		/// at zero; sized lastDefect + 1, which is enough because each label fails at most once.
		/// </summary>
		public int[]			failingcontactdefects;
		/// <summary>
		/// Number of filled entries in failingcontactdefects; any value above 0 makes the contact
		/// verdict F.
		/// </summary>
		public int		numberoffailingcontactdefects = 0;
	
		/// <summary>
		/// Per-label size in pixels of the cropped image, taken as the diagonal of the label's
		/// bounding box, so a one-pixel defect measures 0.
		/// </summary>
		public double[]		contactdefectdiameter;
	
	
		
		/// <summary>
		/// Per-label bounding box, rebuilt before each zone is graded; the smallest values start at
		/// the crop's side length so a label's first pixel replaces them, and the greatest start at
		/// 0.
		/// </summary>
		public int[]			greatestx;
		public int[]			smallestx;
		
		public int[]			greatesty;
		
		public int[]			smallesty;
	
		/// <summary>
		/// Failing cladding labels from index 1; mid-size labels are appended after them when the
		/// cladding fails.
		/// </summary>
		public int[]			failingcladdefects;
		
		public int		numberoffailingcladdefects = 0;
		
		public double[]		claddefectdiameter;

		/// <summary>
		/// Failing critical labels from index 1; for polish 1 and 3 only the counter below is set,
		/// and it then counts pixels rather than labels.
		/// </summary>
		public int[]			failingcriticaldefects;
		
		public int		numberoffailingcriticaldefects = 0;
		
		/// <summary>
		/// Cladding labels with a diameter of at least cladf but under cladf5, stored from index 1
		/// without repeats.
		/// </summary>
		public int[]			defectsbetween2and5cladding;
		
		/// <summary>
		/// Critical labels held as passing, from index 1; a length of 3 or 5 leaves room for two or
		/// four of them.
		/// </summary>
		public int[]			passingcriticaldefects;
		
		public double[]		criticaldefectdiameter;
		
		/// <summary>
		/// These light totals are zeroed by resetLightDetector at the start of each analysis.
		/// </summary>
		private int		imagePixelTotal = 0;
		
		private int		imagePixelCount = 0;
		
		private int		maskPixelTotal = 0;
		
		private int		maskPixelCount = 0;
		
		private int		pixelAverage = 0;
		
		/// <summary>
		/// Highest label issued by addDefectToList since it was last zeroed; labels run from 1 to
		/// this value, which is why the per-label arrays are sized lastDefect + 1.
		/// </summary>
		private int		lastDefect = 0;
		
        private const double CLAD_RADIUS = 59.6;
		
		private double	clad_radius_scaled;

		/// <summary>
		/// Pixel count per label, indexed by label number; a label absorbed into another is set to
		/// -1 and skipped in grading, and grading stops at the first entry equal to 0.
		/// </summary>
		public int[]					defectsize = new int[500];
		public int					testLocationNumber = 0;
		public bool					autoIncrementTestLocation = true;

		/// <summary>
		/// Indexed by zone then sector; each cell first collects a sum of pixel values and then has
		/// that sum replaced by its integer mean, so a zone needs zeroed cells before it is
		/// averaged again.
		/// </summary>
		private OctantSignalProcess[,]	octantSignalProcess = new OctantSignalProcess[6,16];	//Used to find threshold of bright pie pieces
		
		private zoneThresholdsClass	zoneThresholds;				//Used to define all thresholds

		/// <summary>
		/// Each entry is one dark pixel with its position and label; the label is rewritten when
		/// two groups merge.
		/// </summary>
		private List<defect>		theDefectList = new List<defect>();						//Used for connected component analysis

		private string				cameraName = string.Empty;

		private string[]			zoneNames = new string[] { "Critical", "Critical", "Cladding", "Adhesive", "Contact", "Outer" };

		private string[]			octantNames = new string[] { "Octant 1", "Octant 2", "Octant 3", "Octant 4", "Octant 5", "Octant 6", "Octant 7", "Octant 8" };


		/// <summary>
		/// Holds a pixel position with its own label and the labels of its west, north-west, north
		/// and north-east neighbours, which are the four neighbours a top-to-bottom, left-to-right
		/// scan has already passed.
		/// </summary>
		private class connectedComponentLabelingClass
		{
			public ushort		currentLabel;
			public ushort		westLabel;
			public ushort		northWestLabel;
			public ushort		northLabel;
			public ushort		northEastLabel;
			public Point		point;
			
			public connectedComponentLabelingClass()
			{
				currentLabel	= 0;
				westLabel		= 0;
				northWestLabel	= 0;
				northLabel		= 0;
				northEastLabel	= 0;
				point			= Point.Empty;
			}
			
			public connectedComponentLabelingClass(ushort _current, ushort _west, ushort _northWest, ushort _north, ushort _northEast, Point _point)
			{
				currentLabel	= _current;
				westLabel		= _west;
				northWestLabel	= _northWest;
				northLabel		= _north;
				northEastLabel	= _northEast;
				point			= _point;
			}
		};


        /// <summary>
        /// Per-sector data for one zone; pixelAverage holds a running sum until
        /// averageIntensityWithinOctantMaskImage divides it by pixelCount.
        /// </summary>
        private struct OctantSignalProcess
        {
            public int pixelAverage;
            public int pixelCount;
        }

        /// <summary>
        /// Circle returned by findClad: center in pixels and radius, where a radius of 0 means
        /// nothing was found.
        /// </summary>
        private struct coreCoordStruct
        {
            public float radius;
            public Point center;
            public bool foundCoreLight;
        }

		/// <summary>
		/// Per-zone byte thresholds whose defaults equal the *_ZONE_THRESHOLD constants below.
		/// </summary>
		private class zoneThresholdsClass
		{
			public byte core;
			public byte critical;
			public byte clad;
			public byte adhesive;
			public byte contact;
			public byte twilight;

			public zoneThresholdsClass()
			{
				core = 10;
				critical = 10;
				clad = 12;
				adhesive = 70;
				contact = 15;
				twilight = 100;
			}
		};

		/// <summary>
		/// One dark pixel found by countDefectsWithinCircularMask. A defectNumber of 0 means it has
		/// no label yet; because List.Find returns a default defect when nothing matches, a zero
		/// label also means not found in addDefectToList.
		/// </summary>
		public struct defect
		{
			public int defectNumber;
			public int X;
			public int Y;
		}

		public double imageWidth { get; set; }
		public double imageHeight { get; set; }
        /// <summary>
        /// The mask splits each circle into 16 sectors of 22.5 degrees, painted with the gray
        /// values 8, 16 and so on up to 128.
        /// </summary>
        private const int MAX_PIE_SECTIONS  = 16;
        private const int MAX_ZONES         = 6;
		/// <summary>
		/// Zone indexes into octantSignalProcess; processAnalyzeCommand uses 5 and 4 for the two
		/// contact rings, 2 for the cladding ring and 0 for the critical disk.
		/// </summary>
		const int CORE_ZONE				    = 0;
		const int CRITICAL_ZONE			    = 1;
		const int CLADDING_ZONE			    = 2;
		const int ADHESIVE_ZONE			    = 3;
		const int CONTACT_ZONE				= 4;
		const int TWILIGHT_ZONE				= 5;
		/// <summary>
		/// countDefectsWithinCircularMask uses CONTACT_ZONE_THRESHOLD as the darkness margin for
		/// every zone except 0, which uses 45.
		/// </summary>
		const byte CORE_ZONE_THRESHOLD		= 10;	//10
		const int CRITICAL_ZONE_THRESHOLD	= 10;	//10
		const int CLADDING_ZONE_THRESHOLD	= 12;	//12
		const int ADHESIVE_ZONE_THRESHOLD	= 70;	//70
		const int CONTACT_ZONE_THRESHOLD	= 15;	//15
		const int TWILIGHT_ZONE_THRESHOLD	= 100;	//100
		/// <summary>
		/// The critical values are divided by 125 and multiplied by the found radius to give zone
		/// radii, e.g. 25 / 125 gives 0.2 radius and 65 / 125 gives 0.52.
		/// </summary>
		const float SINGLE_MODE_CRITICAL_ZONE_VALUE = 25.0f;
		const float MULTI_MODE_CRITICAL_ZONE_VALUE  = 65.0f;
		const float SINGLE_MODE_CORE_VALUE			= 10.0f;
		const float MULTI_MODE_CORE_VALUE			= 50.0f;
		const double CLADDING_ZONE_VALUE			= 120.0;
		const double ADHESIVE_ZONE_VALUE			= 130.0;
		const double CONTACT_ZONE_VALUE				= 250.0;
		const double TWILGHT_ZONE_VALUE				= 400.0;
		const byte	MM_ADHESIVE_FUDGE_FACTOR		= 6;		//Determines how much brighter than average the signal must be for adhesive detection
		const byte	SM_ADHESIVE_FUDGE_FACTOR		= 5;		//Determines how much brighter than average the signal must be for adhesive detection
		const double CORE_RADIUS = 60.0;

		public ImageProcessor(int width, int height)
        {
            imageWidth = width;
            imageHeight = height;
        }

        /// <summary>
        /// Analyzes one frame and writes the results to the views: textResults14 for the critical
        /// zone, textResults25 for cladding, textResults34 for contact, and textResults1 for the
        /// overall PASS, FAIL or error message. Once a circle is found, the ref frameCaptureImage
        /// is replaced by the cropped, annotated image. Every return in the method yields false, so
        /// callers read the outcome from the views and the public fields. polish selects the
        /// critical and cladding zone sizes and the grading rules.
        /// </summary>
        public bool processAnalyzeCommand(ref Image<Bgr, Byte> frameCaptureImage, ref ImageView theImageView1, ref TextView textResults1, ref TextView textResults14, ref TextView textResults25, ref TextView textResults34, int polish, ref string ispassing)
        {
			//Determine the resolution scale factor
			double scale_factor = 1;
			// Width 800 gives 2, width 1600 keeps 1, and any other width, 640 included, gives 2.5.
			if(frameCaptureImage.Width == 800) scale_factor = 2;
			else if(frameCaptureImage.Width != 1600) scale_factor = 2.5;
			
			// Size limits in pixels shrink as the scale grows. At width 800, adjustclad is 1.12,
			// so contact ≈ 8.93, critical ≈ 4.46, critical_failure ≈ 2.68, cladf ≈ 1.79 and cladf5
			// ≈ 4.46. At width 1600 they are 17.86, 8.93, 5.36, 3.57 and 8.93.
			double  adjustclad = 0.5599999999999999 * scale_factor;
			
			double contact = 10.0 / adjustclad;
			
			double critical = 5.0 / adjustclad;
			
			double critical_failure = 3.0 / adjustclad;
			
			double cladf =  2.0 / adjustclad;
			
			double cladf5 = 5.0 / adjustclad;
			// The checkpoint counter only numbers console lines, so a log shows how far the
			// analysis got before an exception.
			int checkpoint = 0;

			System.Console.WriteLine("Checkpoint: " + checkpoint);

			checkpoint = checkpoint + 1;
			
            // A fresh array is needed on every call because averageIntensityWithinOctantMaskImage
            // adds into its cells; reusing the old one would mix the previous frame's averages
            // into the new sums.
            octantSignalProcess = new OctantSignalProcess[MAX_ZONES,MAX_PIE_SECTIONS];
			
			// Bgr takes blue, green and red in that order, so defectColor is blue and
			// escapedDefectColor is red.
			Bgr defectColor = new Bgr(255,0,0);
			
			Bgr escapedDefectColor = new Bgr(0,0,255);
			
			coreCoordStruct	core = new coreCoordStruct();
			
            // Labels from any earlier call are dropped, so numbering restarts at 1.
            theDefectList.Clear();
            lastDefect = 0;
			
			resetLightDetector();
						
			try
			{
				System.Console.WriteLine("Checkpoint: " + checkpoint);

				checkpoint = checkpoint + 1;
				
				// When it finds a circle, findClad also replaces frameCaptureImage with a
				// gray-valued three-channel copy.
				core = findClad(ref frameCaptureImage);
				
				System.Console.WriteLine("Checkpoint: " + checkpoint);

				checkpoint = checkpoint + 1;
				
				if(core.radius == 0)
				{
					textResults14.Text = "";
					textResults25.Text = "";
					textResults34.Text = "";
					textResults1.Text = "Image is too dirty or not focused";
					textResults1.SetTextColor(Color.Yellow);
					Animation anim = new AlphaAnimation(0.0f, 1.0f);
					anim.Duration = 500; //You can manage the blinking time with this parameter
					anim.RepeatCount = 5;
					textResults1.StartAnimation(anim);
					
					return false;
				}
				
				//Determine if core is far enough away from the edges of the image to properly
				//analyze it for defects. If not, abandon analysis.
				if ((((int)(core.center.X - (core.radius * 3)) <= 0)
					|| ((int)(core.center.Y - (core.radius * 3)) <= 0)
					|| ((int)(core.center.X - (core.radius * 3) + (core.radius * 6)) > frameCaptureImage.Width)
					|| ((int)(core.center.Y - (core.radius * 3) + core.radius * 6)) > frameCaptureImage.Height))
				{

					//First try to just slightly crop image - to approximately 4.2 core radiuses
					//(Note: this size was not arrived at by proper statistical analysis)
					if ((((int)(core.center.X - (core.radius * 2.1)) <= 0)
						|| ((int)(core.center.Y - (core.radius * 2.1)) <= 0)
						|| ((int)(core.center.X - (core.radius * 2.1) + (core.radius * 4.2f)) > frameCaptureImage.Width)
						|| ((int)(core.center.Y - (core.radius * 2.1) + (core.radius * 4.2f)) > frameCaptureImage.Height)))
					{
						// If still too close to the edge, then the core is too close to the
						// edges to analyze. A better agorithm could be used here, but
						// it seems that the inspector will just go back and find a better place to measure.
						// make the window flash and inform inspector that fiber end is too close to the edge
						textResults14.Text = "";
						textResults25.Text = "";
						textResults34.Text = "";
						textResults1.Text = "Image is not suffiecently centered";
						textResults1.SetTextColor(Color.Yellow);
						Animation anim1 = new AlphaAnimation(0.0f, 1.0f);
						anim1.Duration = 500; //You can manage the blinking time with this parameter
						anim1.RepeatCount = 5;
						textResults1.StartAnimation(anim1);

						return false;
					}
					else
					{
						// Fallback crop of 4.2 radii; e.g. a radius of 60 gives a 252-pixel square
						// starting 126 pixels up and left of the center.
						frameCaptureImage = frameCaptureImage.GetSubRect(new Rectangle((int)(core.center.X - (core.radius * 2.1)), (int)(core.center.Y - (core.radius * 2.1)), (int)(core.radius * 4.2), (int)(core.radius * 4.2)));
					}
				}
				else
				{
					// Crop of 6 radii, e.g. center (400, 300) and radius 60 give a 360-pixel
					// square at (220, 120), which passed the fit test for an 800 by 600 frame.
					frameCaptureImage = frameCaptureImage.GetSubRect(new Rectangle((int)(core.center.X - (core.radius * 3)), (int)(core.center.Y - (core.radius * 3)), (int)(core.radius * 6), (int)(core.radius * 6)));
				}
				
				Image<Gray, Byte> mySrcImage = new Image<Gray, Byte>(frameCaptureImage.Width, frameCaptureImage.Height);	//used primarily for connected component analysis
				
				// This gray conversion replaces the allocation above and is the image every
				// detection step reads.
				mySrcImage = frameCaptureImage.Convert<Gray, Byte>(); // and the convert to Gray.

				Image<Bgr, Byte> myDestImage = new Image<Bgr, byte>(mySrcImage.Width, mySrcImage.Height);					//shows failing defects as red. Shows all other defects as blue.

				Image<Gray, Byte> octantMask = new Image<Gray, Byte>(mySrcImage.Width, mySrcImage.Height);		//this image masks out the core within ceratin circle measurements

				// From here myDestImage and frameCaptureImage are the same image, so colours
				// painted on myDestImage, including the green marks from
				// countDefectsWithinCircularMask, can be read back through frameCaptureImage.
				// Detection reads mySrcImage, a separate gray copy, so the marks never change the
				// measured intensities.
				myDestImage = frameCaptureImage;

				// The crop is a square centered on the circle, so its midpoint becomes the new
				// center; half the width serves for both axes because the width equals the height.
				core.center.X = mySrcImage.Width / 2; 

				core.center.Y = mySrcImage.Width / 2;

				PointF pt = new PointF(core.center.X, core.center.Y);

				// corefinal keeps the found radius for the outline drawn at the end.
				CircleF corefinal = new CircleF(pt, core.radius);

				System.Console.WriteLine("Checkpoint: " + checkpoint);
				checkpoint = checkpoint + 1;
				System.Console.WriteLine("Checkpoint: " + checkpoint);
				//First - Subtract out the core so it does not interfere with calculations of average noise

                generateOctantMaskImage(ref octantMask, core.center.X, core.center.Y, core.radius * 250.0F / 125.0F, core.radius * 187.5F / 125.0F);

				checkpoint = checkpoint + 1;
				System.Console.WriteLine("Checkpoint: " + checkpoint);

                // The first ring runs from 2 radii in to 1.5 radii (250/125 and 187.5/125), and
                // its sector means are stored as zone 5, the same index the scan below reads.
                averageIntensityWithinOctantMaskImage(ref mySrcImage, octantMask, core.center.X, core.center.Y, core.radius * 250.0F / 125.0F, core.radius * 187.5F / 125.0F, 5);

				checkpoint = checkpoint + 1;
				System.Console.WriteLine("Checkpoint: " + checkpoint);

				// The two contact rings share one labelling: nothing is cleared between their
				// scans, so a dark spot crossing the 1.5-radius boundary becomes a single label.
				defectsize = new int[500];

                lastDefect = 0;

                theDefectList.Clear();

				checkpoint = checkpoint + 1;
				System.Console.WriteLine("Checkpoint: " + checkpoint);

                // The scan square reaches 2 radii, but only pixels inside the ring, where the mask
                // is non-zero, are tested.
                countDefectsWithinCircularMask(ref mySrcImage, ref myDestImage, octantMask, core.center.X, core.center.Y, core.radius * 2.0F, 5, 4000);

				checkpoint = checkpoint + 1;
				System.Console.WriteLine("Checkpoint: " + checkpoint);

				//Second - Subtract out the cladding so it does not interfere with calculations of average noise

				checkpoint = checkpoint + 1;
				System.Console.WriteLine("Checkpoint: " + checkpoint);

				// The second ring runs from 1.5 radii in to 1.104 radii (138/125) and is averaged
				// as zone 4.
				generateOctantMaskImage(ref octantMask, core.center.X, core.center.Y, core.radius * 187.5F / 125.0F, core.radius * 138F / 125.0F);

				checkpoint = checkpoint + 1;
				System.Console.WriteLine("Checkpoint: " + checkpoint);

                averageIntensityWithinOctantMaskImage(ref mySrcImage, octantMask, core.center.X, core.center.Y, core.radius * 187.5F / 125.0F, core.radius * 138F / 125.0F, 4);

				checkpoint = checkpoint + 1;
				System.Console.WriteLine("Checkpoint: " + checkpoint);

				checkpoint = checkpoint + 1;
				System.Console.WriteLine("Checkpoint: " + checkpoint);

				countDefectsWithinCircularMask(ref mySrcImage, ref myDestImage, octantMask, core.center.X, core.center.Y, core.radius * 1.5F, 4, 4000);

				checkpoint = checkpoint + 1;
				System.Console.WriteLine("Checkpoint: " + checkpoint);

				//Third - Analyze whether defects between the core and the cladding can result in a fail condition

				failingcontactdefects = new int[lastDefect + 1];

				// Per-label arrays get one slot per label, plus slot 0, which is never used.
				greatestx = new int[lastDefect + 1];

				greatesty = new int[lastDefect + 1];

				smallestx = new int[lastDefect + 1];

				smallesty = new int[lastDefect + 1];

				contactdefectdiameter = new double[lastDefect + 1];
				
				// smallestx starts at Height and smallesty at Width; because the crop is square,
				// either value exceeds any coordinate.
				for (int i = 0; i < lastDefect + 1; i++)
				{
					smallestx[i] = frameCaptureImage.Height;

					smallesty[i] = frameCaptureImage.Width;

				}

				numberoffailingcontactdefects = 0;

				int counter = 1;
				
				// One pass over all labelled pixels widens each label's bounding box.
				foreach (var defect in theDefectList)
				{
					int currentdefect = defect.defectNumber;

					if (defect.X > greatestx[currentdefect])
					{
						greatestx[currentdefect] = defect.X;
					}

					if (defect.X < smallestx[currentdefect])
					{
						smallestx[currentdefect] = defect.X;
					}

					if (defect.Y > greatesty[currentdefect])
					{
						greatesty[currentdefect] = defect.Y;
					}

					if (defect.Y < smallesty[currentdefect])
					{
						smallesty[currentdefect] = defect.Y;
					}

				}
				try{
				
					// Grades labels in number order, skipping merged labels (size -1) and stopping
					// at the first size of 0. E.g. pixels spanning x 10 to 22 and y 5 to 9 give
					// sqrt(144 + 16) ≈ 12.65, which fails at width 800 (limit 8.93) but passes at
					// width 1600 (limit 17.86).
					for (int i = 1; i <= lastDefect; i++)
					{
						if (defectsize[i] == 0)
						{
							break;
						}
						if (defectsize[i] != -1)
						{
							contactdefectdiameter[i] = Math.Sqrt(Math.Pow((greatestx[i] - smallestx[i]), 2) + Math.Pow((greatesty[i] - smallesty[i]), 2));
	
							if (contactdefectdiameter[i] >= contact)	// it is failure
							{
								numberoffailingcontactdefects++;
								
								// counter starts at 1, so failures fill slots from 1 and slot 0
								// stays 0.
								failingcontactdefects[counter] = i;
	
								counter++;
	
								// Repaints every pixel of the failing label red over its green
								// scan mark.
								foreach (var defect in theDefectList)
								{
									if (defect.defectNumber == i) // FAIL! this is no good..
									{
										myDestImage[defect.Y, defect.X] = escapedDefectColor;
	
									}
								}
							}
							else // it was a pass...
							{
								// Pixels of a passing label are repainted blue.
								foreach (var defect in theDefectList)
								{
									if (defect.defectNumber == i)
									{
										myDestImage[defect.Y, defect.X] = defectColor;
	
									}
								}
							}
						}
					}
				}catch(Exception ex){
					System.Console.WriteLine("ERROR: Code 1!");}
	

				// Cladding gets a new labelling; the contact results are already stored in their
				// own arrays.
				lastDefect = 0;

				theDefectList.Clear();

				// Polish 1, 3 and 4 grade the cladding ring from 0.896 radii (112/125) in to 0.2
				// radii; any other value uses 0.52 radii as the inner edge. Both use zone 2 and a
				// limit of 400 labels.
				if (polish == 1 || polish == 3 || polish == 4) //SMSR or MMSR
				{
					generateOctantMaskImage(ref octantMask, core.center.X, core.center.Y, core.radius * 112.0F / 125.0F, core.radius * SINGLE_MODE_CRITICAL_ZONE_VALUE / 125.0F);
	
					averageIntensityWithinOctantMaskImage(ref mySrcImage, octantMask, core.center.X, core.center.Y, core.radius * 112.0F / 125.0F, core.radius * SINGLE_MODE_CRITICAL_ZONE_VALUE / 125.0F, 2);
	
					defectsize = new int[500];
	
					countDefectsWithinCircularMask(ref mySrcImage, ref myDestImage, octantMask, core.center.X, core.center.Y, core.radius * 112.0F / 125.0F, 2, 400);
				}
				else //MMSR
				{
					generateOctantMaskImage(ref octantMask, core.center.X, core.center.Y, core.radius * (112.0F / 125.0F), core.radius * (MULTI_MODE_CRITICAL_ZONE_VALUE / 125.0F));
	
					averageIntensityWithinOctantMaskImage(ref mySrcImage, octantMask, core.center.X, core.center.Y, core.radius * (112.0F / 125.0F), core.radius * (MULTI_MODE_CRITICAL_ZONE_VALUE / 125.0F), 2);
	
					defectsize = new int[500];
	
					countDefectsWithinCircularMask(ref mySrcImage, ref myDestImage, octantMask, core.center.X, core.center.Y, core.radius * (112.0F / 125.0F), 2, 400);
				}

				// Mid-size labels are later appended here as well, but all labels are distinct and
				// there are at most lastDefect of them, so lastDefect + 1 slots hold them all.
				failingcladdefects = new int[lastDefect + 1];

                defectsbetween2and5cladding = new int[lastDefect + 1];

				greatestx = new int[lastDefect + 1];

				greatesty = new int[lastDefect + 1];

				smallestx = new int[lastDefect + 1];

				smallesty = new int[lastDefect + 1];

				claddefectdiameter = new double[lastDefect + 1];

				for (int i = 0; i < lastDefect + 1; i++)
				{
					smallestx[i] = frameCaptureImage.Height;

					smallesty[i] = frameCaptureImage.Width;

				}

				// duplicate, counterb and counterc are shared by all the labels graded below; both
				// counters start at 1, so slot 0 stays unused.
				bool duplicate = false;

				int counterb = 1;

				int counterc = 1;

				numberoffailingcladdefects = 0;
				
				foreach (var defect in theDefectList)
				{
					int currentdefect = defect.defectNumber;

					if (defect.X > greatestx[currentdefect])
					{
						greatestx[currentdefect] = defect.X;
					}

					if (defect.X < smallestx[currentdefect])
					{
						smallestx[currentdefect] = defect.X;
					}

					if (defect.Y > greatesty[currentdefect])
					{
						greatesty[currentdefect] = defect.Y;
					}

					if (defect.Y < smallesty[currentdefect])
					{
						smallesty[currentdefect] = defect.Y;
					}

				}
				
				try
				{
				// At width 800 there are three bands: a diagonal under 1.79 passes blue, one from
				// 1.79 up to 4.46 is blue but recorded as mid-size, and 4.46 or more fails red.
				// E.g. a diagonal of 3 lands in the middle band.
				for (int i = 1; i <= lastDefect; i++)
				{
					if (defectsize[i] == 0)
					{
						break;
					}
					if (defectsize[i] != -1)
					{
						claddefectdiameter[i] = Math.Sqrt(Math.Pow((greatestx[i] - smallestx[i]), 2) + Math.Pow((greatesty[i] - smallesty[i]), 2));
						
						if (claddefectdiameter[i] < cladf) //Pass! Color as blue.
						{
							foreach (var defect in theDefectList)
							{
								if (defect.defectNumber == i)
								{
									myDestImage[defect.Y, defect.X] = defectColor;

								}
							}
						}
						
						else if (claddefectdiameter[i] >= cladf && claddefectdiameter[i] < cladf5) //Catch defects with a diameter between the two limits
						{
							foreach (var defect in theDefectList)
							{
								if (defect.defectNumber == i)
								{
									
									myDestImage[defect.Y, defect.X] = defectColor;

									// This block runs once per pixel of the label, so the array is
									// searched first and only the label's first pixel adds it;
									// zero entries never match because labels start at 1.
									foreach (var i3 in defectsbetween2and5cladding)
									{
										if (i3.Equals(defect.defectNumber))
										{
											duplicate = true;
										}

									}

									if (duplicate == false)
									{

										defectsbetween2and5cladding[counterc] = defect.defectNumber;
										counterc++;
									}

									duplicate = false;
								}

							}
						}
							

						

						else // FAIL! Colored as red.
						{
							foreach (var defect in theDefectList)
							{
								if (defect.defectNumber == i)
								{
									myDestImage[defect.Y, defect.X] = escapedDefectColor;

									// Contains keeps a label from being counted once per pixel.
									if (!failingcladdefects.Contains(defect.defectNumber))
									{
										failingcladdefects[counterb] = defect.defectNumber;

										counterb++;

										numberoffailingcladdefects++;
									}
								}
							}
						}
					}
					//Using this to catch defects on the edge of the core. If 5 or more defects are caught between the two limits, or any cladding defect failed, will mark them as fail. 
				}

				// counterc reaches 6 after five mid-size labels. For the appended entries: with
				// two failures in failingcladdefects[1..2], mid-size labels go to slots 3, 4 and
				// so on, because numberoffailingcladdefects is incremented before it is used as
				// the index.
				if(counterc >= 6 || numberoffailingcladdefects > 0)
				{
					for(int i = 1; i < defectsbetween2and5cladding.Length; i++)
					{
						if(defectsbetween2and5cladding[i] == 0)
						{
							break;
						}
						else
						{
							foreach (var defect in theDefectList)
							{
								if (defect.defectNumber == defectsbetween2and5cladding[i])										
								{
									myDestImage[defect.Y, defect.X] = escapedDefectColor;

								}
							}

							numberoffailingcladdefects++;
							failingcladdefects[numberoffailingcladdefects] = defectsbetween2and5cladding[i];
						}
					}
				}
				}
				catch(Exception exc){}

				//fourth - Analyze whether defects in the fiber core can result in a potential fail
				lastDefect = 0;

				theDefectList.Clear();

				// Critical grading starts yet another labelling, and its failure count starts from
				// zero.
				numberoffailingcriticaldefects = 0;

				// Polish 1 and 3 search a disk of 0.2 radii as zone 0, whose darkness margin is 45
				// rather than 15, and then grade by pixel instead of by label.
				if (polish == 1 || polish == 3) // if SMSR or MMSR
				{
					generateOctantMaskImage(ref octantMask, core.center.X, core.center.Y, core.radius * SINGLE_MODE_CRITICAL_ZONE_VALUE / 125.0F, 0);

					averageIntensityWithinOctantMaskImage(ref mySrcImage, octantMask, core.center.X, core.center.Y, core.radius * SINGLE_MODE_CRITICAL_ZONE_VALUE / 125.0F, 0, 0);
					
					countDefectsWithinCircularMask(ref mySrcImage, ref myDestImage, octantMask, core.center.X, core.center.Y, core.radius * SINGLE_MODE_CRITICAL_ZONE_VALUE / 125.0F, 0, 400);
					
					//Fail every pixel near the core center that was marked as a defect
										
					try{
					
						// The bounds form a square of half-side radius/4 around the center, taken
						// from X for both axes because X and Y are equal here. The cast comes
						// before the division, e.g. radius 61.7 gives 61 / 4 = 15, covering
						// center-15 to center+14.
						int lowbound = core.center.X - (int)core.radius/4;
						
						int highbound = core.center.X + (int)core.radius/4;
	
						for (int y = lowbound; y < highbound; y++)
						{
							for (int x = lowbound; x < highbound; x++)
							{
								// A pure green pixel carries a scan mark that no grading step
								// repainted: frameCaptureImage is the same image as myDestImage,
								// and findClad made the photo gray, so pure green can only come
								// from painting. Each such pixel adds one to
								// numberoffailingcriticaldefects.
								Bgr pixel = frameCaptureImage[y, x];

								if (pixel.Red == 0 && pixel.Blue == 0 && pixel.Green == 255)
								{
									myDestImage[y, x] = escapedDefectColor;
									numberoffailingcriticaldefects++;
	
								}
							}
						}
					}catch (Exception e)
					{Console.WriteLine(e);}


				}
				else if (polish == 4) 
				{
					// Polish 4 grades the 0.2-radius disk by label; counterb restarts at 1 as the
					// next slot in failingcriticaldefects.
					counterb = 1;
					generateOctantMaskImage(ref octantMask, core.center.X, core.center.Y, core.radius * 0.2f, 0);
					
					averageIntensityWithinOctantMaskImage(ref mySrcImage, octantMask, core.center.X, core.center.Y, core.radius * 0.2f, 0, 0);
					
					// Fresh sizes for this pass; the scan grows the array to its 400 labels.
					defectsize = new int[100];
					countDefectsWithinCircularMask(ref mySrcImage, ref myDestImage, octantMask, core.center.X, core.center.Y, core.radius * 0.2f, 0, 400);
					
					failingcriticaldefects = new int[lastDefect + 1];
	
					passingcriticaldefects = new int[3];

					greatestx = new int[lastDefect + 1];

					greatesty = new int[lastDefect + 1];

					smallestx = new int[lastDefect + 1];

					smallesty = new int[lastDefect + 1];

					criticaldefectdiameter = new double[lastDefect + 1];

					for (int i = 0; i < lastDefect + 1; i++)
					{
						smallestx[i] = frameCaptureImage.Height;

						smallesty[i] = frameCaptureImage.Width;

					}

					// counterf is the number of held labels plus one, and counterp is the next
					// passingcriticaldefects slot; both start at 1.
					int counterf = 1;

					int counterp = 1;

					numberoffailingcriticaldefects = 0;
					
					foreach (var defect in theDefectList)
					{
						int currentdefect = defect.defectNumber;

						if (defect.X > greatestx[currentdefect])
						{
							greatestx[currentdefect] = defect.X;
						}

						if (defect.X < smallestx[currentdefect])
						{
							smallestx[currentdefect] = defect.X;
						}

						if (defect.Y > greatesty[currentdefect])
						{
							greatesty[currentdefect] = defect.Y;
						}

						if (defect.Y < smallesty[currentdefect])
						{
							smallesty[currentdefect] = defect.Y;
						}

					}

					try
					{
									
						// Labels go in number order, so the first failure ends the holding of
						// small ones. E.g. at width 800, critical_failure is 2.68: a label with a
						// diagonal of 1.41 is held (counterf becomes 2), one of 3.0 fails, and
						// every later small label fails as well.
						for (int i = 1; i <= lastDefect; i++)
						{
							if (defectsize[i] == 0)
							{
								break;
							}
							if (defectsize[i]!= -1)
							{
								criticaldefectdiameter[i] = Math.Sqrt(Math.Pow((greatestx[i] - smallestx[i]), 2) + Math.Pow((greatesty[i] - smallesty[i]), 2));
	
								if (criticaldefectdiameter[i] >= critical_failure) // FAIL!
								{
									failingcriticaldefects[counterb] = i;
	
									counterb++;
	
									numberoffailingcriticaldefects++;
	
									foreach (var defect in theDefectList)
									{
										if (defect.defectNumber == i)
										{
											myDestImage[defect.Y, defect.X] = escapedDefectColor;
	
										}
									}
								}
								else if (counterf <= 2 && numberoffailingcriticaldefects == 0)
								{
									passingcriticaldefects[counterp] = i; //Up to two smaller defects are kept as passing for now.
	
									counterp++;
	
									counterf++;
	
									foreach (var defect in theDefectList)
									{
										if (defect.defectNumber == i)
										{
											myDestImage[defect.Y, defect.X] = defectColor;
	
										}
									}
								}
								else // FAIL! Too many smaller defects.
								{
									failingcriticaldefects[counterb] = i;
									counterb++;
									numberoffailingcriticaldefects++;
									foreach (var defect in theDefectList)
									{
										if (defect.defectNumber == i)
										{
											myDestImage[defect.Y, defect.X] = escapedDefectColor;
	
										}
									}
								}
							}
						}
	
						// counterf reaches 2 as soon as one label is held, and each held label is
						// then repainted red and appended after the failures. E.g. one held label
						// and no failures: numberoffailingcriticaldefects becomes 1 and the label
						// lands in slot 1.
						if (counterf >= 2 || numberoffailingcriticaldefects > 0)  //if any smaller defect was kept OR 1 or more fail.
						{
							for (int i = 1; i < passingcriticaldefects.Length; i++)
							{
								if (passingcriticaldefects[i] == 0)
								{
									break;
								}
								else
								{
									foreach (var defect in theDefectList)
									{
										if (defect.defectNumber == passingcriticaldefects[i])
										{
											myDestImage[defect.Y, defect.X] = escapedDefectColor;
										}
									}
	
									numberoffailingcriticaldefects++;
									failingcriticaldefects[numberoffailingcriticaldefects] = passingcriticaldefects[i];
								}
							}
						}
					}catch(Exception ex)
					{Console.WriteLine("Critical zone analysis failed");}

				}
				else //MMSR
				{
					
					// Any other polish value grades a disk of 0.52 radii (65/125) with a limit of
					// 500 labels: labels whose diagonal exceeds critical fail, and while nothing
					// has failed, up to four smaller ones are held.
					counterb = 1;

					generateOctantMaskImage(ref octantMask, core.center.X, core.center.Y, core.radius * (MULTI_MODE_CRITICAL_ZONE_VALUE / 125.0F), 0);

					averageIntensityWithinOctantMaskImage(ref mySrcImage, octantMask, core.center.X, core.center.Y, core.radius * (MULTI_MODE_CRITICAL_ZONE_VALUE / 125.0F), 0, 0);

					defectsize = new int[500];

					countDefectsWithinCircularMask(ref mySrcImage, ref myDestImage, octantMask, core.center.X, core.center.Y, core.radius * (MULTI_MODE_CRITICAL_ZONE_VALUE / 125.0F), 0, 500);
					
					failingcriticaldefects = new int[lastDefect + 1];

					passingcriticaldefects = new int[5];

					greatestx = new int[lastDefect + 1];

					greatesty = new int[lastDefect + 1];

					smallestx = new int[lastDefect + 1];

					smallesty = new int[lastDefect + 1];

					criticaldefectdiameter = new double[lastDefect + 1];


					for (int i = 0; i < lastDefect + 1; i++)
					{
						smallestx[i] = frameCaptureImage.Height;

						smallesty[i] = frameCaptureImage.Width;

					}

					duplicate = false;

					int counters = 1;

					int counterp = 1;

					numberoffailingcriticaldefects = 0;
					
					foreach (var defect in theDefectList)
					{
						int currentdefect = defect.defectNumber;

						if (defect.X > greatestx[currentdefect])
						{
							greatestx[currentdefect] = defect.X;
						}

						if (defect.X < smallestx[currentdefect])
						{
							smallestx[currentdefect] = defect.X;
						}

						if (defect.Y > greatesty[currentdefect])
						{
							greatesty[currentdefect] = defect.Y;
						}

						if (defect.Y < smallesty[currentdefect])
						{
							smallesty[currentdefect] = defect.Y;
						}

					}

					try
					{
						for (int i = 1; i <= lastDefect; i++)
						{
							if (defectsize[i] == 0)
							{
								break;
							}
							if (defectsize[i] != -1)
							{
								criticaldefectdiameter[i] = Math.Sqrt(Math.Pow((greatestx[i] - smallestx[i]), 2) + Math.Pow((greatesty[i] - smallesty[i]), 2));
	
								// The band test runs once per pixel in the whole list, with the
								// label filter inside each branch; the duplicate checks keep each
								// label recorded only once in either array.
								foreach (var defect in theDefectList)
								{
	
									if (criticaldefectdiameter[i] > critical) //FAILURE
									{
										if (defect.defectNumber == i)
										{
											myDestImage[defect.Y, defect.X] = escapedDefectColor;
											foreach (var i1 in failingcriticaldefects)
											{
												if (i1.Equals(defect.defectNumber))
												{
													duplicate = true;
												}
	
											}
	
											if (duplicate == false)
											{
												
												failingcriticaldefects[counterb] = defect.defectNumber;

												counterb++;

												numberoffailingcriticaldefects++;
											}
	
											duplicate = false;
										}
	
	
									} // PASS
									else if (counters <= 4 && numberoffailingcriticaldefects == 0)
									{
	
										if (defect.defectNumber == i)
										{
											myDestImage[defect.Y, defect.X] = defectColor;

											foreach (var i1 in passingcriticaldefects)
											{
												if (i1.Equals(defect.defectNumber))
												{
													duplicate = true;
												}
	
											}
	
											if (duplicate == false)
											{
												passingcriticaldefects[counterp] = defect.defectNumber;

												counterp++;

												counters++;
											}
	
											duplicate = false;
										}
									}
									else //FAILURE
									{
	
										if (defect.defectNumber == i)
										{
											myDestImage[defect.Y, defect.X] = escapedDefectColor;
											foreach (var i1 in failingcriticaldefects)
											{
												if (i1.Equals(defect.defectNumber))
												{
													duplicate = true;
												}
	
											}
	
											if (duplicate == false)
											{
												failingcriticaldefects[counterb] = defect.defectNumber;
												counterb++;
												numberoffailingcriticaldefects++;
											}
	
											duplicate = false;
										}
									}
								}
							}
	
						}
						
	
						// counters reaches 2 after one held label; held labels are then repainted
						// red and appended using numberoffailingcriticaldefects, incremented
						// first, as the slot.
						if (counters >= 2 || numberoffailingcriticaldefects > 0)  //if any passing defect was kept OR 1 or more fail.
						{
							for (int i = 1; i < passingcriticaldefects.Length; i++)
							{
								if (passingcriticaldefects[i] == 0)
								{
									break;
								}
								else
								{
									foreach (var defect in theDefectList)
									{
										if (defect.defectNumber == passingcriticaldefects[i])
										{
											
											myDestImage[defect.Y, defect.X] = escapedDefectColor;
										}
									}
									numberoffailingcriticaldefects++;
									failingcriticaldefects[numberoffailingcriticaldefects] = passingcriticaldefects[i];
								}
							}
						}
					}catch(Exception ex)
					{Console.WriteLine("Critical zone analysis failed");}
				}
				
				//fifth - Mark the image with pass or fail criteria

				CvInvoke.Circle(myDestImage, new Point(core.center.X, core.center.Y), (int)corefinal.Radius, new MCvScalar(0, 255, 255), 1, LineType.AntiAlias, 0);

				// Besides the found-radius outline above, circles are drawn at 2 radii (black),
				// 1.08 (green) and 0.92 (blue); MCvScalar colours here are in blue, green, red
				// order.
				CvInvoke.Circle(myDestImage, new Point(core.center.X, core.center.Y), (int)(core.radius * 2.0F), new MCvScalar(0, 0, 0), 1, LineType.AntiAlias, 0);

				CvInvoke.Circle(myDestImage, new Point(core.center.X, core.center.Y), (int)(core.radius * 1.08F), new MCvScalar(0, 255, 0), 1, LineType.AntiAlias, 0);

				CvInvoke.Circle(myDestImage, new Point(core.center.X, core.center.Y), (int)(core.radius * 0.92F), new MCvScalar(255, 0, 0), 1, LineType.AntiAlias, 0);

				// The red critical circle matches the disk graded above: 0.52 radii for polish 2
				// and 0.2 for polish 1, 3 and 4.
				if (polish == 2)
				{
					CvInvoke.Circle(myDestImage, new Point(core.center.X, core.center.Y), (int)(core.radius * 0.52F), new MCvScalar(0, 0, 255), 1, LineType.AntiAlias, 0);
				}
				else
				{
					CvInvoke.Circle(myDestImage, new Point(core.center.X, core.center.Y), (int)(core.radius * 0.2F), new MCvScalar(0, 0, 255), 1, LineType.AntiAlias, 0);
				}

				// The annotated image goes back to the caller through the ref parameter.
				frameCaptureImage = myDestImage.Convert<Bgr, Byte>();

				// Each region verdict comes from its count alone: any failing critical, cladding
				// or contact entry gives F.
				if (numberoffailingcriticaldefects > 0) //core is declared a failure
				{
					textResults14.Text = "F";
					textResults14.SetTextColor(Color.Red);
				}
				else
				{
					textResults14.Text = "P";
					textResults14.SetTextColor(Color.Green);
				}
				
				if (numberoffailingcladdefects > 0) //cladding is declared a failure
				{
					textResults25.Text = "F";
					textResults25.SetTextColor(Color.Red);
				}
				else
				{
					textResults25.Text = "P";
					textResults25.SetTextColor(Color.Green);
				}
				
				if (numberoffailingcontactdefects > 0) //contact zone is declared a failure
				{
					textResults34.Text = "F";
					textResults34.SetTextColor(Color.Red);
				}
				else
				{
					textResults34.Text = "P";
					textResults34.SetTextColor(Color.Green);
				}

				// PASS needs all three views to read P, which happens only when all three counts
				// are 0.
				if ((textResults14.Text == "P") && (textResults25.Text == "P") && (textResults34.Text == "P"))
				{
					textResults1.Text = "PASS";
					
					textResults1.SetTextColor(Color.Green);

                    Animation anim = new AlphaAnimation(0.0f, 1.0f);
					anim.Duration = 500; //You can manage the blinking time with this parameter
                    anim.RepeatCount = 5;

                    textResults1.StartAnimation(anim);

				}
				else
				{
					textResults1.Text = "FAIL";
					
					textResults1.SetTextColor(Color.Red);
					
					Animation anim = new AlphaAnimation(0.0f, 1.0f);
					anim.Duration = 500; //You can manage the blinking time with this parameter
					anim.RepeatCount = 5;
					textResults1.StartAnimation(anim);
					
				}

			}

            catch (Exception e)
			{
				

				// An exception anywhere in the analysis is logged and leaves the views as far as
				// they were set; the method then returns false.
				Console.WriteLine(e.Message);

			}

			return false;	

        }

		
        /// <summary>
        /// Zeroes the light totals and the average; processAnalyzeCommand calls it once per
        /// analysis, before findClad.
        /// </summary>
        private void resetLightDetector()
        {
            imagePixelTotal = 0;
            imagePixelCount = 0;
            maskPixelTotal = 0;
            maskPixelCount = 0;
            pixelAverage = 0;
			
        }

		/// <summary>
		/// Finds the circle with Hough searches on a blurred gray copy and returns its center and
		/// radius, or radius 0 if none is found. Radius ranges depend on the frame width, and
		/// widths other than 640 and 800 use the largest ranges. When a circle is found, the ref
		/// image is replaced by a gray-valued three-channel copy.
		/// </summary>
		private coreCoordStruct findClad(ref Image<Bgr, Byte> srcImage)
		{
			int cladMin, cladMax, coreMin, coreMax;
			if (srcImage.Width == 640) {
				cladMin = 40;
				cladMax = 55;
				coreMin = 55;
				coreMax = 80;

			} else if (srcImage.Width == 800) { //aka 800x600
				cladMin = 50;
				cladMax = 65;
				coreMin = 75;
				coreMax = 95;
			} else { //aka 1600x1200
				cladMin = 90;
				cladMax = 130;
				coreMin = 145;
				coreMax = 165;
			}

			coreCoordStruct newCore = new coreCoordStruct();
			newCore.radius = 0;
			newCore.center.X = 0;
			newCore.center.Y = 0;
			bool foundit = false;
			try
			{
				Image<Gray, Byte> bwImage = srcImage.Convert<Gray, Byte>().SmoothGaussian(7);
				Gray cannyThreshold = new Gray(180);
				Gray cannyThresholdLinking = new Gray(150);

				// Smaller thresholds => more sensitive to actual cladding (but also more sensitive to core).
				int initThreshold = 25;
				int count = 0;
				int[] tempX = new int[15];
				int[] tempY = new int[15];
				float[] tempRadius = new float[15];
				// Iterate to find lowest threshold to correctly find the cladding.  Takes a little longer, but yields better results.
				while (initThreshold > 10)
				{
					// HoughCircles receives the Canny edge threshold, the accumulator threshold,
					// dp (the inverse accumulator resolution) as initThreshold / 10, i.e. 2.5 down
					// to 1.1, a minimum center spacing of 20 and the radius range.
					CircleF[] circles = bwImage.HoughCircles(
						cannyThreshold,
						cannyThresholdLinking,
						initThreshold / 10.0f,
						20, //min distance between circles
						cladMin,
						cladMax //max radius
					)[0]; //Get the circles from the first channel

					// Only the last circle reported for each dp is kept, at index 25 -
					// initThreshold, which runs from 0 to 14 over the 15 passes and so fits the
					// 15-slot arrays.
					foreach (var circle in circles)
					{
						tempRadius[25 - initThreshold] = circle.Radius;
						tempX[25 - initThreshold] = Convert.ToInt32(circle.Center.X);
						tempY[25 - initThreshold] = Convert.ToInt32(circle.Center.Y);
						foundit = true;
					}
					initThreshold--;	//determines threshold for grayscale brightness segmentation during hough circle HOUGH_GRADIENT mode
					count++;
				}
				
				Console.WriteLine("Tried to find cladding 1: " + count + " times. The radius found was: " + newCore.radius);
				if (foundit)
				{
					float rad = 0;
					
					int xTotal = 0;
					
					int circleCount = 0;
					
					int yTotal = 0;
					// Averages the slots with a non-zero radius, dividing at i == 14 after every
					// slot is summed; center coordinates use integer division. E.g. radii 50, 52
					// and 54 with x 400, 402 and 405 give radius 52 and x 402 (1207 / 3), which
					// becomes 403 after the +1 below.
					for (int i = 0; i < tempX.Length; i++) {
						if (tempRadius[i] != 0) {
							xTotal = xTotal + tempX[i];
							yTotal = yTotal + tempY[i];
							rad = rad + tempRadius[i];
							circleCount++;
						}
						if (i == 14)
						{
							newCore.center.X = xTotal / circleCount;
							newCore.center.Y = yTotal / circleCount;
							newCore.radius = rad / circleCount;
						}

					}
					newCore.center.X = newCore.center.X + 1;
					newCore.center.Y = newCore.center.Y + 1;
				}
				// Fallback: searches the larger radius range on a pyramid-blurred copy, blurring
				// again and lowering dp after each try, until a circle appears or 15 tries have
				// run; the last circle of the first successful try is kept.
				if (newCore.radius == 0)
				{
						
					count = 0;
					initThreshold = 25;
					
					bwImage = srcImage.Convert<Gray, Byte>().PyrDown().PyrUp();
					
					
					while ((newCore.radius == 0) && initThreshold > 10)
					{
						CircleF[] circles = bwImage.HoughCircles(
							cannyThreshold,
							cannyThresholdLinking,
							initThreshold / 10.0f,
							20, //min distance between circles
							coreMin,
							coreMax //max radius
						)[0]; //Get the circles from the first channel
						foreach (var circle in circles)
						{
							newCore.radius = circle.Radius;
							newCore.center.X = Convert.ToInt32(circle.Center.X);
							newCore.center.Y = Convert.ToInt32(circle.Center.Y);
	
						}
						bwImage = bwImage.PyrDown().PyrUp();
						initThreshold--;
						count++;
					}
					Console.WriteLine("Tried to find cladding 2: " + count + " times. The radius found was: " + newCore.radius);
				}
				

				
				if (newCore.radius != 0)
				{
					Image<Gray, Byte> grayImage = srcImage.Convert<Gray, Byte>().Copy();

					
					// After this replacement all three channels of each pixel are equal, so pixels
					// with unequal channels, such as the pure green scan marks, can only come from
					// later painting.
					srcImage = grayImage.Convert<Bgr, Byte>();
						
				}

			}
			catch (Exception ex)
			{ 
                Console.WriteLine(ex.Message); 
            }
			return newCore;

		}
		
        /// <summary>
        /// Runs a single Hough search on an image that is already gray, with a radius range of 40
        /// to 55, dp 2 and an accumulator threshold of 120. On success it writes the last circle's
        /// center and truncated radius to the ref arguments and returns true; otherwise it leaves
        /// them unchanged and returns false.
        /// </summary>
        public bool FindBitmapClad(Image<Gray, Byte> srcImageGray , ref int x, ref int y, ref int radius)
        {
			int cladMin, cladMax;
			cladMin = 40;
			cladMax = 55;

			
			coreCoordStruct newCore = new coreCoordStruct();
			newCore.radius = 0;
			newCore.center.X = 0;
			newCore.center.Y = 0;
			
			try
			{				
				
				// Shrinking with PyrDown and enlarging with PyrUp blurs the image before the
				// search.
				srcImageGray = srcImageGray.PyrDown().PyrUp();

				

				Gray cannyThreshold = new Gray(180);
				Gray cannyThresholdLinking = new Gray(120);

				//Iterate to find a fitted circle for the cladding of the fiber
				foreach (var circle in srcImageGray.HoughCircles(
						cannyThreshold,
						cannyThresholdLinking,
						2,
						20, //min distance between circles
						cladMin,
						cladMax //max radius
					)[0]) //Get the circles from the first channel
				{
					newCore.radius = circle.Radius;
					newCore.center.X = Convert.ToInt32(circle.Center.X);
					newCore.center.Y = Convert.ToInt32(circle.Center.Y);
				}


				//Return the found cladding position
				if (newCore.radius != 0)
				{
					x = newCore.center.X;
					y = newCore.center.Y;
					
					radius = (int)newCore.radius;
					return true;
				}
				else
				{
					return false;
				}

			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
				return false;
			}
        }

		/// <summary>
		/// Labels one dark pixel during a raster scan. The pixel takes the label of the first
		/// earlier pixel in the list that lies within one step in x and y, diagonals included; if
		/// there is none, it opens label lastDefect + 1. Pixels with X or Y of 1 or less always
		/// open a new label. After a join, a different label found directly west, or else directly
		/// north-east, is merged into the joined one.
		/// </summary>
		private void addDefectToList(defect theDefect)
		{
			bool foundEligibleDefect = false;
			int defectToChange = 0;
			foreach (var defect in theDefectList)
			{
				if ((theDefect.X > 1) && (theDefect.Y > 1))
				{
					if ((Math.Abs(theDefect.X - defect.X) == 1) || (Math.Abs(theDefect.X - defect.X) == 0))
					{

						if ((Math.Abs(theDefect.Y - defect.Y) == 1) || (Math.Abs(theDefect.Y - defect.Y) == 0))
						{

							if (!foundEligibleDefect)
							{
								theDefect.defectNumber = defect.defectNumber;
								defectsize[theDefect.defectNumber]++;

								// Every path after this Add reaches a return before the foreach
								// advances, which a List enumerator requires once the list has
								// changed.
								theDefectList.Add(theDefect);
								defectToChange = defect.defectNumber;
								foundEligibleDefect = true;
							}
						}
					}
					if (foundEligibleDefect)
					{
						// West and north-east are already-scanned neighbours that can hold a
						// different label when this pixel joins two branches; Find returns a
						// default defect with label 0 when no pixel is there.
						defect defectFoundWest = theDefectList.Find(w => ((w.X == theDefect.X - 1) && (w.Y == theDefect.Y)));



						// E.g. the new pixel (11,6) joined label 3 and (10,6) holds label 7: every
						// label-7 pixel is rewritten to 3, defectsize[3] gains defectsize[7], and
						// defectsize[7] becomes -1 so grading skips it.
						if (defectFoundWest.defectNumber != defectToChange)
						{
							if (defectFoundWest.defectNumber != 0)
							{
								Console.WriteLine("*************************" + " " + defectFoundWest.defectNumber + " ************ " + defectToChange);
								for (int i = 0; i < theDefectList.Count; i++)
								{
									if (theDefectList[i].defectNumber == defectFoundWest.defectNumber)
									{
										defect temp = new defect();
										temp.X = theDefectList[i].X;
										temp.Y = theDefectList[i].Y;
										temp.defectNumber = defectToChange;
										theDefectList[i] = temp;

									}
								}
								defectsize[defectToChange] = defectsize[defectToChange] + defectsize[defectFoundWest.defectNumber];

								defectsize[defectFoundWest.defectNumber] = -1;

								// After a west merge, the north-east neighbour is not checked.
								return;
							}
						}
						
						defect defectFoundNorthEast = theDefectList.Find(x => ((x.X == theDefect.X + 1) && (x.Y == theDefect.Y - 1)));
						
						if (defectFoundNorthEast.defectNumber != defectToChange)
						{
							if (defectFoundNorthEast.defectNumber != 0)
							{
								Console.WriteLine("Found 2 defects! Now Replacing Defect: " + defectFoundNorthEast.defectNumber + " with Defect: " + defectToChange);

								for (int i = 0; i < theDefectList.Count; i++)
								{
									if (theDefectList[i].defectNumber == defectFoundNorthEast.defectNumber)
									{
										defect temp = new defect();
										temp.X = theDefectList[i].X;
										temp.Y = theDefectList[i].Y;
										temp.defectNumber = defectToChange;
										theDefectList[i] = temp;

									}
								}
								defectsize[defectToChange] = defectsize[defectToChange] + defectsize[defectFoundNorthEast.defectNumber];

								defectsize[defectFoundNorthEast.defectNumber] = -1;

							}
	
						}

						return;
					
					}
				}
			}

			// No neighbour matched, so a new label opens.
			lastDefect++;

			theDefect.defectNumber = lastDefect;
			defectsize[theDefect.defectNumber]++;
			
			
			Console.WriteLine("adding defect " + lastDefect.ToString() + " x " + theDefect.X.ToString() +  " y " + theDefect.Y.ToString());

			theDefectList.Add(theDefect);

		}
		
		/// <summary>
		/// Paints a mask the size of the given image: 16 pie sectors of 22.5 degrees filled out to
		/// outerRadius with gray 8, 16 and so on up to 128 for sectors 0 to 15, then a disk of
		/// innerRadius painted 0 so only the ring keeps sector values. Android arcs start at 3
		/// o'clock and sweep clockwise. The ref image is replaced, so the caller's variable holds
		/// the new mask; an innerRadius of 0 leaves a full disk.
		/// </summary>
		private int generateOctantMaskImage(ref Image<Gray, byte> maskImageToGenerate, int coreX, int coreY, double outerRadius, double innerRadius)
        {
			Bitmap old_bmp = Bitmap.CreateBitmap(maskImageToGenerate.Width, maskImageToGenerate.Height, Bitmap.Config.Argb8888);
			Bitmap bmp = Bitmap.CreateScaledBitmap(old_bmp, maskImageToGenerate.Width, maskImageToGenerate.Height, false);

            Canvas canvas = new Canvas(bmp);

            RectF rc;

            int pixvalue = 8;

            rc = new RectF(coreX - (int)outerRadius, coreY - (int)outerRadius, coreX + (int)outerRadius, coreY + (int)outerRadius);


            // With anti-aliasing off, each painted pixel stays at an exact multiple of 8, which
            // getPieChartSection needs in order to recover the sector.
            Paint paint = new Paint()
            {
                AntiAlias = false,
                Color = Color.Argb(255, pixvalue, pixvalue, pixvalue),
                FilterBitmap = false,
                StrokeWidth = 1
            };

            paint.SetStyle(Paint.Style.FillAndStroke);
            for (int i = 0; i < MAX_PIE_SECTIONS; i++)
            {
                paint.Color = Color.Argb(255, pixvalue, pixvalue, pixvalue);
                canvas.DrawArc(rc, 22.5F * i, 22.5F, true, paint);
                pixvalue += 8;
            }

            if (innerRadius > 0.0001F)
            {
                RectF rc2;

                rc2 = new RectF(coreX - (int)innerRadius, coreY - (int)innerRadius, coreX + (int)innerRadius, coreY + (int)innerRadius);
                pixvalue = 0;
                paint.Color = Color.Argb(255, pixvalue, pixvalue, pixvalue);
                canvas.DrawArc(rc2, 0, 360, true, paint);
            }

            canvas.Save();

			try{
            // The mask image is built from the bitmap, and the bitmap is recycled on both the
            // success and the error path.
            maskImageToGenerate = new Image<Gray, byte>(bmp);

			bmp.Recycle();

			}catch(Exception ex){Console.Write(ex.Message); bmp.Recycle();}

			return 0;
        }
		
        /// <summary>
        /// Sums source pixel values per sector wherever the mask is non-zero, then turns each sum
        /// into an integer mean stored under the given zone. E.g. a sector with pixels 30, 31 and
        /// 35 ends with pixelAverage 32 (96 / 3), and a sector with no pixels gets 0. Because it
        /// adds to the existing cells, it expects them to be zero for that zone.
        /// </summary>
        private int averageIntensityWithinOctantMaskImage(
                                    ref Image<Gray, byte> srcImage,
                                    Image<Gray, byte> octantMask,
									int coreX,
									int coreY,
									double outerRadius,
									double innerRadius,
									int zone)
        {
            byte octantMaskValue;
            int pie_value;
            int pixDataValue;
            try
            {
                for (int i = 0; i < octantMask.Width; i++) //column loop
                {
                    for (int j = 0; j < octantMask.Height; j++) //row loop
                    {
                        try
                        {
                            // Data is indexed row first and column second, so j is y and i is x;
                            // the source image must be at least as large as the mask.
                            octantMaskValue = octantMask.Data[j, i, 0];
                            if (octantMaskValue != 0)
                            {
                                pie_value = getPieChartSection(octantMaskValue);
                                if ((octantMaskValue > 0) && (pie_value >= 0) && (pie_value < MAX_PIE_SECTIONS))
                                {
                                    pixDataValue = srcImage.Data[j, i, 0];
                                    octantSignalProcess[zone, pie_value].pixelAverage += pixDataValue;
                                    octantSignalProcess[zone, pie_value].pixelCount += 1;
                                }
                            }
                        }
                        catch (Exception ex) 
                        { 
                            Console.WriteLine(ex.Message); 
                        }
                    }
                }
                //Divide the pixelAverage value by the pixelCount to find the average value of the signal in the sample area.
                for (int i = 0; i < MAX_PIE_SECTIONS; i++)
                {
                    if (octantSignalProcess[zone, i].pixelCount > 0)
                    {
                        octantSignalProcess[zone, i].pixelAverage = octantSignalProcess[zone, i].pixelAverage / octantSignalProcess[zone, i].pixelCount;
                    }
                    else
                    {
                        octantSignalProcess[zone, i].pixelAverage = 0;
                    }

                }
            }
			catch (Exception ex) 
            { 
                Console.Write(ex.Message); 
            }
			
            return 0;
        }
		
        /// <summary>
        /// Maps the mask value 8k to sector k - 1, e.g. 24 gives 2 and 128 gives 15; zero or a
        /// value that is not a multiple of 8 is logged and mapped to sector 0.
        /// </summary>
        private int getPieChartSection(int maskPixel)
        {
            int pieSection = 0;

            if ((maskPixel != 0) && ((maskPixel % 8) == 0))
            {
                pieSection = maskPixel / 8 - 1;
            }
            else
            {
                Console.WriteLine("Ghost of Pie occured! Pixel value =" + maskPixel);
            }

            return pieSection;
        }
		
        /// <summary>
        /// Scans the square that reaches outerRadius plus one pixel around the center, tests only
        /// pixels where the mask is non-zero, and reports those darker than their sector mean by
        /// more than the zone's margin. Each defect is painted green on displayImage and labelled
        /// by addDefectToList. Returns lastDefect, the highest label after the scan.
        /// </summary>
        private int countDefectsWithinCircularMask(
                                    ref Image<Gray, byte> srcImage,
                                    ref Image<Bgr, byte> displayImage, 
                                    Image<Gray, byte> octantMask,
									int coreX,
									int coreY,
									double outerRadius, 
                                    int zone,
                                    int maxDefects)
        {
            //Initialize pretty picture of dark spots
            
			Image<Gray, byte> defectsImage = new Image<Gray, byte>(srcImage.Width, srcImage.Height);
            
			defectsImage.SetZero();
            
			Bgr defectColor = new Bgr(0, 255, 0);
            
			// Labels index defectsize directly, so it is grown to hold maxDefects labels; the
			// sizes already counted, such as the first contact ring's, are kept.
			if (defectsize.Length <= maxDefects)
				Array.Resize(ref defectsize, maxDefects + 1);
            
			int octantMaskValue = 0;
            
			int pieValue = 0;
            
			int threshold = 0;
			
			// E.g. with a sector mean of 120 and a margin of 15, a pixel of 104 is a defect (119 <
			// 120) but one of 105 is not; zone 0 needs a margin of 45 instead.
			if(zone == CORE_ZONE) threshold = 45;
			else if(zone == CLADDING_ZONE) threshold = CONTACT_ZONE_THRESHOLD;
			else threshold = CONTACT_ZONE_THRESHOLD;
			
			try
			{
				// Pixels are tested only for 60 seconds after the scan starts. Pixels reached
				// after that are passed over without being marked.
				DateTime time = DateTime.Now.AddSeconds(60);
				defectsImage = srcImage.Convert<Gray, byte>();

                // Rows run top to bottom and columns left to right, the order that
                // addDefectToList's west and north-east merge checks are built around; the
                // per-pixel try keeps one out-of-range coordinate from ending the scan.
                for (int j = (int)(coreY - outerRadius - 1); j < (int)(coreY + outerRadius + 1); j++)
                {
                    for (int i = (int)(coreX - outerRadius - 1); i < (int)(coreX + outerRadius + 1); i++)
                    {
                        try
                        {
                            if(time > DateTime.Now){
								                
                                octantMaskValue = octantMask.Data[j, i, 0];

                                if (octantMaskValue > 0)
                                {
                                    pieValue = getPieChartSection(octantMaskValue);
									
                                    // pieValue selects this zone's sector mean, so
                                    // averageIntensityWithinOctantMaskImage must already have run
                                    // with the same zone and mask.
                                    if (((defectsImage.Data[j, i, 0]) + threshold) < octantSignalProcess[zone, pieValue].pixelAverage)
                                    {
                                        displayImage[j, i] = defectColor;  //spot the defect with a bright green dot!
										
                                        defect d;
                                        d.X = i;
                                        d.Y = j;
                                        // Label 0 marks the pixel as unassigned until
                                        // addDefectToList gives it one.
                                        d.defectNumber = 0;
                                        addDefectToList(d);
                                    }
                                }
							}
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.Message);
                        }
                    }
                }
            }
			catch (Exception ex) 
            { 
                Console.Write(ex.Message); 
            }
			
            return lastDefect;

        }
		
		//Corrects the circle center and radius reported by the hough circle search
		//when there is a significant illumination in the center of the image
		
        private coreCoordStruct checkReportedCenter(MIplImage image, coreCoordStruct capture, int polish)
        {
			
			if(capture.center.X == 0 || capture.center.Y == 0) return capture;
		
			double origRadius = capture.radius;
			
			Point centerStart = new Point();
				
			centerStart.X = capture.center.X;
			
			centerStart.Y = capture.center.Y;
			
			///Copy Image to a new memory region
			MIplImage imageToUse = new MIplImage();
			imageToUse.ImageSize = image.ImageSize;
			imageToUse.Depth = IplDepth.IplDepth_8U;
			imageToUse.NChannels = image.NChannels;

			CvInvoke.cvCopy(image.ImageData, imageToUse.ImageData, IntPtr.Zero);
			
			IntPtr start = IntPtr.Zero;
			IntPtr end = IntPtr.Zero;
			
			int pixelCounter = 0;
			
			int pixelCounter2 = 0;
			
			int rad = 0;
			
			byte threshold = 0;
			
			try
			{
				
			//Average the pixel values along the horizontal center of the image to find a threshold.
				
				start = imageToUse.ImageData;
				
				// Offset of the byte 100 positions before the center, counted from the image start
				// as Width * Y + X - 100; a negative offset is clamped to the start.
				end = start + (imageToUse.Width * centerStart.Y + (centerStart.X - 100));
				
				if (end.ToInt64() < start.ToInt64()) {
					end = start;
				}

				int value = 0;

				int num = 0;
				
				for (int i = 0; i < 200; i++)
				{
					
					
					
					byte pixelValue = System.Runtime.InteropServices.Marshal.ReadByte(end);
					
					Console.WriteLine("-- " + pixelValue);
					
					// With i running from 0 to 199, polish values other than 2 average the first
					// 185 samples and polish 2 the first 155; the rest stay out of the mean.
					if((polish != 2 && i < 185) || i > 215)
					{
						value = value + pixelValue;
						num++;
					}
					else if(i < 155 || i > 245)
					{
						value = value + pixelValue;
						num++;
					}
						
					end = end + 1;

				}

				if(num > 0)
					threshold = Convert.ToByte(value/num);
				
				int numToCheck = 0;
				
				if(threshold < 100) numToCheck = 100;
				else if(threshold < 120) numToCheck = 120;
				else if(threshold < 150) numToCheck = 150;
				else if(threshold < 170) numToCheck = 170;
				else numToCheck = 200;
				
				Console.WriteLine("numToCheck = "+numToCheck);
				
				// Starting at numToCheck and stepping down by 10, adds the first step that keeps
				// threshold + step under 250. E.g. threshold 90 adds 100 to give 190, while
				// threshold 160 tries 170, 160 and so on and adds 80 to give 240.
				for(int i = numToCheck; i <= numToCheck; i-=10)
				{
					if((threshold + i) < 250)
					{
						threshold+=(byte)i;
						break;
					}	
				}
				
				MIplImage colorCopy = new MIplImage();
				colorCopy.ImageSize = image.ImageSize;
				colorCopy.Depth = IplDepth.IplDepth_8U;
				colorCopy.NChannels = image.NChannels;
				
				Point center = new Point(capture.center.X, capture.center.Y);

				//Number of pixels below the threshold on each side of the center, one entry per 10 degrees
				int[] pixels_below_thresh = new int[36];
				
				int[] pixels_below_thresh2 = new int[36];
				
				int centercounter = 0;
				
				//Count the pixels on both sides of the center
				//with values less than the threshold.
				for (int angle = 0; angle < 360; angle += 10)
				{
					start = colorCopy.ImageData;
					// Counts the below-threshold bytes among the 200 to the right of the center
					// offset; the next loop counts the 200 to the left.
					end = start + (imageToUse.Width * centerStart.Y + centerStart.X);
					
					for (int i = 0; i < 200; i++)
					{

						if (System.Runtime.InteropServices.Marshal.ReadByte(end) < threshold)
						{
							pixelCounter2++;
						}						
						end = end + 1;					
					}
					
					pixels_below_thresh[centercounter] = pixelCounter2;
					
					pixelCounter2 = 0;
					
					start = colorCopy.ImageData;
					end = start + (imageToUse.Width * centerStart.Y + centerStart.X);
					
					for (int i = 0; i < 200; i++)
					{

						if (System.Runtime.InteropServices.Marshal.ReadByte(end) < threshold)
						{
							pixelCounter++;
						}
						
						end = end - 1;
					

						
					}
					
					pixels_below_thresh2[centercounter++] = pixelCounter;
					
					pixelCounter = 0;
					
					
					
				}

				// errthresh and errnew only drive console warnings, which start from the fifth
				// entry with more than 200 dark bytes on a side or with a side difference over 25.
				int errthresh = 0;

				int errnew = 0;

				int errmax = 200;

				
				for (int i = 0; i < 36; i++)
				{
					if(pixels_below_thresh[i] > errmax || pixels_below_thresh2[i] > errmax)
					{
						if(errnew++ > 3)
						{
							Console.WriteLine("THE IMAGE IS VERY DIRTY");
						}
					}
					
					if (pixels_below_thresh[i] == 0 || pixels_below_thresh2[i] == 0) {
						Console.WriteLine("SOMETHING BAD HAPPENED!");
						
					}
					
					if(Math.Abs((pixels_below_thresh[i] - pixels_below_thresh2[i])) > 25)
					{
						
						if(errthresh++ > 3)
						{
								Console.WriteLine("THERE IS A BIG DIFFERENCE!!!!");
						}
											
					}

					Console.WriteLine(pixels_below_thresh2[i] + " " + pixels_below_thresh[i]);
				}
				
				
				
				//center The Radius!! Determine search radius change
				int max1 = pixels_below_thresh.Max();
				int min1 = pixels_below_thresh.Min();
				
				int yadjust = 0;
				int xadjust = 0;
				
				//Adjust on averages of 3 instead of on a per point basis
				int horizondiff_avgpoint11 = (pixels_below_thresh[35] + pixels_below_thresh[0] + pixels_below_thresh[1])/3;
				int horizondiff_avgpoint12 = (pixels_below_thresh[9] + pixels_below_thresh[10] + pixels_below_thresh[11])/3;
				int horizondiff_avgpoint21 = (pixels_below_thresh2[35] + pixels_below_thresh2[0] + pixels_below_thresh2[1])/3;
				int horizondiff_avgpoint22 = (pixels_below_thresh2[9] + pixels_below_thresh2[10] + pixels_below_thresh2[11])/3;
				
				yadjust = (horizondiff_avgpoint12 - horizondiff_avgpoint22)/2;
				xadjust = (horizondiff_avgpoint11 - horizondiff_avgpoint21)/2;
				
				// After sorting, the largest count from each side is summed, and half the sum
				// (integer division) becomes the radius only from 110 to 121, e.g. 118 + 112 = 230
				// gives 115; otherwise the Hough radius is kept.
				System.Array.Sort(pixels_below_thresh);
				System.Array.Sort(pixels_below_thresh2);
				
				rad = pixels_below_thresh[35] + pixels_below_thresh2[35];
				
				if(rad/2 > 121 || rad/2 < 110)
				{
					capture.radius = (float)origRadius;
				}
				else
				{
					capture.radius = rad/2;
				
					Console.WriteLine("\nRadius Adjustment New Radius: "+capture.radius);
				}
				
				// A shift larger than 10 in either direction is dropped, and that axis keeps the
				// Hough center.
				if (System.Math.Abs(xadjust) <= 10) {
					capture.center.X = centerStart.X + xadjust;
					
					Console.WriteLine("X-Axis Adjustment: "+xadjust);
				}
				else
				{
					capture.center.X = centerStart.X;
				}
				
				if (System.Math.Abs(yadjust) <= 10) {
					capture.center.Y = centerStart.Y + yadjust;
					
					Console.WriteLine("Y-Axis Adjustment: "+yadjust);
				}
				else
				{
					capture.center.Y = centerStart.Y;
				}

			}catch(Exception ex){}
			
			Console.WriteLine("\nHough radius/Center: " + (int)origRadius + "/"+ centerStart+ " New Radius/Center " + (int)capture.radius + "/" + capture.center + " Threshold Used to re-center: " + threshold);
		
			
			
			return capture;
		}
    }
}

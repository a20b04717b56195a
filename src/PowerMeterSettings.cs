/*
 * Sets a power meter's wavelength over USB. OnCreate opens the device passed in the "device"
 * extra, claims its first interface and reads one frame into bytes64. Each wavelength button
 * writes that frame back through the write endpoint with a new code and returns a result carrying
 * the "UPM" flag. The connection, interface and endpoints sit in public static fields, so every
 * instance shares them with any code that reads them.
 */
using System;
using Android.App;
using Android.Widget;
using Android.OS;
using Android.Hardware.Usb;
using Java.Nio;
using Android.Content;

namespace DORREZO
{
	[Activity (Label = "Power Meter Settings")]			
	public class PowerMeterSettings : Activity
	{
		/// <summary>
		/// Allocated once for the class. If the read in OnCreate fails, the buttons send whatever
		/// frame an earlier visit left in the buffer.
		/// </summary>
		public static ByteBuffer bytes64 = ByteBuffer.Allocate (64);
		public static UsbDeviceConnection connection;
		public static UsbEndpoint endpoint;
		public static UsbEndpoint endpointwrite;
		public static UsbInterface intf;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			SetContentView (Resource.Layout.UPMSettings);
			try{
				UsbManager usbManager = (UsbManager)this.GetSystemService (Context.UsbService);
				UsbDevice device = (UsbDevice)this.Intent.GetParcelableExtra("device");
				connection = usbManager.OpenDevice (device);

				// Interface 0 is used, with endpoint 0 for reads and endpoint 1 for writes.
				intf = device.GetInterface (0);
				endpoint = intf.GetEndpoint(0);
				endpointwrite = intf.GetEndpoint(1);

				bool force = true;
				// Passing force as true makes Android detach any kernel driver bound to the
				// interface so that this app can claim it.
				bool forceset = connection.ClaimInterface (intf, force);
				if (connection != null && forceset == true) {
					// Reads one frame first, so bytes64 holds a full frame. The buttons send it
					// back with only byte 3 changed.
					try{
						UsbRequest Request = new UsbRequest();
						Request.Initialize(connection, endpoint);
						// Queue fills bytes64 asynchronously, and RequestWait blocks the UI thread
						// until some request on the connection completes.
						Request.Queue(bytes64, 64);	
						connection.RequestWait();
					}
					catch(Exception){
						Toast.MakeText(this, "Error occured reading device", ToastLength.Short).Show();
					}
				}
			}catch(Exception){
				Toast.MakeText(this, "Error Occured loading settings", ToastLength.Short).Show();
			}

			// Codes 0 to 3 map to 850, 1310, 1490 and 1550. The activity closes only if the write
			// completes, and otherwise stays open with the interface still claimed. With no
			// connection opened, they do nothing.
			FindViewById<Button> (Resource.Id.set850).Click+= (object sender, EventArgs e) => {
				// The code is written into the shared buffer before the null check, so the buffer
				// changes even when no connection exists.
				sbyte newvaluesbyte = 0;
				bytes64.Put(3, newvaluesbyte);
				if (connection == null)
					return;
				UsbRequest Request1 = new UsbRequest();
				Request1.Initialize(connection, endpointwrite);
				Request1.Queue(bytes64, 64);	
				// RequestWait returns whichever request finished. The change counts as done only
				// when that request is this write.
				if(connection.RequestWait() == Request1){
					Toast.MakeText(this, "Changed Wavelength to 850", ToastLength.Short).Show();
					connection.ReleaseInterface(intf);
					var intent = new Intent ();
					intent.PutExtra ("UPM", true);
					SetResult (Result.Ok, intent);
					Finish ();
				}
			};
			FindViewById<Button> (Resource.Id.set1310).Click+= (object sender, EventArgs e) => {
				sbyte newvaluesbyte = 1;
				bytes64.Put(3, newvaluesbyte);
				if (connection == null)
					return;
				UsbRequest Request1 = new UsbRequest();
				Request1.Initialize(connection, endpointwrite);
				Request1.Queue(bytes64, 64);	
				if(connection.RequestWait() == Request1){
					Toast.MakeText(this, "Changed Wavelength to 1310", ToastLength.Short).Show();
					connection.ReleaseInterface(intf);
					var intent = new Intent ();
					intent.PutExtra ("UPM", true);
					SetResult (Result.Ok, intent);
					Finish ();
				}
			};
			FindViewById<Button> (Resource.Id.set1490).Click+= (object sender, EventArgs e) => {
				sbyte newvaluesbyte = 2;
				bytes64.Put(3, newvaluesbyte);
				if (connection == null)
					return;
				UsbRequest Request1 = new UsbRequest();
				Request1.Initialize(connection, endpointwrite);
				Request1.Queue(bytes64, 64);	
				if(connection.RequestWait() == Request1){
					Toast.MakeText(this, "Changed Wavelength to 1490", ToastLength.Short).Show();
					connection.ReleaseInterface(intf);
					var intent = new Intent ();
					intent.PutExtra ("UPM", true);
					SetResult (Result.Ok, intent);
					Finish ();
				}
			};

			FindViewById<Button> (Resource.Id.set1550).Click+= (object sender, EventArgs e) => {
				sbyte newvaluesbyte = 3;
				bytes64.Put(3, newvaluesbyte);
				if (connection == null)
					return;
				UsbRequest Request1 = new UsbRequest();
				Request1.Initialize(connection, endpointwrite);
				Request1.Queue(bytes64, 64);	
				if(connection.RequestWait() == Request1){
					Toast.MakeText(this, "Changed Wavelength to 1550", ToastLength.Short).Show();
					connection.ReleaseInterface(intf);
					var intent = new Intent ();
					intent.PutExtra ("UPM", true);
					SetResult (Result.Ok, intent);
					Finish ();
				}
			};

			// Cancel returns the same Ok result with the "UPM" flag as a successful change, so the
			// caller cannot tell the two apart from the result.
			FindViewById<Button> (Resource.Id.cancelsettings).Click+= (object sender, EventArgs e) => {
				connection?.ReleaseInterface(intf);
				var intent = new Intent ();
				intent.PutExtra ("UPM", true);
				SetResult (Result.Ok, intent);
				Finish ();
			};
		}

		// The screen's own connection is closed, which also lets go of the interface if no button
		// released it.
		protected override void OnDestroy ()
		{
			base.OnDestroy ();
			if (connection != null)
				connection.Close ();
		}
	}
}

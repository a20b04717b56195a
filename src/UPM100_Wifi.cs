/*
 * Reads a power meter frame by frame, over Wi-Fi in UPM100_Wifi and over USB in UPM100, and shows
 * averaged readings on a TextView. Each 64-byte frame carries a wavelength code in byte 3 (0 to 3
 * stand for 850, 1310, 1490 and 1550) and six ASCII characters in bytes 5 to 10. Ten numeric
 * readings are summed and shown as their mean. In dB mode, a stored dBm reference minus that mean
 * is shown instead. getPMReading loops until execute is cleared or the link fails, and posts text
 * through RunOnUiThread. A wavelength change is sent by overwriting byte 3 of a frame buffer and
 * writing the buffer out.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Android.Widget;
using Android.OS;
using Android.Hardware.Usb;
using Android.Content;
using Android.App;
using System.Text;
using Java.Nio;
using System.Collections.Generic;
using System.Threading;
using System.Globalization;

namespace DORREZO
{
	public partial class UPM100_Wifi : Activity
	{
		public int UPMreadingcount;
		public double UPMreadingtotal;
		public int wavelengthint;
		public double UPMreference;
		/// <summary>
		/// Holds the unit label shown after a reading and also picks the mode: "dB" turns on
		/// reference subtraction.
		/// </summary>
		public string isdbm = "dBm";
		public bool execute = true;
		public int wavelength;
		/// <summary>
		/// socket receives frames and socketwave carries wavelength commands. When the link drops,
		/// both are set to null together, which makes the next getPMReading connect again.
		/// </summary>
		public Socket socket;
		public Socket socketwave;
		/// <summary>
		/// One buffer serves both for receiving and for sending, so a wavelength command is the
		/// last received frame with byte 3 replaced.
		/// </summary>
		public byte[] buffer = new byte[64];
		/// <summary>
		/// 10 means no frame has been read yet; it lies outside the codes 0 to 3.
		/// </summary>
		public int CurrentWavelength = 10;
		/// <summary>
		/// Holds one reference per wavelength code, indexed by CurrentWavelength; 0 means none is
		/// set.
		/// </summary>
		private References[] ReferenceValues = new References[4];
		public string WavelengthString;
		public bool ThrowAwayReadings;
		public int IntegrityCheck;
		public TextView UPMReadingLabel;

		private struct References
		{
			public double ReferenceValue;
		}
		/// <summary>
		/// Blocks on Receive until execute is cleared or the link fails. The label is kept in
		/// UPMReadingLabel so that setWavelength can show "No UPM" on it.
		/// </summary>
		public void getPMReading(TextView UPMReading){
			UPMReadingLabel = UPMReading;
			try{
				if(socket == null){
					ConnectToUPM2();
					execute = true;
				}
				else if(socket.Connected == true) {
					execute = true;
				}
				else{
					ConnecttoUPM("test");
					Console.WriteLine ("Had to reinitialize socket");
				}

			}
			catch(Exception){
				Console.WriteLine ("Cannot Connect to UPM");
				return;
			}
			while(execute == true){   

				if (socket.IsBound == true) {
					try{ 
						int received = socket.Receive(buffer);
						Console.WriteLine ("Bytes Read:" + received.ToString ());
						// Zero bytes means the meter closed the connection, so both sockets are
						// dropped and the loop ends.
						if (received == 0) {
							RunOnUiThread(() => UPMReading.Text = "No UPM"); 
							socket?.Close();
							socketwave?.Close();
							socket = null;
							socketwave = null;
							break;
						}
						if (received == 64 && ThrowAwayReadings == false) {
							Object byte6 = buffer.GetValue (5);
							Object byte7 = buffer.GetValue (6);
							Object byte8 = buffer.GetValue (7);
							Object byte9 = buffer.GetValue (8);
							Object byte10 = buffer.GetValue (9);
							Object byte11 = buffer.GetValue (10);
							Object wavelength = buffer.GetValue(3);
							wavelengthint = Convert.ToInt32 (wavelength);

							if (wavelengthint != CurrentWavelength) {

								// The first frame adopts the meter's code when it is 0 to 3,
								// without sending anything back.
								if (CurrentWavelength == 10 && wavelengthint >= 0 && wavelengthint <= 3) {
									CurrentWavelength = wavelengthint;
									if (CurrentWavelength == 0) {
										WavelengthString = " λ 850";
									} else if (CurrentWavelength == 1) {
										WavelengthString = " λ 1310";
									} else if (CurrentWavelength == 2) {
										WavelengthString = " λ 1490";
									} else if (CurrentWavelength == 3) {
										WavelengthString = " λ 1550";
									}
								} else if (wavelengthint == 0) {
									CurrentWavelength = 0;
									WavelengthString = " λ 850";
								} else if (wavelengthint == 1) {
									CurrentWavelength = 1;
									WavelengthString = " λ 1310";
								} else if (wavelengthint == 2) {
									CurrentWavelength = 2;
									WavelengthString = " λ 1490";
								} else if (wavelengthint == 3) {
									CurrentWavelength = 3;
									WavelengthString = " λ 1550";
								} else {
									// After the first frame, any code from 0 to 3 is simply
									// adopted. An unknown code sends code 0 back and assumes 850
									// without waiting for the meter to confirm.
									setWavelength (0);
									CurrentWavelength = 0;
									WavelengthString = " λ 850";
								}
							}

							// Bytes 5 to 10 become the reading text, such as "-12.34".
							char[] values = { Convert.ToChar (byte6), Convert.ToChar (byte7), Convert.ToChar (byte8), Convert.ToChar (byte9), Convert.ToChar (byte10), Convert.ToChar (byte11) };
							String upmreading = new String (values);
							Console.WriteLine (received + "   ||   " + upmreading);

							if (upmreading.Contains ("--.--")) {
								RunOnUiThread (() => UPMReading.Text = upmreading + WavelengthString);
							} else {
								// Parsed with the invariant culture, so the dot is the decimal
								// separator whatever the device's locale. Text that is not a
								// number throws into the catch below, which drops the link.
								double value = Convert.ToDouble (upmreading, CultureInfo.InvariantCulture);
								// The first ten numeric frames are summed, and the eleventh
								// triggers the average without being added to it. Example: ten
								// readings summing to -123.4 give -12.34 dBm. In dB mode with a
								// reference of -10.00, the display shows -10.00 - (-12.34) = 2.34.
								if (UPMreadingcount >= 0 && UPMreadingcount < 10) {
									UPMreadingtotal = value + UPMreadingtotal;
									UPMreadingcount++;
								} else if (UPMreadingcount == 10) {
									UPMreadingcount = 0;
									UPMreadingtotal = UPMreadingtotal / 10;
									UPMreadingtotal = Math.Round (UPMreadingtotal, 2);
									// Only the reference for the wavelength now reported applies,
									// so a reference set at another wavelength is ignored.
									if (ReferenceValues [CurrentWavelength].ReferenceValue != 0 && isdbm == "dB") {
										UPMreadingtotal = ReferenceValues [CurrentWavelength].ReferenceValue - UPMreadingtotal;
										UPMreadingtotal = Math.Round (UPMreadingtotal, 2);
									}							
									Console.WriteLine ("****************READING*********** " + UPMreadingtotal);
									String readingtodisplay = UPMreadingtotal.ToString ();

									RunOnUiThread (() => UPMReading.Text = readingtodisplay + isdbm + WavelengthString);

									UPMreadingtotal = 0;
								}
							}
						} else {
							Console.WriteLine ("It Happened, Ignoring Readings...");
							// A short read splits a frame across receives, so readings stop and
							// the short byte counts add up. Example: reads of 40 and then 24 bytes
							// bring IntegrityCheck to 64, and readings resume with the next frame.
							// A full 64-byte read that arrives while frames are being skipped is
							// dropped without being counted.
							if (received < 64) {
								ThrowAwayReadings = true;
								IntegrityCheck = IntegrityCheck + received;
							}
							if (IntegrityCheck % 64 == 0) {
								ThrowAwayReadings = false;
								Console.WriteLine ("All missing bytes received. Starting Readings Again");
							}
						}
					}
					catch(Exception){
						RunOnUiThread(() => UPMReading.Text = "No UPM"); 
						socket?.Close();
						socketwave?.Close();
						socket = null;
						socketwave = null;
						execute = false;
					}
				}
			}
		}

		public void setreference(TextView UPMreading){

			if (UPMreading.Text != "" && UPMreading.Text != "No UPM" && UPMreading.Text != "--.--") {
				if (UPMreading.Text.Contains ("dBm")) {

					String detect = UPMreading.Text;
					int indexof = detect.IndexOf ("d");
					detect = detect.Substring (0, indexof);
					UPMreference = Convert.ToDouble (detect);
					ReferenceValues [CurrentWavelength].ReferenceValue = UPMreference;
					isdbm = "dB";
				} else if (UPMreading.Text.Contains ("dB")) {
					RunOnUiThread (() => Toast.MakeText (Android.App.Application.Context, "Cannot Set Reference in dB mode", ToastLength.Short).Show ());
				} else {			
					RunOnUiThread (() => Toast.MakeText (Android.App.Application.Context, "No UPM Connected", ToastLength.Short).Show ());

				}
			}
		}

		/// <summary>
		/// Sends the next code, with 3 wrapping to 0. CurrentWavelength changes only when a later
		/// frame reports the new code.
		/// </summary>
		public void changeWavelength(){
			if (CurrentWavelength >= 3) {
				setWavelength (0);
			} else {
				setWavelength (CurrentWavelength + 1);
			}		
		}

		/// <summary>
		/// Sends all 64 bytes over socketwave. A failure drops both sockets and stops the loop, the
		/// same way a read failure does.
		/// </summary>
		public void setWavelength(int newvalue){
			try{
				buffer [3] = (byte)newvalue;
				socketwave.Send(buffer);
			}
			catch(Exception){
				RunOnUiThread(() => UPMReadingLabel.Text = "No UPM"); 
				socket?.Close();
				socketwave?.Close();
				socket = null;
				socketwave = null;
				execute = false;
				Console.WriteLine ("Error occured while changing wavelength");
			}
		}

		/// <summary>
		/// In dB mode with no reference for the current wavelength, the display shows the plain dBm
		/// mean with a "dB" label.
		/// </summary>
		public void dbordbm(){
			if (isdbm == "dBm") {
				isdbm = "dB";
			} else {
				isdbm = "dBm";
			}
		}

		/// <summary>
		/// Starts both connections at once, each to the host in DORREZO_WIFI_HOST if that is set,
		/// and waits up to 3 seconds for each. It returns whether both waits finished in time.
		/// </summary>
		bool ConnectToUPM2(){
			socket = new Socket (AddressFamily.InterNetwork, SocketType.Stream,
				ProtocolType.Tcp);  
			socketwave = new Socket (AddressFamily.InterNetwork, SocketType.Stream,
				ProtocolType.Tcp);
			IAsyncResult conn = socket.BeginConnect (IPAddress.Parse(System.Environment.GetEnvironmentVariable("DORREZO_WIFI_HOST") ?? "10.10.0.1"), 5000, null, null);
			IAsyncResult waveconn = socketwave.BeginConnect (IPAddress.Parse(System.Environment.GetEnvironmentVariable("DORREZO_WIFI_HOST") ?? "10.10.0.1"), 5001, null, null);
			bool success = conn.AsyncWaitHandle.WaitOne(3000, true);
			bool successwave = waveconn.AsyncWaitHandle.WaitOne(3000, true);
			if(success && successwave){
				return true;
			}
			return false;
		}

		delegate object Worker (string arg);

		/// <summary>
		/// Connects both sockets with blocking calls to the same host as ConnectToUPM2 and returns
		/// arg unchanged. Its shape matches Worker and the work parameter of
		/// Helpers.RunWithTimeout.
		/// </summary>
		private object ConnectSockets(string arg){
			socket = new Socket (AddressFamily.InterNetwork, SocketType.Stream,
				ProtocolType.Tcp);  
			socketwave = new Socket (AddressFamily.InterNetwork, SocketType.Stream,
				ProtocolType.Tcp);
			socket.Connect (IPAddress.Parse(System.Environment.GetEnvironmentVariable("DORREZO_WIFI_HOST") ?? "10.10.0.1"), 5000);
			socketwave.Connect (IPAddress.Parse(System.Environment.GetEnvironmentVariable("DORREZO_WIFI_HOST") ?? "10.10.0.1"), 5001);
			return arg;

		}

		/// <summary>
		/// The loop checks execute only between receives, so a Receive that is blocked must return
		/// before reading stops.
		/// </summary>
		public void KillUPM(){
			execute = false;
		}
	}



	public class UPM100 : DORREZOActivity
	{
		public int UPMreadingcount;
		public double UPMreadingtotal;
		public double UPMreference;
		public int wavelengthint;
		/// <summary>
		/// Static, so every instance shares it, and setWavelength sends the last frame read with
		/// byte 3 replaced.
		/// </summary>
		public static ByteBuffer bytes64 = ByteBuffer.Allocate (64);
		public string isdbm = "dBm";
		public int CurrentWavelength = 10; // initializing it to an weird value
		public bool execute = true;
		public string WavelengthString;

		/// <summary>
		/// Each pass queues a new 64-byte read into bytes64 and waits for it. If a different
		/// request completes, the loop sleeps one second and tries again.
		/// </summary>
		public void getPMReading(UsbDeviceConnection connection, UsbEndpoint endpoint, TextView UPMreading){

			execute = true;
			while(execute == true){   
				try{
					UsbRequest Request = new UsbRequest();
					Request.Initialize(connection, endpoint);
					Request.Queue(bytes64, 64);	
					if (connection.RequestWait() == Request) {
						sbyte[] result = {bytes64.Get(5), bytes64.Get(6), bytes64.Get(7), bytes64.Get(8), bytes64.Get(9), bytes64.Get(10)};
						sbyte wavelength = bytes64.Get(3);

						wavelengthint = Convert.ToInt32(wavelength); 
						if(wavelengthint != CurrentWavelength){
							// if its the first reading CurrentWavelength will be 10 (weird value) and that should be changed to the UPM's current Value
							if(CurrentWavelength == 10) {
								CurrentWavelength = wavelengthint;
								if(CurrentWavelength == 0){
									WavelengthString = " λ 850";
								} else if(CurrentWavelength == 1){
									WavelengthString = " λ 1310";
								} else if(CurrentWavelength == 2){
									WavelengthString = " λ 1490";
								} else if(CurrentWavelength == 3){
									WavelengthString = " λ 1550";
								}
							} else if(wavelengthint == 0){
								// After the first frame, a changed code makes the app send the
								// next code in the cycle 850, 1310, 1490, 1550; an unknown code
								// sends 850.
								setWavelength(1,endpointwrite);
								CurrentWavelength = 1;
								WavelengthString = " λ 1310";
							} else if(wavelengthint == 1){
								setWavelength(2,endpointwrite);
								CurrentWavelength = 2;
								WavelengthString = " λ 1490";
							} else if(wavelengthint == 2){
								setWavelength(3,endpointwrite);
								CurrentWavelength = 3;
								WavelengthString = " λ 1550";
							} else if(wavelengthint == 3){
								setWavelength(0,endpointwrite);
								CurrentWavelength = 0;
								WavelengthString = " λ 850";
							} else {
								setWavelength(0,endpointwrite);
								CurrentWavelength = 0;
								WavelengthString = " λ 850";
							}
						}

						byte[] toByte = Array.ConvertAll (result, (a) => (byte)a);
						String value = Encoding.ASCII.GetString (toByte);

						// Only text containing a digit from 1 to 9 is parsed and averaged.
						// Anything else, such as dashes or all zeros, is shown as it is.
						if (value.Contains ("1") || value.Contains ("2") || value.Contains ("3") ||
							value.Contains ("4") || value.Contains ("5") || value.Contains ("6") ||
							value.Contains ("7") || value.Contains ("8") || value.Contains ("9")) {
							double dbDouble = Convert.ToDouble (value, CultureInfo.InvariantCulture);
							if (UPMreadingcount >= 0 && UPMreadingcount < 10) {
								UPMreadingtotal = dbDouble + UPMreadingtotal;
								UPMreadingcount++;
							} else if (UPMreadingcount == 10) {
								UPMreadingcount = 0;
								UPMreadingtotal = UPMreadingtotal / 10;
								UPMreadingtotal = Math.Round (UPMreadingtotal, 2);
								if (UPMreference != 0 && isdbm == "dB") {
									UPMreadingtotal = UPMreference - UPMreadingtotal;
									UPMreadingtotal = Math.Round (UPMreadingtotal, 2);
								}
								double finaldBReading = UPMreadingtotal;
								RunOnUiThread (() => UPMreading.Text = finaldBReading + isdbm + " " + WavelengthString);
								UPMreadingtotal = 0;
							} else {
								Console.WriteLine ("Error Occured reading device");
							}
						} else {
							RunOnUiThread (() => UPMreading.Text = value);
						}
					} else {
						System.Threading.Thread.Sleep (1000);
						threadsleeping = true;
					}
					Request.Close();
				} catch (Exception) {
					Console.WriteLine ("Error Occured reading device");
					DORREZO.DORREZOActivity.UPMconnected = false;
					DORREZO.DORREZOActivity.alreadyconnected = false;
					execute = false;
				}
				// Checked after every pass, so clearing UPMconnected ends the loop with "No UPM"
				// shown.
				if (DORREZO.DORREZOActivity.UPMconnected == false) {
					RunOnUiThread (() => UPMreading.Text = "No UPM");
					execute = false;
				}
			}
		}

		/// <summary>
		/// Convert.ToSByte throws for values outside -128 to 127, and the catch only logs that. The
		/// write goes out through DORREZOActivity.connection.
		/// </summary>
		public void setWavelength(int newvalue, UsbEndpoint EndpointWrite){
			try{
				sbyte newvaluesbyte = Convert.ToSByte (newvalue); // UPM only accepts 0 = 850 1 = 1310 2 = 1490 3 = 1550
				bytes64.Put(3, newvaluesbyte);
				UsbRequest Request1 = new UsbRequest();
				Request1.Initialize(DORREZOActivity.connection, EndpointWrite);
				Request1.Queue(bytes64, 64);	
				if(DORREZOActivity.connection.RequestWait() == Request1){
					Console.WriteLine("Wavelength change request sent");
				}
				Request1.Close();
			}
			catch(Exception){
				Console.WriteLine ("Error occured while changing wavelength");
			}
		}

		/// <summary>
		/// Only advances the stored code, with 3 wrapping to 0; nothing is sent to the meter.
		/// </summary>
		public void changeWavelength(){
			if (CurrentWavelength >= 3) {
				CurrentWavelength = 0;
			} else {
				CurrentWavelength++;
			}		
		}

		/// <summary>
		/// Reads DORREZOActivity.UPMreading instead of its parameter. It keeps the number before
		/// "dBm" as one reference for every wavelength; for example, "-12.34dBm" gives -12.34. A
		/// label in dB is ignored.
		/// </summary>
		public void setreference(TextView UPMReading){
			if (DORREZOActivity.UPMreading.Text != "" && DORREZOActivity.UPMreading.Text != "No UPM" && DORREZOActivity.UPMreading.Text != "--.--") {
				if (DORREZOActivity.UPMreading.Text.Contains ("dBm")) {

					string detect = DORREZOActivity.UPMreading.Text;
					detect = detect.Substring (0, detect.IndexOf ("dBm"));
					UPMreference = Convert.ToDouble (detect);
					isdbm = "dB";
				}
			}
		}
		public void dbordbm(string value){
			isdbm = value;
		}

		/// <summary>
		/// With the reference at 0, dB mode shows the plain mean, because subtraction needs a
		/// reference other than zero.
		/// </summary>
		public void resetreference(){
			UPMreference = 0;
		}

	}
}

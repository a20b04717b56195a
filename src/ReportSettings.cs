/*
 * Saves five text fields as strings in the private "report_settings" preferences when the set
 * button is pressed. Cancel and back close the screen without saving.
 */
using System;
using Android.App;
using Android.Content;
using Android.Widget;
using Android.OS;

namespace DORREZO
{
	[Activity (Label = "Report Settings")]			
	public class ReportSettings : Activity
	{
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			SetContentView (Resource.Layout.ReportSettings);
			EditText custcompname = FindViewById<EditText>(Resource.Id.custcompname);
			EditText contactname = FindViewById<EditText>(Resource.Id.contactname);
			EditText testcompname = FindViewById<EditText>(Resource.Id.testcompname);
			EditText tester = FindViewById<EditText>(Resource.Id.tester);
			EditText testlocation = FindViewById<EditText>(Resource.Id.testlocation);

			Button set = FindViewById<Button>(Resource.Id.setreportsettings);
			Button cancel = FindViewById<Button>(Resource.Id.cancelreportsettings);
			set.Click+= (object sender, EventArgs e) => 
			{
				try{
					// Each field found in the layout overwrites its key. A field missing from the
					// layout leaves that key's stored value as it was.
					ISharedPreferences reportpref = GetSharedPreferences("report_settings", FileCreationMode.Private);
					ISharedPreferencesEditor reportprefedit = reportpref.Edit();

					if (custcompname != null) {
						reportprefedit.PutString ("custcompname", custcompname.Text);
					}
					if (contactname != null) {
						reportprefedit.PutString ("contactname", contactname.Text);
					}
					if (testcompname != null) {
						reportprefedit.PutString ("testcompname", testcompname.Text);
					}
					if (tester != null) {
						reportprefedit.PutString ("tester", tester.Text);
					}
					if (testlocation != null) {
						reportprefedit.PutString ("testlocation", testlocation.Text);
					}
					// Commit writes the values to storage before the toast is shown.
					reportprefedit.Commit ();

					Toast.MakeText (this, "Information Saved", ToastLength.Short).Show ();
				}catch(Exception){
					Toast.MakeText (this, "Error occured saving preferences", ToastLength.Short).Show ();
				}finally{
					// Finish is in the finally block, so the screen closes whether saving
					// succeeded or threw.
					Finish ();
				}
			};

			cancel.Click+= (object sender, EventArgs e) => 
			{
				Finish ();
			};
		}

		public override void OnBackPressed ()
		{
			base.OnBackPressed ();
			Finish ();
		}
	}
}

using System.Linq;
using System.Text.RegularExpressions;
using System.Text;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Views.InputMethods;
using Android.Views;

namespace DORREZO
{
    /// <summary>
    /// Settings screen for choosing fibre mode, polish type and picture folder prefix; the choices
    /// go back to the caller when Back is pressed.
    /// </summary>
    [Activity(Label = "GVIS Settings", Icon = "@drawable/gicon")]
    public class SettingsActivity : Activity
    {
        public bool singleMode;//Polish mode selection
        /// <summary>
        /// Values run 1 to 4. The 4 is the PC polish button, which this comment does not list.
        /// </summary>
        public int selection;//Radiobutton selection 1 - UPC, 2 - MMPC, 3 - APC

        string theFilePrefix;
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            //set the content of the layout from this activity
            SetContentView(Resource.Layout.PolishTypeSettings);
            //get inputs from CoreForm
            singleMode = Intent.GetBooleanExtra("singleMode", true);
            // A value outside 1 to 4 matches no case below, so no polish button is checked.
            selection = Intent.GetIntExtra("selection", 1);



            //Initialize radiobuttons
            RadioButton radioButtonSM = FindViewById<RadioButton>(Resource.Id.radioSingleMode);
            RadioButton radioButtonMM = FindViewById<RadioButton>(Resource.Id.radioMultiMode);

            RadioButton radioButtonUPC = FindViewById<RadioButton>(Resource.Id.radioUPCPolish);
            RadioButton radioButtonMMPC = FindViewById<RadioButton>(Resource.Id.radioPCMultiMode);
            RadioButton radioButtonAPC = FindViewById<RadioButton>(Resource.Id.radioAPCPolish);
            RadioButton radioButtonPC = FindViewById<RadioButton>(Resource.Id.radioPCPolish);

            //if singlemode, check single mode and enable apc upc and pc polish, disable mm radiobuttons
            if (singleMode)
            {
                // Disabling the buttons that don't belong to the mode does not clear their checked
                // state; the switch below does that.
                radioButtonSM.Checked = true;
                radioButtonMMPC.Enabled = false;
            }
            //if multimode, check multimode and enable mmpc, disable sm radiobuttons
            else
            {
                radioButtonMM.Checked = true;
                radioButtonPC.Enabled = false;
                radioButtonUPC.Enabled = false;
                radioButtonAPC.Enabled = false;
            }
            //assign checks according to the previous selection.
            switch (selection)
            {
                case 1:
                    radioButtonUPC.Checked = true;
                    radioButtonMMPC.Checked = false;
                    radioButtonAPC.Checked = false;
                    radioButtonPC.Checked = false;
                    break;
                case 2:
                    radioButtonUPC.Checked = false;
                    radioButtonMMPC.Checked = true;
                    radioButtonAPC.Checked = false;
                    radioButtonPC.Checked = false;
                    break;
                case 3:
                    radioButtonUPC.Checked = false;
                    radioButtonMMPC.Checked = false;
                    radioButtonAPC.Checked = true;
                    radioButtonPC.Checked = false;
                    break;
                case 4:
                    radioButtonUPC.Checked = false;
                    radioButtonMMPC.Checked = false;
                    radioButtonAPC.Checked = false;
                    radioButtonPC.Checked = true;
                    break;
            }


            //operation to decide single or multimode inspection in the next panel.
            radioButtonSM.Click += (a, b) =>
            {
                singleMode = true;
                radioButtonMM.Checked = false;
                radioButtonSM.Checked = true;
                radioButtonMMPC.Checked = false;
                // Forces a valid polish selection when the user switches to single mode, because a
                // clicked RadioButton sets selection to 1.
                radioButtonUPC.PerformClick();//automatically selects UPC if SM Toggled from MM
                radioButtonAPC.Enabled = true;
                radioButtonPC.Enabled = true;
                radioButtonUPC.Enabled = true;
                // MMPC is disabled after PerformClick on UPC, so its checked state has already
                // been cleared.
                radioButtonMMPC.Enabled = false;
            };
            radioButtonMM.Click += (a, b) =>
            {
                singleMode = false;
                radioButtonMM.Checked = true;
                radioButtonSM.Checked = false;
                // MMPC must be enabled before PerformClick; a disabled view ignores the click and
                // selection would not change.
                radioButtonMMPC.Enabled = true;
                radioButtonMMPC.PerformClick();//automatically selects MMPC if MM Toggled from SM
                radioButtonAPC.Enabled = false;
                radioButtonPC.Enabled = false;
                radioButtonUPC.Enabled = false;

            };

            radioButtonUPC.Click += (a, b) => selection = 1;
            radioButtonMMPC.Click += (a, b) => selection = 2;
            radioButtonAPC.Click += (a, b) => selection = 3;
            radioButtonPC.Click += (a, b) => selection = 4;


            //Get the shared preferences interface from app settings, used to store the path folder prefix name
            ISharedPreferences settings = GetSharedPreferences("report_settings", FileCreationMode.Private);
            ISharedPreferencesEditor editor = settings.Edit();

            //Initialize UI and button references
            EditText Prefix = FindViewById<EditText>(Resource.Id.PrefixText);
            TextView PrefixDisplay = FindViewById<TextView>(Resource.Id.PrefixHeadingText);
            Button PrefixButton = FindViewById<Button>(Resource.Id.PrefixChangeButton);

            //Set first line of prefix display text
            PrefixDisplay.Text = "/Pictures/" + settings.GetString("prefix", "GVIS");
            ScrollView PrefixScrollHint = FindViewById<ScrollView>(Resource.Id.SettingsScrollView);

            //Register a focus callback to clear the text when the EditText gets focus
            Prefix.FocusChange += (sender, e) =>
            {
               // Compares against the placeholder text, which must match the layout text exactly.
               // The check runs on every focus change, losing focus too.
               if  (Prefix.Text == "Enter Prefix Here")
                {
                    Prefix.Text = "";
                }
                //Also shows the Soft keyboard
                ((InputMethodManager)GetSystemService(Context.InputMethodService)).ShowSoftInput(Prefix, ShowFlags.Implicit);
       
            };

            Prefix.Click += (a, b) =>
            {
            };

            //Register a button click callback to change the folder prefix
            PrefixButton.Click += (a, b) =>
            {
                // Only letters, digits, underscore, space and hyphen are allowed. Slashes and dots
                // are rejected, so the prefix stays a single folder name under Pictures.
                if ((Prefix.Text != "") && (Prefix.Text != "Enter Prefix Here") && Regex.IsMatch(Prefix.Text, "^[a-zA-Z0-9_ \\-]+$"))
                {
                    editor.PutString("prefix", Prefix.Text);//change in the settings variable
                    // Commit writes synchronously, so the saved prefix is on disk before the
                    // display updates.
                    editor.Commit();

                    Toast.MakeText(this, "Prefix Changed", ToastLength.Short).Show();//Notify the user of the change

                    PrefixDisplay.Text = "/Pictures/" + Prefix.Text;//Change the display text
                }
                else
                {
                    Toast.MakeText(this, "Text Not Valid", ToastLength.Short).Show();//Notify the user of the change
                }
            };
        }

        /// <summary>
        /// Adds nothing beyond the base class.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
        }

        //Override the back function if pressed on the device
        public override void OnBackPressed()
        {
            Intent resultData = new Intent();//Initializing an intent 

            // Both values are returned on every Back press, even when nothing changed.
            resultData.PutExtra("singleMode", singleMode);
            resultData.PutExtra("selection", selection);

            SetResult(Result.Ok, resultData);  //Set the result to be sent back to CoreForm
            Finish();//terminate current activity

        }

    }
}

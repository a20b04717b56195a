using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Media;
using Android.Hardware;
using Java.Lang;
using Java.IO;
using Exception = System.Exception;
using Math = System.Math;
using Emgu.CV.CvEnum;
using System.Diagnostics;
using Activity = Android.App.Activity;
using System.Threading;

using Android.Util;
using Emgu.CV;
using Emgu.CV.Structure;
using System.Drawing;

namespace DORREZO
{
    /// <summary>
    /// Splash screen that closes itself after a delay passed in by the caller.
    /// </summary>
    [Activity(Label = "DORREZO.Splash",Icon = "@drawable/gicon")]

    public class SplashActivity : Activity
    {
        int _milliseconds;
        DateTime _dt;
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.Splash);
            // Get our data from the calling Activity
            string str = Intent.GetStringExtra("MyData") ?? "Data not available";
            // Delay in milliseconds, 1000 if the caller passes none; the deadline below is taken
            // from the wall clock.
            _milliseconds = Intent.GetIntExtra("Milliseconds", 1000);
            _dt = DateTime.Now.AddMilliseconds(_milliseconds);
            System.Console.WriteLine(str);

        }

        public override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            new System.Threading.Thread(new ThreadStart(() =>
            {
           
                    // Polls every 10 ms instead of one long sleep. If the system clock moves back,
                    // the wait grows by the same amount.
                    while (DateTime.Now < _dt)
                        System.Threading.Thread.Sleep(10);
                    // Finish has to run on the UI thread, so it is marshalled back there from this
                    // worker thread.
                    this.RunOnUiThread(this.Finish);
              
            })).Start();
        }
    }
}

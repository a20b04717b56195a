// Stands in for the Android support library: FragmentActivity with the fragments its layouts declare, ListFragment, LocalBroadcastManager.
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.Support.V4.App
{
    public class FragmentActivity : Activity
    {
        readonly List<Fragment> fragments = new List<Fragment>();

        // Called by the inflater for a <fragment> element: the fragment is attached, created and gives its view.
        internal View Attach(Fragment fragment)
        {
            fragments.Add(fragment);
            fragment.Activity = this;
            fragment.OnCreate(null);
            return fragment.CreateView() ?? new FrameLayout(this);
        }

        internal void ResumeFragments()
        {
            foreach (Fragment fragment in fragments)
                fragment.OnResume();
        }
    }

    public class Fragment : Java.Lang.Object
    {
        public FragmentActivity Activity { get; internal set; }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual void OnResume()
        {
        }

        internal virtual View CreateView() => null;
    }

    public class ListFragment : Fragment
    {
        IListAdapter adapter;

        public ListView ListView { get; private set; }

        public IListAdapter ListAdapter
        {
            get => adapter;
            set
            {
                adapter = value;
                if (ListView != null)
                    ListView.Adapter = value;
            }
        }

        public virtual void OnListItemClick(ListView l, View v, int position, long id)
        {
        }

        internal override View CreateView()
        {
            ListView = new ListView(Activity) { Adapter = adapter };
            ListView.ItemClick = (view, position, id) => OnListItemClick(ListView, view, position, id);
            return ListView;
        }
    }
}

namespace Android.Support.V4.Content
{
    // Shares the host's receivers: a local broadcast reaches them on the UI thread.
    public class LocalBroadcastManager : Java.Lang.Object
    {
        static readonly LocalBroadcastManager instance = new LocalBroadcastManager();

        public static LocalBroadcastManager GetInstance(Context context) => instance;

        public void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            Application.Context.RegisterReceiver(receiver, filter);
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            Application.Context.UnregisterReceiver(receiver);
        }

        public bool SendBroadcast(Intent intent)
        {
            Application.Context.SendBroadcast(intent);
            return true;
        }
    }
}

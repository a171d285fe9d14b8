using Android.OS;
using Android.Support.V7.App;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace DRAROLIO.Jack.Mobile.Droid
{
    /// <summary>
    /// Base of the app's screens: shows the layout LayoutResource names and, when it holds the
    /// "toolbar" view, makes it the support action bar with the Home (up) button on; the screens
    /// answer Home in OnOptionsItemSelected.
    /// </summary>
    public abstract class BaseActivity : AppCompatActivity
    {
        public Toolbar Toolbar { get; private set; }

        protected abstract int LayoutResource { get; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(LayoutResource);

            Toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            if (Toolbar != null)
                SetSupportActionBar(Toolbar);
            SupportActionBar?.SetDisplayHomeAsUpEnabled(true);
        }
    }
}

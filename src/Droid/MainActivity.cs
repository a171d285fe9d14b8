using Android.App;
using Android.Content.PM;
using Android.OS;

namespace DRAROLIO.Jack.Mobile.Droid
{
    /// <summary>
    /// Home of the "Main" template: hosts the menu of MainFragment in contentFrame.
    /// </summary>
    [Activity(Label = "@string/app_title", LaunchMode = LaunchMode.SingleTop, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : BaseActivity
    {
        protected override int LayoutResource => Resource.Layout.Main;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SupportActionBar.SetDisplayHomeAsUpEnabled(false);

            // A recreated activity gets its fragment back from the saved state.
            if (savedInstanceState == null)
                SupportFragmentManager.BeginTransaction().Add(Resource.Id.contentFrame, new MainFragment()).Commit();
        }
    }
}

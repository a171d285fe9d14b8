/*
 * Screen for the list of programs: it gives BaseActivity its layout and closes itself when the
 * action bar's Home item is chosen.
 */
using Android.App;
using Android.Content.PM;
using Android.Views;

namespace DRAROLIO.Jack.Mobile.Droid
{
    [Activity(Label = "Programas", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ProgramasActivity : BaseActivity
    {
        #region implemented abstract members of BaseActivity

        protected override int LayoutResource
        {
            get { return Resource.Layout.layout_programas; }
        }

        #endregion

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // Home finishes the activity and reports the item as handled; any other item goes
                // to the base class.
                case Android.Resource.Id.Home:
                    Finish();
                    return true;
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}

/*
 * Screen for one sede's information, shown with layout_sede_info under the same "Sedes" label as
 * the list, closing on Home.
 */
using Android.App;
using Android.Content.PM;
using Android.Views;

namespace DRAROLIO.Jack.Mobile.Droid
{
    [Activity(Label = "Sedes", ScreenOrientation = ScreenOrientation.Portrait)]
    public class SedesDetalleActivity : BaseActivity
    {
        protected override int LayoutResource
        {
            get { return Resource.Layout.layout_sede_info; }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch(item.ItemId)
            {
                // Returning true stops the base class from handling Home a second time.
                case Android.Resource.Id.Home:
                    Finish();
                    return true;
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}

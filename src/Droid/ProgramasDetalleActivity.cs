/*
 * Screen for one program's details: it gives BaseActivity its layout and closes when the action
 * bar's Home item is chosen.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace DRAROLIO.Jack.Mobile.Droid
{
    [Activity(Label = "Programa", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ProgramasDetalleActivity : BaseActivity
    {
        protected override int LayoutResource
        {
            get { return Resource.Layout.layout_programa_detalle; }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // Returning true marks Home as handled, so the base class does not also act on it.
                case Android.Resource.Id.Home:
                    Finish();
                    return true;
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}

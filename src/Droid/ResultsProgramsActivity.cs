/*
 * Results screen listing programs: it gives BaseActivity layout_results_programs and closes when
 * the action bar's Home item is chosen.
 */
using Android.App;
using Android.Content.PM;
using Android.Views;

namespace DRAROLIO.Jack.Mobile.Droid
{
    [Activity(Label = "Resultados", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ResultsProgramsActivity : BaseActivity
    {
        #region implemented abstract members of BaseActivity

        protected override int LayoutResource
        {
            get { return Resource.Layout.layout_results_programs; }
        }

        #endregion

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // Finishing returns to the activity below in the back stack; other items fall
                // through to the base class.
                case Android.Resource.Id.Home:
                    Finish();
                    return true;
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}

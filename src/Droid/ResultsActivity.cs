/*
 * Results screen for one program: it decodes the program passed as JSON in the "programa" extra,
 * shows its pro_nombre as the title, and closes on Home.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Newtonsoft.Json;

namespace DRAROLIO.Jack.Mobile.Droid
{
    [Activity(Label = "Resultados", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ResultsActivity : BaseActivity
    {
        protected override int LayoutResource
        {
            get { return Resource.Layout.layout_results; }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var programaJson = Intent.GetStringExtra("programa");

            // Deserializes into Program, not Programa, so the JSON is read against Program's pro_
            // field names.
            var programa = JsonConvert.DeserializeObject<Program>(programaJson);
            Title = programa.pro_nombre;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    Finish();
                    return true;
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}

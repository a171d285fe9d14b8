/*
 * Shows an about screen with a logo, a tappable web address and an options menu item that opens a
 * link in the browser. OnCreate sizes the logo, wires the address tap, and starts an asynchronous
 * service call whose result replaces the stored link. OnOptionsItemSelected reads that link when
 * the item is tapped, so the menu opens whatever value is current at that moment. A failed call
 * logs the exception, shows a toast and closes the screen.
 */
using Android.App;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Widget;
using Android.Views;
using Android.Content.PM;
using Android.Util;

namespace DRAROLIO.Jack.Mobile.Droid
{
    using Android.Content;
    using Android.Net;
    using Android.Text;

    using Java.Util;


    [Activity(ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = Android.Content.PM.LaunchMode.SingleTop, Label = "Acerca de")]
    public class AboutActivity : BaseActivity
    {
        
        /// <summary>
        /// Link opened by menu item 1 until the service call succeeds and replaces it.
        /// </summary>
        private string link = "http://www.school-suite.example/Content/TermsandConditions.aspx";
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var versionLabel = FindViewById<TextView>(Resource.Id.versionAppLabel);
            var logoView = FindViewById<ImageView>(Resource.Id.logoView);

            versionLabel.TextFormatted = Html.FromHtml("<u>www.school-suite.example</u>");
            var height = this.Resources.DisplayMetrics.HeightPixels;
            // Caps the logo at 60% of screen height, rounded by Convert.ToInt32: on a
            // 1920-pixel-tall screen the limit is 1152 pixels.
            logoView.SetMaxHeight(System.Convert.ToInt32(height * 0.6));
            logoView.SetAdjustViewBounds(true);

            versionLabel.Click += (sender, e) =>
                {
                    var uri = Uri.Parse("http://www.school-suite.example");
                    var intent = new Intent(Intent.ActionView, uri);
                    StartActivity(intent);
                };

            var service = new AboutService(JackApplication.AplentId);
            // The continuation may run off the UI thread, so the toast and Finish are posted
            // through RunOnUiThread, while the success path only stores a string.
            service.GetLinkTerminosCondiciones().ContinueWith(t =>
                {
                    if (t.Exception != null)
                    {
                        this.RunOnUiThread(
                        () =>
                            {
                                ((JackApplication)this.Application).LogException(t.Exception);

                                // Messages mentioning the internet connection are shown to the
                                // user as they are; any other failure gets a generic text.
                                if (t.Exception.InnerException.Message.Contains("conexión a internet"))
                                {
                                    Toast.MakeText(this, t.Exception.InnerException.Message, ToastLength.Long).Show();
                                }
                                else
                                {
                                    Toast.MakeText(this, "Ocurrió un error desconocido", ToastLength.Long).Show();
                                }

                                this.Finish();
                            });

                        return;
                    }

                    this.link = t.Result;
                });
        }
        
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // Group, item id and order are all 1; OnOptionsItemSelected matches on the id 1.
            menu.Add(1, 1, 1, "Términos y Privacidad");
            return true;
        }
        
        /// <summary>
        /// Layout id this screen hands to BaseActivity.
        /// </summary>
        protected override int LayoutResource
        {
            get
            {
                return Resource.Layout.AboutLayout;
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case 1:
                        var uri = Uri.Parse(link);
                        var intent = new Intent(Intent.ActionView, uri);
                        StartActivity(intent);
                        return true;
                // The toolbar's up button closes the screen.
                case Android.Resource.Id.Home:
                    Finish();
                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}

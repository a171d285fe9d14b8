using System;
using Android.App;
using Android.Content;
using DRAROLIO.Jack.Mobile.Droid.Code.Utils;

namespace DRAROLIO.Jack.Mobile.Droid
{
    /// <summary>
    /// Small helpers for the screens: connectivity, dp/pixel conversion and a simple alert.
    /// </summary>
    public static class AndroidUtils
    {
        public static bool IsNetworkAvailable(Context context)
        {
            return NetworkHelper.NetworkConnected();
        }

        /// <summary>
        /// Scales by the screen density, e.g. 40 dp is 120 px at density 3.
        /// </summary>
        public static int DPToPixels(Context context, int dp)
        {
            return (int)Math.Round(dp * context.Resources.DisplayMetrics.Density);
        }

        public static int PixelsToDp(Context context, int pixels)
        {
            return (int)Math.Round(pixels / context.Resources.DisplayMetrics.Density);
        }

        /// <summary>
        /// Shows a message with an "Aceptar" button and, when showCancel is set, a "Cancelar" one;
        /// each button closes the dialog after running its handler, if any.
        /// </summary>
        public static void DisplayAlert(Context context, string title, string message, bool showCancel = false, EventHandler<DialogClickEventArgs> onOk = null, EventHandler<DialogClickEventArgs> onCancel = null)
        {
            var builder = new AlertDialog.Builder(context);
            builder.SetTitle(title);
            builder.SetMessage(message);
            builder.SetPositiveButton("Aceptar", onOk ?? delegate { });
            if (showCancel)
                builder.SetNegativeButton("Cancelar", onCancel ?? delegate { });
            builder.Show();
        }
    }
}

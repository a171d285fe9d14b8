namespace DRAROLIO.Jack.Mobile.Droid.Code.Utils
{
    using System;
    using Android.App;
    using Android.Content;
    using Android.Support.V7.Widget;


    /// <summary>
    /// Listener para los eventos de la confirmacion de inasistencias.
    /// </summary>
    public class AlertCancel : Java.Lang.Object, IDialogInterfaceOnCancelListener
    {
        private readonly Activity _activity;
        private SwitchCompat switchs;

        /// <summary>
        /// The ref arguments only reset the caller's flags at construction (checkeado false,
        /// esCancelar true); later changes to the caller's variables are not seen here.
        /// </summary>
        public AlertCancel(Activity activity, SwitchCompat sw, ref bool checkeado, ref bool esCancelar)
        {
            this._activity = activity;
            this.switchs = sw;
            checkeado = false;
            esCancelar = true;
        }

        /// <summary>
        /// Cancelling the confirmation turns the switch back on.
        /// </summary>
        public void OnCancel(IDialogInterface dialog)
        {
            this.switchs.Checked = true;
        }
    }
}

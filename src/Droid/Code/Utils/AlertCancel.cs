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
        private Action cancelar;

        /// <summary>
        /// cancelar resets the caller's flags (checkeado false, esCancelar true) when the dialog is
        /// cancelled, so the switch turned back on is not saved.
        /// </summary>
        public AlertCancel(Activity activity, SwitchCompat sw, Action cancelar)
        {
            this._activity = activity;
            this.switchs = sw;
            this.cancelar = cancelar;
        }

        /// <summary>
        /// Cancelling the confirmation turns the switch back on.
        /// </summary>
        public void OnCancel(IDialogInterface dialog)
        {
            this.cancelar();
            this.switchs.Checked = true;
        }
    }
}

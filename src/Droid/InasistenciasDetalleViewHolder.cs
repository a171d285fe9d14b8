/*
 * Holds the child views of one detail row in a RecyclerView and forwards the row's user events to
 * callbacks supplied by the adapter. The constructor looks up each child once and wires three
 * handlers. Each handler reads AdapterPosition only when the event fires, so a holder recycled for
 * another row reports that row's position, not the one it was built for.
 */
using System;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace DRAROLIO.Jack.Mobile.Droid
{
    public class InasistenciasDetalleViewHolder : RecyclerView.ViewHolder
    {
        public TextView vNombre { get; private set; }
        public SwitchCompat vAsis { get; private set; }
        public TextView txtAsis { get; private set; }
        public TextView txtJust { get; private set; }
        public ImageView btnJust { get; private set; }
        public TextView btnAgregarJust { get; private set; }
        public RelativeLayout vJust { get; private set; }
        public LinearLayout vJustInner { get; private set; }
        /// <summary>
        /// The row's root view, passed to the toggle and edit callbacks so they can reach any child
        /// of the row.
        /// </summary>
        public View view { get; private set; }

        public InasistenciasDetalleViewHolder(View itemView, Action<int, View> listener, Action<int> clickAdd, Action<int, View> clickEdit) : base(itemView)
        {
            vNombre = itemView.FindViewById<TextView>(Resource.Id.row_detalle_inasistenciasdetalle_textview_nombre);
            vAsis = itemView.FindViewById<SwitchCompat>(Resource.Id.row_detalle_inasistenciasdetalle_sw_asistencia);
            txtAsis = itemView.FindViewById<TextView>(Resource.Id.row_detalle_inasistenciasdetalle_textview_estado);
            vJust = itemView.FindViewById<RelativeLayout>(Resource.Id.row_detalle_inasistenciasdetalle_rl_justificacion);
            txtJust = itemView.FindViewById<TextView>(Resource.Id.row_detalle_inasistenciasdetalle_textview_motivo);
            vJustInner = itemView.FindViewById<LinearLayout>(Resource.Id.row_detalle_inasistenciasdetalle_ll_justificacion);
            btnJust = itemView.FindViewById<ImageView>(Resource.Id.row_detalle_inasistenciasdetalle_imageview_editjustificacion);
            btnAgregarJust = itemView.FindViewById<TextView>(Resource.Id.row_detalle_inasistenciasdetalle_textview_iconojustificacion);
            view = itemView;

            // CheckedChange fires on every change of the switch state, including changes made from
            // code while the row is bound, so listener also runs for those.
            vAsis.CheckedChange += (Sender, e) => { listener(AdapterPosition, view); };
            // AdapterPosition is -1 when the holder no longer has a position in the adapter, and
            // the callbacks receive that value unchanged.
            btnAgregarJust.Click += (sender, e) => { clickAdd(AdapterPosition); };
            btnJust.Click += (sender, e) => { clickEdit(AdapterPosition, view); };
        }
    }
}

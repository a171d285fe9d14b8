/*
 * Holds the widgets of one attendance row: concept, attendance switch, status text and
 * justification area. It forwards user actions to three callbacks: listener on any switch change,
 * clickAdd from the add-justification link, and clickEdit from the options button. Each callback
 * receives the row's AdapterPosition read at the moment of the event.
 */
using System;  
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace DRAROLIO.Jack.Mobile.Droid.Code.Evaluaciones.Tabs
{
    public class InasistenciasViewHolder : RecyclerView.ViewHolder
    {
        public TextView vConcepto { get; private set; }
        public SwitchCompat vAsis { get; private set; }
        public TextView txtAsis{ get; private set; }
        public TextView txtJust { get; private set; }
        public ImageView btnJust { get; private set; }
        public TextView btnAgregarJust { get; private set; }
        public RelativeLayout vJust { get; private set; }
        public LinearLayout vJustInner { get; private set; }
        public View view { get; private set; }

        public InasistenciasViewHolder(View itemView,
                                   Action<int, View> listener,
                                   Action<int> clickAdd,Action<int,View> clickEdit) : base(itemView)
        {
            vConcepto = itemView.FindViewById<TextView>(Resource.Id.evConcepto);
            vAsis = itemView.FindViewById<SwitchCompat>(Resource.Id.evSwitchAsis);
            txtAsis = itemView.FindViewById<TextView>(Resource.Id.evTextAsis);
            vJust = itemView.FindViewById<RelativeLayout>(Resource.Id.evStateJust);
            txtJust = itemView.FindViewById<TextView>(Resource.Id.evTextJust);
            vJustInner = itemView.FindViewById<LinearLayout>(Resource.Id.evStateJustInner);
            btnJust = itemView.FindViewById<ImageView>(Resource.Id.evBtnOptions);
            btnAgregarJust = itemView.FindViewById<TextView>(Resource.Id.evBtnJust);

            view = itemView;

            // This fires on every checked change, including changes made in code, such as the
            // fragment turning the switch back on. The listener must tell those cases apart
            // itself.
            vAsis.CheckedChange += (Sender, e) =>
            {
                    listener(AdapterPosition, view);
            };
            

            btnAgregarJust.Click += (sender, e) => clickAdd(AdapterPosition);
            // Only clickEdit also receives the row view, which the fragment uses to find the
            // options button and anchor its popup menu.
            btnJust.Click += (sender, e) => clickEdit(AdapterPosition,view);
        }
    }
}

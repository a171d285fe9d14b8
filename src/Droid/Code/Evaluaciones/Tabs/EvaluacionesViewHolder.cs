/*
 * Holds the concept, grade and percentage text views of one evaluation row. A tap anywhere on the
 * row calls the callback given at construction with the row's adapter position and its view.
 */
using System; 
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace DRAROLIO.Jack.Mobile.Droid.Code.Evaluaciones.Tabs
{
    public class EvaluacionesViewHolder : RecyclerView.ViewHolder
    {
        public TextView vConcepto { get; private set; }
        public TextView vNota { get; private set; }
        public TextView vPorcentaje { get; private set; }
        public View view { get; private set; }
        /// <summary>The click the adapter gave the row at its last binding, if any.</summary>
        public EventHandler clickNota;

        public EvaluacionesViewHolder(View view1, Action<int,View> clickEditNote) : base(view1)
        {
            view = view1;
            vConcepto = view1.FindViewById<TextView>(Resource.Id.evConcepto);
            vNota = view1.FindViewById<TextView>(Resource.Id.custom_notes_note);
            vPorcentaje = view1.FindViewById<TextView>(Resource.Id.evPorcentajeGeneral);
            // AdapterPosition is read when the tap happens, not at construction, so the callback
            // gets the row's position at that moment even after the holder is recycled for another
            // row.
            view.Click += (sender, e) => clickEditNote(AdapterPosition, view);
        }
    }
}

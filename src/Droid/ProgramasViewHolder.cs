/*
 * Holds the title and description views of a row and reports each tap to the given listener with
 * the row's position.
 */
using System;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace DRAROLIO.Jack.Mobile.Droid
{
	public class ProgramasViewHolder : RecyclerView.ViewHolder
	{
		public TextView Title { get; private set; }
		public TextView Description { get; private set; }
				

		public ProgramasViewHolder(View itemView, Action<int> listener) : base(itemView)
		{			
            Title = itemView.FindViewById<TextView>(Resource.Id.tvTitle);
            Description = itemView.FindViewById<TextView>(Resource.Id.tvDescripcion);
          

			itemView.Click += delegate {
				// AdapterPosition is read at tap time, so it gives the row's current place in the
				// adapter.
				listener(AdapterPosition);
			};
		}

	}
}

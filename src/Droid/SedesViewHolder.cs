/*
 * Holds the title, description and image views of a list row and reports each tap to the listener
 * with the row's position. ProgramasAdapter uses it for program rows.
 */
using System;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace DRAROLIO.Jack.Mobile.Droid
{
	public class SedesViewHolder : RecyclerView.ViewHolder
	{
		public TextView Title { get; private set; }
		public TextView Description { get; private set; }
			
        public ImageView Image { get; private set; }

		public SedesViewHolder(View itemView, Action<int> listener) : base(itemView)
		{			
            Title = itemView.FindViewById<TextView>(Resource.Id.tvTitle);
            Description = itemView.FindViewById<TextView>(Resource.Id.tvDescripcion);
            // FindViewById returns null when the inflated layout has no view with this id.
            Image = itemView.FindViewById<ImageView>(Resource.Id.image);

			itemView.Click += delegate {
				// The position is read when the tap happens, not when the holder is created.
				listener(AdapterPosition);
			};
		}

	}
}

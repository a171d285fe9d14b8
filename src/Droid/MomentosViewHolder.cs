using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;


namespace DRAROLIO.Jack.Mobile.Droid
{
	public class MomentosViewHolder : RecyclerView.ViewHolder
	{
		public ImageView Image { get; private set; }

		//Get references to the views defined in the CardView layout.
		public MomentosViewHolder(View itemView, System.Action<int> listener) : base(itemView)
		{
			// Locate and cache view references:
			Image = itemView.FindViewById<ImageView>(Resource.Id.image);

			// The position is read at click time, so it follows moved items. It can be NoPosition
			// (-1) while a layout is pending.
			itemView.Click += (sender, e) => listener(base.AdapterPosition);
		}
	}
}

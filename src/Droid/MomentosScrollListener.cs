using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Java.Lang;

namespace DRAROLIO.Jack.Mobile.Droid
{
	public class MomentosScrollListener : RecyclerView.OnScrollListener
	{
		const int visibleThreshold = 5;

		readonly MomentosService momentosService;

		int firstVisibleItem, visibleItemCount, totalItemCount;

		public MomentosScrollListener(MomentosService momentosService)
		{
			this.momentosService = momentosService;
		}

		//This event will be triggered upon scrollin the recyclerview
		public async override void OnScrolled(RecyclerView recyclerView, int dx, int dy)
		{
			GridLayoutManager lm = (GridLayoutManager)recyclerView.GetLayoutManager();

			visibleItemCount = recyclerView.ChildCount;
			totalItemCount = lm.ItemCount;
			firstVisibleItem = lm.FindFirstVisibleItemPosition();

			//Check if we have reached the total list of items available with our visibleThreshold
			if (!momentosService.IsBusy && momentosService.CanLoadMore && totalItemCount - visibleItemCount <= firstVisibleItem + visibleThreshold)
			{
				// End has been reached. Do something here.
				momentosService.LoadedItems.Add(null);
				// The index is taken before the await. Removing it later assumes nothing is
				// inserted ahead of the placeholder in the meantime.
				int loaderIndex = momentosService.LoadedItems.Count - 1;
				recyclerView.GetAdapter().NotifyItemInserted(loaderIndex);

				await momentosService.LoadMoreItems();

				//remove the loader from list
				momentosService.LoadedItems.RemoveAt(loaderIndex);

				//notify the adapter that we have added future data
				recyclerView.GetAdapter().NotifyDataSetChanged();
			}
		}
	}
}

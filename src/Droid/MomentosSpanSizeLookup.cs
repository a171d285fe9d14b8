/*
 * Gives MomentosAdapter items with a view type of zero or below three grid spans, and every other
 * item one.
 */
using Android.Content;
using Android.Support.V7.Widget;
using Android.Util;

namespace DRAROLIO.Jack.Mobile.Droid
{
	public class MomentosSpanSizeLookup : GridLayoutManager.SpanSizeLookup
	{
		readonly MomentosAdapter adapter;

		public MomentosSpanSizeLookup(MomentosAdapter adapter)
		{
			this.adapter = adapter;
		}
		public override int GetSpanSize(int position)
		{
			return (adapter.GetItemViewType(position) <= 0) ? 3 : 1;
		}
	}
}

using Android.Support.V7.Widget;
using Android.Views;

namespace DRAROLIO.Jack.Mobile.Droid
{
    /// <summary>
    /// Holds a row that only shows a state (loading, no results) and binds no data.
    /// </summary>
    public class LoadingViewHolder : RecyclerView.ViewHolder
    {
        public LoadingViewHolder(View itemView) : base(itemView)
        {
        }
    }
}

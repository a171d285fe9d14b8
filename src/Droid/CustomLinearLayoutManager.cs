/*
 * A LinearLayoutManager that always reserves 480 dp of extra layout space, converted to pixels
 * through the context kept from construction.
 */
using Android.Content;
using Android.Support.V7.Widget;

namespace DRAROLIO.Jack.Mobile.Droid
{
    public class CustomLinearLayoutManager : LinearLayoutManager
    {
        private Context mContext;
        public CustomLinearLayoutManager(Context context) : base(context)
        { mContext = context;  }

        protected override int GetExtraLayoutSpace(RecyclerView.State state) 
        {
            return AndroidUtils.DPToPixels(mContext, 480);
        }
    }
}

/*
 * Binds an array of photo files to RecyclerView cells, loading each file into its cell's image
 * with Picasso at one fixed square size, and reports taps as item positions through ItemClick. The
 * owner replaces files and then notifies the adapter.
 */
using Android.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using System;

namespace DRAROLIO.Jack.Mobile.Droid
{
    public class MomentosAdapter : RecyclerView.Adapter
    {
        public Java.IO.File[] files;
        private Activity context;
        private int imgWidth;

        public event EventHandler<int> ItemClick;

        public MomentosAdapter(Activity context)
        {
            this.context = context;
            // Starts empty so ItemCount is 0 before the first load.
            this.files = new Java.IO.File[0];
            // Cell side for three columns after 40 dp of padding: on a 1080 px screen where 40 dp
            // is 120 px, (1080 - 120) / 3 = 320 px.
            this.imgWidth = ((context.Resources.DisplayMetrics.WidthPixels) - AndroidUtils.DPToPixels(context, 40)) / 3;
        }
        

        public override int GetItemViewType(int position)
        {
            return (int)ItemViewType.Normal;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Each holder gets OnClick, which forwards the tapped position to ItemClick.
            return new MomentosViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.MomentosItem, parent, false), OnClick);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder.GetType() == typeof(MomentosViewHolder))
            {
                var itemHolder = holder as MomentosViewHolder;
                JackApplication.PicassoInstance.Load(files[position])
                    .Resize(imgWidth, imgWidth)
                    .Into(itemHolder.Image);
            }
        }

        public override int ItemCount => files.Length;

        void OnClick(int position)
        {
            // Raised only when a subscriber is attached.
            if (ItemClick != null)
                ItemClick(this, position);
        }
    }
}

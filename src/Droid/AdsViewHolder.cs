/*
 * Holds the views of one ad row in a recycler list and opens the ad's address in a browser when
 * the row is tapped.
 */
using Android.Content;
using Android.Net;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace DRAROLIO.Jack.Mobile.Droid
{
    public class AdsViewHolder : RecyclerView.ViewHolder
    {
        public TextView Description { get; private set; }

        public ImageView Image
        {
            get;
            set;
        }

        public AdsViewHolder(View itemView) : base(itemView)
        {
            Description = itemView.FindViewById<TextView>(Resource.Id.textViewDescriptionAds);
            Image = itemView.FindViewById<ImageView>(Resource.Id.newsUserImageView);

            itemView.Click += (sender, e) =>
            {
                // The target address is read from the image's Tag at tap time, so binding code
                // must store a string address there; the tag can change as the row is recycled.
                var uri = Uri.Parse((string)Image.Tag);
                var intent = new Intent(Intent.ActionView, uri);
                itemView.Context.StartActivity(intent);
            };
        }
    }
}

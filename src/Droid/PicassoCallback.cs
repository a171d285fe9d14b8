/*
 * Picasso load callback that turns a failed image load into a retry control and restarts the load
 * when that control is tapped. OnError looks for a retry button and a view tagged "progress"
 * inside the image's parent, hides the progress view, and then either shows the retry button or
 * swaps the image for a tinted placeholder icon; in both cases a tap routes to OnRetry. OnRetry
 * undoes the same branch and detaches itself, so one failure yields one retry, and then calls
 * LoadAgain, which the creator must set beforehand. Success needs no action.
 */
using System;
using Squareup.Picasso;
using Android.Widget;
using Android.Content;
using Android.Views;
using Android.Graphics;

namespace DRAROLIO.Jack.Mobile.Droid
{
    public class PicassoCallback : Java.Lang.Object, ICallback
    {
        private Context context;
        private ImageView image;
        private ImageView retryButton;
        private ImageView.ScaleType prevScaleType;
        private View progressBar;

        public PicassoCallback(ImageView image)
        {
            context = image.Context;
            this.image = image;
        }

        public Action LoadAgain { get; set; }

        public void OnError()
        {
            // The scale type is saved before the placeholder overrides it, so OnRetry can restore
            // it.
            prevScaleType = image.GetScaleType();
            // Assumes the image sits directly inside a ViewGroup.
            retryButton = ((ViewGroup)image.Parent).FindViewById<ImageView>(Resource.Id.retryButton);
            progressBar = ((ViewGroup)image.Parent).FindViewWithTag("progress");

            JackApplication.PicassoInstance.CancelRequest(image);

            if(progressBar != null)
            {
                progressBar.Visibility = ViewStates.Gone;
            }
            
            if(retryButton != null)
            {
                retryButton.Visibility = ViewStates.Visible;
                retryButton.Click += OnRetry;
            }
            else
            {
                image.SetScaleType(ImageView.ScaleType.Center);
                image.SetImageResource(Resource.Drawable.hidden);
                image.SetColorFilter(context.Resources.GetColor(Resource.Color.black_secondary_text), PorterDuff.Mode.SrcIn);
                image.Click += OnRetry;
            }
        }

        void OnRetry(object sender, EventArgs e)
        {
            if (progressBar != null)
            {
                progressBar.Visibility = ViewStates.Visible;
            }

            if (retryButton != null)
            {
                retryButton.Click -= OnRetry;
                retryButton.Visibility = ViewStates.Gone;
            }
            else
            {
                image.SetScaleType(this.prevScaleType);
                image.ClearColorFilter();
                image.Click -= OnRetry;
            }

            LoadAgain();
        }

        public void OnSuccess()
        {
        }
    }
}

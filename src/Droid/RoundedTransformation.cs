/*
 * Picasso transformation that crops an image to its centred square and paints that square as a
 * circle onto a new bitmap of the same side.
 */
using System;
using Android.Graphics;
using Java.Lang;
using Squareup.Picasso;

namespace DRAROLIO.Jack.Mobile.Droid
{
    class RoundedTransformation: Java.Lang.Object, ITransformation {
        /// <summary>
        /// Picasso adds this key to its cache key, keeping circled results apart from plain ones.
        /// </summary>
        public string Key() {
            return "circle";
        }

        public Bitmap Transform(Bitmap source)
        {

            // Example: 200x100 gives size 100, x 50, y 0, keeping the middle 100x100; the circle
            // then has radius 50 at (50, 50).
            int size = System.Math.Min(source.Width, source.Height);

            var x = (source.Width - size) / 2;
            var y = (source.Height - size) / 2;

            var squaredBitmap = Bitmap.CreateBitmap(source, x, y, size, size);
            if (squaredBitmap != source)
            {
                source.Recycle();
            }

            var bitmap = Bitmap.CreateBitmap(size, size, source.GetConfig());

            var canvas = new Canvas(bitmap);
            var paint = new Paint();
            var shader = new BitmapShader(squaredBitmap, Shader.TileMode.Clamp, Shader.TileMode.Clamp);
            paint.SetShader(shader);
            paint.AntiAlias = true;

            var r = size / 2f;
            canvas.DrawCircle(r, r, r, paint);

            squaredBitmap.Recycle();
            return bitmap;
        }
    }
}

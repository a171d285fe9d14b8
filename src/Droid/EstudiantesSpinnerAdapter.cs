/*
 * Feeds a spinner with one row per DataEstudiantes entry, showing its texto and a round image.
 * GetView reuses a recycled row when given one, fills the label, then starts a Picasso load into
 * the row's ImageView: the entry's icono URL when present, otherwise a placeholder chosen by
 * genero, both cut to circles by RoundedTransformation.
 */
using System;

using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Content.PM;
using Squareup.Picasso;

namespace DRAROLIO.Jack.Mobile.Droid
{
    class EstudiantesSpinnerAdapter : BaseAdapter
    {
        Activity c;
        JavaList<DataEstudiantes> lista;

        public EstudiantesSpinnerAdapter(Activity c, JavaList<DataEstudiantes> items)
        {
            this.c = c;
            this.lista = items;
        }

        public override int Count
        {
            // The count is read from the list passed to the constructor on every call.
            get { return lista.Size(); }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            // The position itself is returned, boxed, in place of the entry.
            return position;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A non-null convertView is a row built earlier for another entry, so both its label
            // and its image are set again below.
            var row = convertView ?? c.LayoutInflater.Inflate(Resource.Layout.row_pickerstudent, parent, false);
            var txt = row.FindViewById<TextView>(Resource.Id.row_pickerstudent_texto);
            var contactImage = row.FindViewById<ImageView>(Resource.Id.row_pickerstudent_contactImage);

            txt.Text = lista[position].texto;
            if(!string.IsNullOrEmpty(lista[position].icono))
            {
                // One fixed substring of the icon URL is replaced with another before the result
                // is escaped and loaded.
                var urlImage = lista[position].icono.Replace("q10desarrollo", "q10academico");
                var callback = new PicassoCallback(contactImage);
                // LoadAgain repeats the same load into the same view with the same callback.
                callback.LoadAgain = () =>
                        JackApplication.PicassoInstance
                        .Load(System.Uri.EscapeUriString(urlImage))
                        .Transform(new RoundedTransformation())
                        .Into(contactImage, callback);
                JackApplication.PicassoInstance
                .Load(System.Uri.EscapeUriString(urlImage))
                .Transform(new RoundedTransformation())
                    .Into(contactImage, callback);
            }
            else
            {
                // 'F' selects the female placeholder; any other value selects the male one.
                int drawable = lista[position].genero == 'F' ? Resource.Drawable.incognito_icon_female : Resource.Drawable.incognito_icon_male;
                var callback = new PicassoCallback (contactImage);
                callback.LoadAgain = () => 
                        JackApplication.PicassoInstance.Load (drawable)
                        .Transform (new RoundedTransformation ())
                        .Into (contactImage, callback);
                JackApplication.PicassoInstance.Load (drawable)
                    .Transform (new RoundedTransformation ())
                    .Into (contactImage, callback);
            }
            return row;
        }

    }
}

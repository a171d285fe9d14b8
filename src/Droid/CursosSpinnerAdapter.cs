using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;

namespace DRAROLIO.Jack.Mobile.Droid
{
    /// <summary>
    /// Spinner adapter for the session picker, showing each session's title.
    /// </summary>
    class CursosSpinnerAdapter : BaseAdapter
    {
        Activity c;
        List<Horario> lista;

        public CursosSpinnerAdapter(Activity c, List<Horario> items)
        {
            this.c = c;
            this.lista = items;
        }

        public override int Count
        {
            get { return lista.Count; }
        }

        /// <summary>
        /// Returns the position itself, which is also the session's page in the pager.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            return position;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var row = convertView ?? c.LayoutInflater.Inflate(Resource.Layout.row_pickercurso, parent, false);
            row.FindViewById<TextView>(Resource.Id.row_pickercurso_texto).Text = lista[position].hor_descripcion;
            return row;
        }
    }
}

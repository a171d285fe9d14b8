/*
 * List adapter showing the names from a list of Programa, with each row's id taken from the
 * program's Id.
 */
using System.Collections.Generic;
using Android.Views;
using Android.Widget;

namespace DRAROLIO.Jack.Mobile.Droid
{
    public class ProgramasSedeAdapter : BaseAdapter
    {
        readonly List<Programa> items;

        public ProgramasSedeAdapter(List<Programa> items)
        {
            this.items = items;
        }

        /// <summary>
        /// convertView is ignored: every call inflates a new layout_row_programa row, attached to
        /// parent only for layout params, and fills nameText with Nombre.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var layoutInflater = LayoutInflater.From(parent.Context);
            var itemView = layoutInflater.Inflate(Resource.Layout.layout_row_programa, parent, false);

            itemView.FindViewById<TextView>(Resource.Id.nameText).Text = items[position].Nombre;
            return itemView;
        }

        #region implemented abstract members of BaseAdapter

        /// <summary>
        /// Both return the program's Id, so the id seen by list click handlers is the program's,
        /// not the row position.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            return items[position].Id;
        }

        public override long GetItemId(int position)
        {
            return items[position].Id;
        }

        public override int Count
        {
            get
            {
                return items.Count;
            }
        }

        #endregion
    }
}

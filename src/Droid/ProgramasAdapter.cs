/*
 * Feeds a list of programs to a RecyclerView, binding each row's name and description and raising
 * ItemClick with the tapped position. An empty list shows a single no-results row instead.
 */
using System;
using System.Collections.Generic;
using Android.Support.V7.Widget;
using Android.Views;

namespace DRAROLIO.Jack.Mobile.Droid
{
	public class ProgramasAdapter : RecyclerView.Adapter
	{
		private List<Programa> programas = null;

		public event EventHandler<int> ItemClick;

        public readonly string[] colors = { "#5C6BC0", "#9CCC65", "#4DD0E1", "#78909C", "#FF7043", "#42A5F5"};


        public ProgramasAdapter(List<Programa> programas)
		{
			this.programas = programas;
		}

        public override int GetItemViewType(int position)
        {
            // The view type depends only on whether the list is empty, never on position.
            if(this.programas.Count > 0)
            {
                return (int)ItemViewType.Normal;
            }

            return (int)ItemViewType.NotData;
        }

		public override RecyclerView.ViewHolder OnCreateViewHolder (ViewGroup parent, int viewType)
		{
            if (viewType == (int)ItemViewType.NotData)
            {
                View emptyRow = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.SinResultados, parent, false);
                // The empty row gets a LoadingViewHolder, which OnBindViewHolder leaves untouched.
                return new LoadingViewHolder(emptyRow);
            }
            View row = LayoutInflater.From (parent.Context).Inflate (Resource.Layout.RowProgramas, parent, false);

			// The row holder calls OnClick with its adapter position when tapped.
			return new SedesViewHolder (row, OnClick);
		}

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder.GetType() == typeof(SedesViewHolder))
            {
                var itemHolder = holder as SedesViewHolder;
                var program = this.programas[position];

                itemHolder.Title.Text = program.Nombre;
                itemHolder.Description.Text = program.Descripcion;
            }
        }

		public override int ItemCount
		{
			// Reports one row for an empty list so the no-results layout gets created; e.g. 0
			// programs gives 1, 4 gives 4.
			get { return programas.Count != 0 ? programas.Count : 1; }
		}
		void OnClick (int position)
		{
			// With no subscribers a tap is simply ignored.
			if (ItemClick != null)
				ItemClick (this, position);
		}
	}
}

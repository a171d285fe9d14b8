/*
 * Lists Sede items in a RecyclerView and opens SedesDetalleActivity with the Id of the tapped
 * item. SedesFragment requests the data from JackApplication.DataService and hands the list to
 * SedesLoaded, which builds a SedesAdapter on the UI thread and swaps the progress bar for the
 * list. The adapter shows a single loading row while the list is empty and loads each item's first
 * image through Picasso.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

using Newtonsoft.Json;
using Squareup.Picasso;


namespace DRAROLIO.Jack.Mobile.Droid
{
	public class SedesFragment : Android.Support.V4.App.Fragment
	{
		RecyclerView listaSedes;
		ProgressBar progress;

		public SedesFragment () 
		{
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView (inflater, container, savedInstanceState);
			var view = inflater.Inflate (Resource.Layout.SedesFragment, null);

			this.listaSedes = view.FindViewById<RecyclerView> (Resource.Id.list_sedes);
			this.progress = view.FindViewById<ProgressBar> (Resource.Id.progress);

			var layoutManager = new CustomLinearLayoutManager (this.Activity);
			this.listaSedes.SetLayoutManager (layoutManager);
			this.listaSedes.HasFixedSize = true;

			// SedesLoaded is passed to GetSedes and is also called with the task's result when the
			// task succeeds.
			JackApplication.DataService.GetSedes(null, this.SedesLoaded).ContinueWith(t => {

				if(t.Exception != null)
				{
					// The null-conditional skips the toast when the fragment has no activity;
					// network messages show as they are, and other errors show the task's own
					// exception message.
					this.Activity?.RunOnUiThread(() => {
						if(t.Exception.InnerException.Message.Contains("conexión a internet"))
						{
							Toast.MakeText(this.Activity, t.Exception.InnerException.Message, ToastLength.Long).Show();
						}
						else
						{
							Toast.MakeText(this.Activity, t.Exception.Message, ToastLength.Long).Show();
						}
					});

					return;
				}

				this.SedesLoaded(t.Result);
			});


			return view;
		}

		public void SedesLoaded(List<Sede> sedes)
		{
			this.Activity?.RunOnUiThread(() => {

				// Each call builds a new adapter, and its click handler looks up the Id by
				// position in this same list.
				var adapter = new SedesAdapter(sedes);
				this.listaSedes.SetAdapter(adapter);
				adapter.ItemClick += (sender, e) =>
				{
					var intent = new Intent(this.Activity, typeof(SedesDetalleActivity));
					intent.PutExtra("sede", sedes[e].Id);
					this.StartActivity(intent);
					return;
				};
				this.progress.Visibility = ViewStates.Gone;
				this.listaSedes.Visibility = ViewStates.Visible;
			});
		}
	}

	public class SedesAdapter : RecyclerView.Adapter
	{
		List<Sede> sedes;

		public event EventHandler<int> ItemClick;

		public SedesAdapter(List<Sede> sedes)
		{
			this.sedes = sedes;
		}

		public override int GetItemViewType (int position)
		{
			// Every position gets the same type, chosen only by whether the list has any items.
			return sedes.Count > 0? (int)ItemViewType.Normal : (int)ItemViewType.NotData;
		}

		public override RecyclerView.ViewHolder OnCreateViewHolder (ViewGroup parent, int viewType)
		{
			RecyclerView.ViewHolder holder;
			if (viewType == (int)ItemViewType.NotData) {
				holder = new LoadingViewHolder (LayoutInflater.From (parent.Context).Inflate (Resource.Layout.LoadingItem, parent, false));
			} else {
				// The holder receives OnClick, so tapping a row raises ItemClick with that row's
				// position.
				holder = new SedesViewHolder (LayoutInflater.From (parent.Context).Inflate (Resource.Layout.SedesItem, parent, false), OnClick);
			}

			return holder;
		}

		public override void OnBindViewHolder (RecyclerView.ViewHolder holder, int position)
		{
			// Loading rows carry no data and stay as inflated.
			if (holder.GetType () == typeof (SedesViewHolder)) {
				var vh = holder as SedesViewHolder;

				var sede = this.sedes [position];
				vh.Title.Text = sede.Nombre;
				vh.Description.Text = sede.Ubicacion;

				if (sede.Imagenes != null && sede.Imagenes.Count > 0) {
					// The callback gets a LoadAgain action that repeats this request for the
					// position captured at bind time.
					var callback = new PicassoCallback (vh.Image);
					var requiredPosition = position;
					callback.LoadAgain = () => {
						JackApplication.PicassoInstance.Load(System.Uri.EscapeUriString(this.sedes [requiredPosition].Imagenes [0])).Fit ().CenterCrop ().NoFade ().Into (vh.Image, callback);
					};

					JackApplication.PicassoInstance.Load(System.Uri.EscapeUriString(this.sedes [position].Imagenes [0])).Fit ().CenterCrop ().NoFade ().Into (vh.Image, callback);
				} else {
					// A reused row drops the picture, or the pending load, of the campus it showed.
					JackApplication.PicassoInstance.CancelRequest (vh.Image);
					vh.Image.SetImageBitmap (null);
				}
			}
		}

		public override int ItemCount {
			// An empty list still reports one item, the loading row: 0 items give a count of 1,
			// and 5 give 5.
			get { return this.sedes.Count == 0 ? 1 : this.sedes.Count; }
		}

		void OnClick (int position)
		{
			if (ItemClick != null)
				ItemClick (this, position);
		}
	}

	/// <summary>
	/// Values that GetItemViewType returns and OnCreateViewHolder compares against to choose the
	/// layout.
	/// </summary>
	public enum ItemViewType
	{
		Normal = 1,
		NotData = -1 
	}
}

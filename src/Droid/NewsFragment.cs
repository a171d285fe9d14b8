using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace DRAROLIO.Jack.Mobile.Droid
{
    /// <summary>
    /// The news list of layout_news: pages of PaginationService.PAGE_SIZE news, the first one from
    /// the cache and then refreshed, with ad cards among them. Opened from a notification
    /// (NewsActivity.RefreshNotification) it asks the server at once.
    /// </summary>
    public class NewsFragment : Android.Support.V4.App.Fragment
    {
        RecyclerView listaNoticias;
        ProgressBar progress;
        PaginationService<News> servicio;
        NewsAdapter adapter;
        bool recargar;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.NewsFragment, container, false);
            listaNoticias = view.FindViewById<RecyclerView>(Resource.Id.rvNews);
            progress = view.FindViewById<ProgressBar>(Resource.Id.progress);
            listaNoticias.SetLayoutManager(new LinearLayoutManager(Activity));

            servicio = new PaginationService<News>((page, size, fromCache) => JackApplication.DataService.GetNews(page, size, fromCache, NewsUpdated));
            adapter = new NewsAdapter(servicio);
            adapter.LoadMore += (sender, e) => CargarNoticias(false);

            CargarNoticias(((NewsActivity)Activity).RefreshNotification);
            return view;
        }

        /// <summary>
        /// Loads the next page, or page 1 again from the server when refrescar is set, and puts ad
        /// placeholders among the new items.
        /// </summary>
        async void CargarNoticias(bool refrescar)
        {
            if (servicio.IsBusy)
                return;
            recargar &= !refrescar;

            int ultimo = refrescar ? 0 : servicio.LoadedItems.Count;
            try
            {
                if (refrescar)
                    await servicio.Refresh();
                else
                    await servicio.LoadMoreItems();
            }
            catch (Exception ex)
            {
                ((JackApplication)Activity.Application).LogException(ex);
                Toast.MakeText(Activity, ex.Message.Contains("conexión a internet") ? ex.Message : "Ocurrió un error al consultar las noticias", ToastLength.Long).Show();
                return;
            }

            AdsService.InsertAdPlaceholders(servicio, ultimo);
            progress.Visibility = ViewStates.Gone;
            if (listaNoticias.GetAdapter() == null)
                listaNoticias.SetAdapter(adapter);
            else
                adapter.NotifyDataSetChanged();
            if (recargar)
                CargarNoticias(true);
        }

        /// <summary>
        /// The server's page 1 after the cached one was shown; it arrives off the UI thread. Pages
        /// loaded or loading after the cached one may repeat or miss its items, so then the list
        /// is loaded again from the server, at once or when the page under way is in.
        /// </summary>
        void NewsUpdated(List<News> news)
        {
            Activity.RunOnUiThread(() =>
            {
                if (servicio.IsBusy || servicio.LoadedItems.Count(n => n.Id != -2) > PaginationService<News>.PAGE_SIZE)
                {
                    recargar = true;
                    CargarNoticias(true);
                    return;
                }
                servicio.SetInitialData(news);
                AdsService.InsertAdPlaceholders(servicio, 0);
                adapter.NotifyDataSetChanged();
            });
        }
    }

    /// <summary>
    /// News rows, ad cards for the placeholders (Id -2), and while more pages exist a last loading
    /// row whose binding asks for the next page.
    /// </summary>
    public class NewsAdapter : RecyclerView.Adapter
    {
        const int TipoAnuncio = 2;

        readonly PaginationService<News> servicio;

        public event EventHandler LoadMore;

        public NewsAdapter(PaginationService<News> servicio)
        {
            this.servicio = servicio;
        }

        public override int GetItemViewType(int position)
        {
            if (position == servicio.LoadedItems.Count)
                return (int)ItemViewType.NotData;
            return servicio.LoadedItems[position].Id == -2 ? TipoAnuncio : (int)ItemViewType.Normal;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var inflater = LayoutInflater.From(parent.Context);
            if (viewType == (int)ItemViewType.NotData)
                return new LoadingViewHolder(inflater.Inflate(Resource.Layout.row_news_cargando, parent, false));
            if (viewType == TipoAnuncio)
                return new AdsViewHolder(inflater.Inflate(Resource.Layout.row_news_ads, parent, false));
            return new SedesViewHolder(inflater.Inflate(Resource.Layout.row_news, parent, false), position => { });
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is SedesViewHolder)
            {
                var vh = (SedesViewHolder)holder;
                var noticia = servicio.LoadedItems[position];
                vh.Title.Text = noticia.Title;
                vh.Description.Text = noticia.Description;
            }
            else if (holder is AdsViewHolder)
            {
                // The ad's address goes in the image's Tag, which the holder opens on a tap.
                var ah = (AdsViewHolder)holder;
                var ad = AdsService.GetAd();
                ah.Description.Text = ad.Description;
                ah.Image.Tag = ad.Url;
                JackApplication.PicassoInstance.Load(ad.PhotoUrl).Into(ah.Image);
            }
            else if (LoadMore != null)
                LoadMore(this, EventArgs.Empty);
        }

        public override int ItemCount
        {
            get { return servicio.LoadedItems.Count + (servicio.CanLoadMore ? 1 : 0); }
        }
    }
}

/*
 * Shows one Programa as a tabbed pager of four fragments built from it. The program comes from the
 * constructor or, when that is absent, from DataService by the id in the host intent's "programa"
 * extra. Either way LoadData stores it and rebuilds the title, adapter and tabs on the UI thread.
 */
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Support.V4.View;
using System;

namespace DRAROLIO.Jack.Mobile.Droid
{
    public class ProgramasDetalleFragment : Fragment
    {
        Programa programa;
        ViewPager viewPager;
        Android.Support.Design.Widget.TabLayout tabs;

        /// <summary>
        /// Used when Android re-creates the fragment; programa is then null, so OnCreateView
        /// fetches it by id (0 when the extra is missing).
        /// </summary>
        public ProgramasDetalleFragment()
        {
        }

        public ProgramasDetalleFragment(Programa programa)
        {
            this.programa = programa;
        }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = inflater.Inflate(Resource.Layout.layout_programas_detalle, null);
            viewPager = view.FindViewById<ViewPager>(Resource.Id.view_pager);
            tabs = view.FindViewById<Android.Support.Design.Widget.TabLayout>(Resource.Id.tabs);

            var pro_id = Activity.Intent.GetIntExtra("programa", 0);

            // LoadData is passed to GetPrograma and is also called with the task's result. Each
            // call builds a new adapter, so a repeated call replaces the tabs rather than adding
            // to them. On failure, only the first inner exception's message is shown.
            if (programa != null)
                LoadData(programa);
            else
                JackApplication.DataService.GetPrograma(pro_id, LoadData).ContinueWith(t =>
                {
                    if (t.Exception != null)
                    {
                        Activity?.RunOnUiThread(() => Toast.MakeText(Activity, t.Exception.InnerExceptions[0].Message, ToastLength.Short).Show());
                        return;
                    }
                    LoadData(t.Result);
                });

            return view;
        }

        /// <summary>
        /// May be called from a background thread; all view work is posted to the UI thread, and
        /// skipped when the activity is gone.
        /// </summary>
        private void LoadData(Programa prog)
        {
            this.programa = prog;
            Activity?.RunOnUiThread(new Action(() =>
            {
                Activity.Title = programa.Nombre;
                // The old listener is removed before the pager and tabs are reset. The adapter is
                // attached as listener only after every tab has its custom view.
                tabs.SetOnTabSelectedListener(null);
                var adapter = new GenericFragmentPagerAdapter(Activity.SupportFragmentManager, viewPager, new Fragment[] { new ProgramaDetalleDescripcionFragment(programa), new ProgramaDetallePerfilEgresadoFragment(programa), new ProgramaDetallePlanEstudiosFragment(programa), new ProgramaDetalleSedesFragment(programa) });

                viewPager.Adapter = adapter;
                tabs.SetupWithViewPager(viewPager);

                for (int i = 0; i < tabs.TabCount; i++)
                {
                    tabs.GetTabAt(i).SetCustomView(adapter.GetCustomTabView(Activity, i));
                }

                tabs.SetOnTabSelectedListener(adapter);
            }));
        }
    }
}

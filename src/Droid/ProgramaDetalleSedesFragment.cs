/*
 * Lists the campuses where a programme is taught, each as a tappable row that opens
 * SedesDetalleActivity with the campus id. The programme's Sedes ids go to DataService.GetSedes.
 * It returns the cached rows, or downloaded ones when the cache is empty, and may later invoke the
 * callback with fresh server data. Both paths end in UpdateInfo, which rebuilds the list. A
 * programme with no campuses hides the list layout.
 */
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DRAROLIO.Jack.Mobile.Droid
{
    public class ProgramaDetalleSedesFragment : Fragment
    {
        Programa programa;
        LinearLayout sedes;

        public ProgramaDetalleSedesFragment() { }

        public ProgramaDetalleSedesFragment(Programa programa)
		{
			this.programa = programa;
			// Android gives the Arguments back to a fragment it recreates without the programme.
			Arguments = new Bundle();
			Arguments.PutString("programa", JsonConvert.SerializeObject(programa));
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);
			programa = programa ?? JsonConvert.DeserializeObject<Programa>(Arguments.GetString("programa"));
			View view = inflater.Inflate(Resource.Layout.programas_detalle_layout_sedes, null);

            sedes = view.FindViewById<LinearLayout>(Resource.Id.programas_detalle_sedes_items);

            if (programa.Sedes.Count > 0)
            {
                // The callback fires only when cached rows were found and the later download
                // succeeds. It replaces the list with the fresh campuses, filtered to these ids.
                JackApplication.DataService.GetSedes(programa.Sedes.ToArray(), (s) => {
                    UpdateInfo(inflater, s);
                })
                .ContinueWith(t => {
                    
                    if (t.Exception != null)
                    {
                        // Only the first inner exception's message is shown. It appears on the UI
                        // thread, and only while the fragment still has an activity.
                        var message = t.Exception.InnerExceptions[0].Message;
                        Activity?.RunOnUiThread(() =>
                        {
                            Toast.MakeText(this.Activity, message, ToastLength.Short).Show();
                        });
                    }
                    else
                    {
                        // t.Result is read only on success, and UpdateInfo moves to the UI thread
                        // itself.
                        UpdateInfo(inflater, t.Result);
                    }
                });
            }
            else
            {
                sedes.Visibility = ViewStates.Gone;
            }

			return view;
		}

        /// <summary>
        /// Both the cached and the refreshed results arrive off the UI thread, so all view changes
        /// go through RunOnUiThread; a fragment whose activity is gone has none and skips them.
        /// </summary>
        private void UpdateInfo(LayoutInflater inflater , List<Sede> sedesList)
        {
            Activity?.RunOnUiThread(() =>
            {
                // Clearing first lets the later refresh callback replace the rows from the first
                // call instead of appending to them.
                sedes.RemoveAllViews();
                
                foreach (var sede in sedesList)
                {
                    var sedesView = inflater.Inflate(Resource.Layout.programas_detalle_layout_sede_item, null);

                    sedesView.FindViewById<TextView>(Resource.Id.programas_detalle_sede).Text = sede.Nombre;

                    sedesView.Click += (sender, e) =>
                    {
                        var intent = new Intent(this.Activity, typeof(SedesDetalleActivity));
                        // Each handler captures its own sede, so a tap passes that row's Id under
                        // the "sede" extra.
                        intent.PutExtra("sede", sede.Id);
                        StartActivity(intent);
                    };
                    sedesView.Clickable = true;
                    // Rows are inflated with a null parent, so their layout params are set here to
                    // fill the width.
                    sedesView.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

                    sedes.AddView(sedesView);
                }
            });
            
        }
	}
}

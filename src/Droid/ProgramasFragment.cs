/*
 * Shows a spinner while DataService.GetProgramas loads programs, then fills a RecyclerView through
 * ProgramasAdapter. A tapped row opens ProgramasDetalleActivity with that program's Id.
 * ProgramasLoaded is both handed to GetProgramas and called with the task's result. Each call
 * builds a new adapter, so a later call replaces the list.
 */
using System;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Support.V4.App;
using System.Collections.Generic;
using System.Threading.Tasks;
using Java.Lang;
using Java.Util;

namespace DRAROLIO.Jack.Mobile.Droid
{
    public class ProgramasFragment : Fragment
    {
        private RecyclerView listaProgramas;
        private ProgressBar progress;

        public ProgramasFragment() { }


        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            View ret = inflater.Inflate(Resource.Layout.ProgramasActivity, null);
            this.listaProgramas = ret.FindViewById<RecyclerView>(Resource.Id.rvProgramas);
            this.progress = ret.FindViewById<ProgressBar>(Resource.Id.myProgressBar);

            LinearLayoutManager LayoutManager = new LinearLayoutManager(Activity);
            listaProgramas.SetLayoutManager(LayoutManager);

            
            // Called with null where SedesDetalleFragment passes an array of program ids.
            JackApplication.DataService.GetProgramas(null, ProgramasLoaded).ContinueWith(
                (Task<List<Programa>> t) => {
                    // On failure, an inner message mentioning "conexión a internet" is shown,
                    // otherwise the task's aggregate message. ProgramasLoaded is skipped, so the
                    // spinner stays and the list stays hidden.
                    if (t.Exception != null)
                    {
                        // Activity is null once the fragment is detached, so late results are
                        // dropped.
                        Activity?.RunOnUiThread(() => {
                            if (t.Exception.InnerException.Message.Contains("conexión a internet"))
                            {
                                Toast.MakeText(Activity, t.Exception.InnerException.Message, ToastLength.Long).Show();
                            }
                            else
                            {
                                Toast.MakeText(Activity, t.Exception.Message, ToastLength.Long).Show();
                            }
                          });
                        
                        return;
                    }
                    ProgramasLoaded(t.Result);
                }
            );
            

            return ret;
        }

        private void ProgramasLoaded(List<Programa> programas)
        {
            Activity?.RunOnUiThread(() => {
                progress.Visibility = ViewStates.Gone;
                listaProgramas.Visibility = ViewStates.Visible;
                ProgramasAdapter adapter = new ProgramasAdapter(programas);
                listaProgramas.SetAdapter(adapter);
                // The handler indexes the list captured with this adapter, so a position matches
                // the data the rows were bound from.
                adapter.ItemClick += delegate (object sender, int e)
                {
                    
                    Intent intent = new Intent(Activity, typeof(ProgramasDetalleActivity));
                    // The detail screen receives the program's Id in the extra "programa".
                    intent.PutExtra("programa", programas[e].Id);
                    StartActivity(intent);
                };
            
            });
        }

        
    }
}

using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;

namespace DRAROLIO.Jack.Mobile.Droid
{
    /// <summary>
    /// Grades of a group ("planAcademico" and "nombreGrupo" extras), one pager page per student of
    /// its "Inicial" table; the pages share the tables and the current view kept here.
    /// </summary>
    [Activity(Label = "Notas", ScreenOrientation = ScreenOrientation.Portrait)]
    public class EvaluacionesDetalleActivity : BaseActivity
    {
        public ConfiguracionEvaluacion info;
        public ConfiguracionEvaluacion infoAsistencia;
        public string vistaActual = "Inicial";
        public bool mostrandoAuditoria = false;

        public ViewPager viewPager;
        private int planAcademico;

        protected override int LayoutResource
        {
            get
            {
                return Resource.Layout.activity_evaluaciones_detalle;
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Title = Intent.GetStringExtra("nombreGrupo");
            planAcademico = Intent.GetIntExtra("planAcademico", 0);
            viewPager = FindViewById<ViewPager>(Resource.Id.viewpagerEvaluaciones);
            var progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);

            CargarNotas(() =>
            {
                if (info.Estudiantes.Count == 0)
                {
                    Toast.MakeText(this, "El curso actual no tiene estudiantes activos en el momento", ToastLength.Long).Show();
                    Finish();
                    return;
                }

                progressBar.Visibility = ViewStates.Gone;
                viewPager.Adapter = new EvaluacionesPagerAdapter(SupportFragmentManager, info.Estudiantes.Count);
                InvalidateOptionsMenu();
            });
        }

        /// <summary>
        /// Fetches the group's "Inicial" table into info and then runs cargada on the UI thread; a
        /// failure says so and closes the screen.
        /// </summary>
        void CargarNotas(Action cargada)
        {
            new EvaluacionesService(JackApplication.AplentId).GetTablaEvaluacion(planAcademico, "Inicial", Settings.IdSesion).ContinueWith(t =>
            {
                RunOnUiThread(() =>
                {
                    if (t.Exception != null)
                    {
                        ((JackApplication)Application).LogException(t.Exception);
                        if (t.Exception.InnerException.Message.Contains("conexión a internet"))
                            Toast.MakeText(this, t.Exception.InnerException.Message, ToastLength.Long).Show();
                        else
                            Toast.MakeText(this, "Ocurrió un error al consultar las notas del grupo", ToastLength.Long).Show();
                        Finish();
                        return;
                    }

                    // The pages and the save calls read the session and plan from the table.
                    info = t.Result;
                    info.IdSesion = Settings.IdSesion;
                    info.plaaca_consecutivoP = planAcademico;
                    cargada();
                });
            });
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            menu.Add(1, 1, 1, "Auditoría");
            if (info != null && info.ConEstudiantesNoFormalizados)
                menu.Add(1, 2, 2, "Estudiantes no formalizados");
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    Finish();
                    return true;
                case 1:
                    // Shows or hides who changed each value and when, on the kept pages.
                    mostrandoAuditoria = !mostrandoAuditoria;
                    for (int i = viewPager.CurrentItem - 1; i <= viewPager.CurrentItem + 1; i++)
                    {
                        var f = Pagina(i);
                        if (f != null && mostrandoAuditoria)
                            f.ExpandAuditoria();
                        else if (f != null)
                            f.CollapseAuditoria();
                    }
                    return true;
                case 2:
                    var intent = new Intent(this, typeof(EstudiantesNoFormalizadosActivity));
                    intent.PutExtra("planAcademico", planAcademico);
                    StartActivity(intent);
                    return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// FragmentPagerAdapter tags its fragments "android:switcher:&lt;pager
        /// id&gt;:&lt;position&gt;"; a page that is not kept gives null.
        /// </summary>
        EvaluacionesDetalleEstudianteFragment Pagina(int posicion)
        {
            return (EvaluacionesDetalleEstudianteFragment)SupportFragmentManager.FindFragmentByTag("android:switcher:" + Resource.Id.viewpagerEvaluaciones + ":" + posicion);
        }

        /// <summary>
        /// Redraws the pages either side of the current one, so they show the current view too.
        /// </summary>
        public void UpdateActiveFragments()
        {
            Pagina(viewPager.CurrentItem - 1)?.Update();
            Pagina(viewPager.CurrentItem + 1)?.Update();
        }

        /// <summary>
        /// Stores the changed table of the given view and redraws every kept page through
        /// GetItemPosition.
        /// </summary>
        public void Update(ConfiguracionEvaluacion infoModificada, string vista)
        {
            if (vista == "Asistencia")
                infoAsistencia = infoModificada;
            else
                info = infoModificada;
            vistaActual = vista;
            viewPager.Adapter.NotifyDataSetChanged();
        }

        /// <summary>
        /// From the attendance view Back returns to the grades, fetched again since the attendance
        /// changes their absence totals.
        /// </summary>
        public override void OnBackPressed()
        {
            if (vistaActual == "Asistencia" && viewPager.Adapter != null)
                CargarNotas(() => Update(info, "Inicial"));
            else
                base.OnBackPressed();
        }
    }
}

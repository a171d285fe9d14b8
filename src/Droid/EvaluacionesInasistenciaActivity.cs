using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;
using DRAROLIO.Jack.Mobile.Droid.Code.Evaluaciones.Tabs;

namespace DRAROLIO.Jack.Mobile.Droid
{
    /// <summary>
    /// One student of a group ("planAcademico" and "nombreGrupo" extras) at a time, picked in the
    /// student spinner, with a grades tab and an attendance tab. The tabs fetch the student's own
    /// tables, whose only row is that student, and cache them here until another student is picked.
    /// </summary>
    [Activity(Label = "Notas e inasistencias", ScreenOrientation = ScreenOrientation.Portrait)]
    public class EvaluacionesInasistenciaActivity : BaseActivity, TabLayout.IOnTabSelectedListener
    {
        public ConfiguracionEvaluacion infoEvaluacion { get; set; }
        public ConfiguracionEvaluacion infoAsistencia { get; set; }
        public int PlanAcademico;
        public string MatriculaPlan;
        public List<InfoEstudiante> info;
        public int indiceEstudiante;

        public View container;
        public View progressBar;
        public TabLayout tabs;
        public View separator;

        protected override int LayoutResource
        {
            get { return Resource.Layout.activity_evaluaciones_inasistencia; }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Title = Intent.GetStringExtra("nombreGrupo");
            PlanAcademico = Intent.GetIntExtra("planAcademico", 0);
            container = FindViewById(Resource.Id.container);
            progressBar = FindViewById(Resource.Id.progressBar);
            tabs = FindViewById<TabLayout>(Resource.Id.tabs);
            separator = FindViewById(Resource.Id.separator);
            var spinner = FindViewById<Spinner>(Resource.Id.spinnerEstudiantes);

            tabs.AddTab(tabs.NewTab().SetText("Notas"));
            tabs.AddTab(tabs.NewTab().SetText("Inasistencias"));
            tabs.SetOnTabSelectedListener(this);

            new EvaluacionesService(JackApplication.AplentId).GetInfoEstudiante(PlanAcademico).ContinueWith(t =>
            {
                RunOnUiThread(() =>
                {
                    if (t.Exception != null)
                    {
                        ((JackApplication)Application).LogException(t.Exception);
                        if (t.Exception.InnerException.Message.Contains("conexión a internet"))
                            Toast.MakeText(this, t.Exception.InnerException.Message, ToastLength.Long).Show();
                        else
                            Toast.MakeText(this, "Ocurrió un error al consultar los estudiantes del grupo", ToastLength.Long).Show();
                        Finish();
                        return;
                    }

                    info = t.Result;
                    if (info.Count == 0)
                    {
                        Toast.MakeText(this, "El curso actual no tiene estudiantes activos en el momento", ToastLength.Long).Show();
                        Finish();
                        return;
                    }

                    var estudiantes = new JavaList<DataEstudiantes>();
                    for (int i = 0; i < info.Count; i++)
                        estudiantes.Add(new DataEstudiantes(i, info[i].per_nombre_completo, info[i].UrlFoto, null, info[i].per_genero));

                    // The spinner selects its first student once its adapter is set, which loads
                    // the first tab.
                    spinner.ItemSelected += (sender, e) =>
                    {
                        indiceEstudiante = e.Position;
                        MatriculaPlan = info[e.Position].matpla_consecutivoP.ToString();
                        infoEvaluacion = infoAsistencia = null;
                        MostrarTab(tabs.SelectedTabPosition);
                    };
                    spinner.Adapter = new EstudiantesSpinnerAdapter(this, estudiantes);
                });
            });
        }

        /// <summary>
        /// A new fragment reads the cached table, or fetches it when there is none; the tabs keep
        /// their indiceEstudiante at 0, the only row of the student's tables.
        /// </summary>
        void MostrarTab(int posicion)
        {
            Android.Support.V4.App.Fragment fragment = posicion == 0 ? new EvaluacionesFragmentTest() : new InasistenciasFragment();
            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.container, fragment).Commit();
        }

        /// <summary>
        /// Called by the attendance tab when a save cancelled the student: the grades change with
        /// it, so they are fetched again, and the attendance tab is redrawn from the changed table.
        /// </summary>
        public void Update(ConfiguracionEvaluacion infoModificada, int indice)
        {
            infoAsistencia = infoModificada;
            infoEvaluacion = null;
            MostrarTab(tabs.SelectedTabPosition);
        }

        public void OnTabSelected(TabLayout.Tab tab)
        {
            if (MatriculaPlan != null)
                MostrarTab(tab.Position);
        }

        public void OnTabUnselected(TabLayout.Tab tab)
        {
        }

        public void OnTabReselected(TabLayout.Tab tab)
        {
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}

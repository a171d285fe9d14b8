/*
 * Hosts a pager of attendance pages, one for each schedule entry passed in as JSON, and opens it
 * at the page given by indiceHorario. The arrows and the fragments' spinners move the pager, and
 * every page change recomputes which arrows show. Fragments read horarios, infoAsistencia and the
 * two index fields from here. Once a fragment reports a cancellation through Update, updateInfo is
 * set, and leaving the screen then returns an Ok result instead of just finishing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using DRAROLIO.Jack.Mobile.Droid.Code.Evaluaciones.Tabs;

namespace DRAROLIO.Jack.Mobile.Droid
{
    [Activity(Label = "Inasistencias", ScreenOrientation = ScreenOrientation.Portrait)]
    public class InasistenciasDetalleActivity : BaseActivity, ViewPager.IOnPageChangeListener
    {
        /// <summary>
        /// Filled in OnCreate from the "horarios" extra. Its count fixes the number of pages, and
        /// fragments index into it by page position.
        /// </summary>
        public List<Horario> horarios = new List<Horario>();
        
        /// <summary>
        /// Set only by Update after a cancellation. Fragments read it in UpdateEstudiante, together
        /// with indiceEstudiante and indiceColumna.
        /// </summary>
        public ConfiguracionEvaluacion infoAsistencia;
        public int indiceEstudiante = 0; 
        public int indiceColumna = 0;
        public string vistaActual = "Asistencia";
        public bool mostrandoAuditoria = false;

        public DateTime fechaHorarioCurso;

        /// <summary>
        /// Once true, both ways out go through SetResult(Ok), so the caller can tell that data
        /// changed.
        /// </summary>
        public bool updateInfo = false;

        protected override int LayoutResource
        {
            get
            {
                return Resource.Layout.activity_inasistencia_detalle;
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            int id = item.ItemId;

            // The toolbar's home button follows the same rule as OnBackPressed. After Update it
            // returns Ok with an "info" extra holding the JSON of an empty list. Otherwise it
            // calls Finish without setting a result.
            if (id == Android.Resource.Id.Home)
            {
                if (updateInfo)
                {
                    Android.Content.Intent intent = new Android.Content.Intent();
                    List<InfoEstudiante> estudiantes = new List<InfoEstudiante>();
                    intent.PutExtra("info", JsonConvert.SerializeObject(estudiantes));
                    SetResult(Android.App.Result.Ok, intent);
                    base.OnBackPressed();
                    return true;
                }
                else
                    Finish();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        public CursosActivity Evaluaciones
        {
            get;
        }
       
        private ImageView botonAtras;
        private ImageView botonSiguiente;
        public ViewPager viewPager;

        /// <summary>
        /// Redraws the chosen student on the pages just before and after the current one. The tags
        /// follow the FragmentPagerAdapter pattern "android:switcher:&lt;pager
        /// id&gt;:&lt;position&gt;". A page that has not been created yet gives null and is
        /// skipped, and at position 0 the tag for -1 finds nothing.
        /// </summary>
        public void UpdateActiveFragments()
        {
            // Adyacentes
            InasistenciasDetalleFragment f = (InasistenciasDetalleFragment)SupportFragmentManager.FindFragmentByTag("android:switcher:" + Resource.Id.viewpagerInasitencias + ":" + (viewPager.CurrentItem - 1));
            InasistenciasDetalleFragment f1 = (InasistenciasDetalleFragment)SupportFragmentManager.FindFragmentByTag("android:switcher:" + Resource.Id.viewpagerInasitencias + ":" + (viewPager.CurrentItem + 1));

            if (f != null)
                f.UpdateEstudiante();
            if (f1 != null)
                f1.UpdateEstudiante();
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Title = this.Intent.GetStringExtra("nombreGrupo");
            int indice = Intent.GetIntExtra("indiceHorario", 0);

            horarios = JsonConvert.DeserializeObject<List<Horario>>(this.Intent.GetStringExtra("horarios"));
            // DateTime.Parse throws if the extra is missing or is not a date, and that happens
            // before any view is set up.
            fechaHorarioCurso = DateTime.Parse(this.Intent.GetStringExtra("fechaHorario"));


            botonAtras = FindViewById<ImageView>(Resource.Id.imgBackButtonDetalleInasistencia);
            botonSiguiente = FindViewById<ImageView>(Resource.Id.imgNextDetalleInasistencia);
            viewPager = FindViewById<ViewPager>(Resource.Id.viewpagerInasitencias);

            // The page count is fixed here at horarios.Count, and each page builds its own
            // fragment from its position.
            viewPager.Adapter = new InasistenciasPagerAdapter(SupportFragmentManager, horarios.Count);
            viewPager.SetCurrentItem(indice, false);


            // The arrows are set to match the starting page before any page change event arrives.
            CheckButtonsVisibility();
            botonAtras.Click += delegate
            {
                viewPager.SetCurrentItem(viewPager.CurrentItem - 1, true);
            };
            botonSiguiente.Click += delegate
            {
                viewPager.SetCurrentItem(viewPager.CurrentItem + 1, true);
            };
            viewPager.AddOnPageChangeListener(this);
        }

        void CheckButtonsVisibility()
        {
            // With a single page both arrows are hidden, because position 0 is also the last one.
            botonAtras.Visibility = viewPager.CurrentItem == 0 ? ViewStates.Invisible : ViewStates.Visible;
            botonSiguiente.Visibility = viewPager.CurrentItem == viewPager.Adapter.Count - 1 ? ViewStates.Invisible : ViewStates.Visible;
        }

        public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
        {

        }

        public void OnPageScrollStateChanged(int state)
        {

        }

        public void OnPageSelected(int position)
        {
            CheckButtonsVisibility();
        }

        /// <summary>
        /// Called from a fragment's spinner. The visibility check also runs here, after the jump
        /// without animation.
        /// </summary>
        public void ChangeDate(int position)
        {
            viewPager.SetCurrentItem(position, false);
            CheckButtonsVisibility();
        }

        /// <summary>
        /// Notifying the adapter makes the pager call GetItemPosition on each live fragment, and
        /// that call reloads the page from the service.
        /// </summary>
        public void Update(ConfiguracionEvaluacion infoModificada)
        {
            this.infoAsistencia = infoModificada;
            updateInfo = true;
            this.viewPager.Adapter.NotifyDataSetChanged();
        }

        public override void OnBackPressed()
        {
            if (updateInfo)
            {
                Android.Content.Intent intent = new Android.Content.Intent();
                List<InfoEstudiante> estudiantes = new List<InfoEstudiante>();
                intent.PutExtra("info", JsonConvert.SerializeObject(estudiantes));
                SetResult(Android.App.Result.Ok, intent);
                base.OnBackPressed();
            }
            else
                this.Finish();
        }
    }
}

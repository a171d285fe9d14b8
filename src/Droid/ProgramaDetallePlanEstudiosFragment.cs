/*
 * Builds the programme's study plan view. For each period it inflates a block with the period's
 * description and a list of its subjects, then appends that block to the content layout. The
 * programme comes from the constructor or, after recreation, from the JSON in Arguments. A null or
 * empty plan shows the no-records message and hides the item container instead.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Net;
using Newtonsoft.Json;

namespace DRAROLIO.Jack.Mobile.Droid
{
    public class ProgramaDetallePlanEstudiosFragment : Fragment
    {
        Programa programa;

        public ProgramaDetallePlanEstudiosFragment() { }

        public ProgramaDetallePlanEstudiosFragment(Programa programa)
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
			View view = inflater.Inflate(Resource.Layout.programas_detalle_layout_plan_estudios, null);

			var contenido = view.FindViewById<LinearLayout>(Resource.Id.programas_detalle_plan_contenido);
			var contenedorItems = view.FindViewById<LinearLayout>(Resource.Id.programas_detalle_pref_contenido);
			var noRegistros = view.FindViewById<TextView>(Resource.Id.programas_detalle_perfil_no_registros);

			if (programa.PlanEstudio == null || programa.PlanEstudio.Count == 0) {
				noRegistros.Visibility = ViewStates.Visible;
				contenedorItems.Visibility = ViewStates.Gone;
				return view;
			}

			foreach (var periodo in programa.PlanEstudio) {
				var itemView = inflater.Inflate(Resource.Layout.programas_detalle_layout_plan_estudios_periodo, null);
				itemView.FindViewById<TextView>(Resource.Id.programas_detalle_plan_item_descripcion).Text = periodo.Descripcion;

				var planEstudios = itemView.FindViewById<LinearLayout>(Resource.Id.programas_detalle_plan_item_lista);
				// i counts subjects within one period and restarts at 0 for each period, so
				// shading alternates per period.
				int i = 0;
				foreach (var plan in periodo.Items) {
					var planEstudioView = inflater.Inflate(Resource.Layout.programas_detalle_layout_plan_estudios_item, null);
					var item = planEstudioView.FindViewById<TextView>(Resource.Id.programa_detalle_plan_item_materia);
					item.Text = plan.Descripcion;
					// Even positions get the light grey background: subjects 0, 2 and 4 are
					// shaded, while 1 and 3 keep the layout's default.
					if(i % 2 == 0)
						item.SetBackgroundColor(Color.ParseColor("#EEEEEE"));
					planEstudios.AddView(planEstudioView);
					i++;
				}
				// The period block is added only after its subject list has been filled.
				contenido.AddView(itemView);
			}
			return view;
		}
	}
}

/*
 * Shows a programme's graduate profile text. When the fragment is recreated without the programme,
 * it is restored from the JSON in Arguments. A null or empty profile shows the no-records message
 * and hides the content block instead.
 */
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;

namespace DRAROLIO.Jack.Mobile.Droid
{
    public class ProgramaDetallePerfilEgresadoFragment : Fragment
    {
        Programa programa;

        public ProgramaDetallePerfilEgresadoFragment() { }

        public ProgramaDetallePerfilEgresadoFragment(Programa programa)
		{
			this.programa = programa;
			// Android gives the Arguments back to a fragment it recreates without the programme.
			Arguments = new Bundle();
			Arguments.PutString("programa", JsonConvert.SerializeObject(programa));
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);
			// The field is set only by the programme constructor; otherwise the JSON stored in
			// Arguments is deserialized.
			programa = programa ?? JsonConvert.DeserializeObject<Programa>(Arguments.GetString("programa"));
			View view = inflater.Inflate(Resource.Layout.programas_detalle_layout_perfil_egresado, null);

			var perfil = view.FindViewById<TextView>(Resource.Id.programas_detalle_perfil);
			var contenido = view.FindViewById<LinearLayout>(Resource.Id.programas_detalle_pref_contenido);
			var noRegistros = view.FindViewById<TextView>(Resource.Id.programas_detalle_perfil_no_registros);

			// This returns early, so the profile TextView is never given text in this case.
			if (string.IsNullOrEmpty(programa.PerfilEgresado))
			{
				noRegistros.Visibility = ViewStates.Visible;
				contenido.Visibility = ViewStates.Gone;
				return view;
			}
			perfil.Text = programa.PerfilEgresado;
			return view;
		}
	}
}

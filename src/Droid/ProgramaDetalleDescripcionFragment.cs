using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;

namespace DRAROLIO.Jack.Mobile.Droid
{
    /// <summary>
    /// Shows the programme's name and description; the programme is kept in Arguments too, so a
    /// fragment recreated by the system through the parameterless constructor still has it.
    /// </summary>
    public class ProgramaDetalleDescripcionFragment : Fragment
    {
        Programa programa;

        public ProgramaDetalleDescripcionFragment() { }

        public ProgramaDetalleDescripcionFragment(Programa programa)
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
			// Inflating with a null parent drops the layout parameters of the root element.
			View view = inflater.Inflate(Resource.Layout.programas_detalle_layout_descripcion, null);

			var titulo = view.FindViewById<TextView>(Resource.Id.programas_detalle_titulo);
			var descripcion = view.FindViewById<TextView>(Resource.Id.programas_detalle_descripcion);

			titulo.Text = programa.Nombre;
			descripcion.Text = programa.Descripcion;

			return view;
		}
	}
}

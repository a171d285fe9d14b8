using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace DRAROLIO.Jack.Mobile.Droid
{
    /// <summary>
    /// The parameterless constructor leaves programa null, so a fragment recreated by the system
    /// would fail in OnCreateView.
    /// </summary>
    public class ProgramaDetalleDescripcionFragment : Fragment
    {
        Programa programa;

        public ProgramaDetalleDescripcionFragment() { }

        public ProgramaDetalleDescripcionFragment(Programa programa)
		{
			this.programa = programa;
		}
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);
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

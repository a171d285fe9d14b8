/*
 * Feeds a RecyclerView with one row per evaluation column of a single student's grades, all read
 * from a ConfiguracionEvaluacion. A column of Tipo "PromedioParametro" gets a grouped row that
 * shows its average and inflates a detail row for each child column into that row's container. Any
 * other column gets a single detail row. Grades are formatted with FormatoNotas and colored
 * against NotaMinimaAprobacion. An editable cell opens EditNoteDialog when clicked, and a locked
 * cell with a justification shows it in a toast. The field currentParent is shared state: binding
 * a grouped row points it at that row and resets it to the RecyclerView's parent afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Support.V4.App;
using Android.Graphics;
using Android.Text;
using Android.Text.Style;

using DRAROLIO.Jack.Mobile.Droid;
using FragmentManager = Android.Support.V4.App.FragmentManager;

namespace DRAROLIO.Jack.Mobile.Droid.Code.Evaluaciones.Tabs
{
	/// <summary>
	/// Column indexes for Encabezado cells and Datos come from info.Columnas.IndexOf, so columnas
	/// must hold the same objects as info.Columnas; a column that is not found gives -1, and
	/// indexing with it fails.
	/// </summary>
	public class EvaluacionesAdapter : RecyclerView.Adapter
	{
        /// <summary>
        /// The parent that views are inflated against and searched in. It holds rootView's parent,
        /// except while a grouped row is being bound, when it is that row's view.
        /// </summary>
        private ViewGroup currentParent;
        private RecyclerView rootView;
        private Activity actividad;
        private EvaluacionesFragmentTest Fragmento;
        private FragmentManager fm;
        public ConfiguracionEvaluacion info;
        /// <summary>
        /// The rows shown, in order: position n binds columnas[n]. An empty list means one
        /// placeholder row that binding leaves untouched.
        /// </summary>
        public List<ColumnaEvaluacion> columnas;
        public readonly string [] colors = new string [] {"#5C6BC0", "#9CCC65", "#4DD0E1", "#78909C", "#FF7043", "#42A5F5"};
        private int widthScreen;
        /// <summary>
        /// Grade text is colored with colorNotaGanada at or above NotaMinimaAprobacion and with
        /// colorNotaPerdida below it; darkGray colors percentage and subtitle text.
        /// </summary>
        private static Color colorNotaGanada = Color.Rgb (60, 118, 61);
        private static Color colorNotaPerdida = Color.Rgb (169, 68, 66);
        private static Color darkGray = Color.Rgb (156, 156, 156);
        /// <summary>
        /// Static, so every adapter instance shares it. It selects the student entry in info.Datos
        /// and info.Estudiantes for each binding and for the dialogs those bindings open.
        /// </summary>
        private static int indiceEstudiante = 0;

        /// <summary>
        /// Raised by OnClickEditNote with the position and view that an EvaluacionesViewHolder
        /// hands to it.
        /// </summary>
        public EventHandler<Tuple<int, View>> EditNote;

        public EvaluacionesAdapter (ConfiguracionEvaluacion info, List<ColumnaEvaluacion> columnas, RecyclerView rootView, Activity actividad, EvaluacionesFragmentTest fragment, FragmentManager fragmentManager, int widthScreen)
        {
            this.info = info;
            this.columnas = columnas;
            // Captured once here; binding compares currentParent with rootView.Parent to tell
            // whether a group is open.
            this.currentParent = (ViewGroup)rootView.Parent;
            this.rootView = rootView;
            this.actividad = actividad;
            this.Fragmento = fragment;
            this.fm = fragmentManager;
            this.widthScreen = widthScreen;
        }

        /// <summary>
        /// Maps a column's Tipo to a view type: 1 for PromedioParametro, and 0 for everything else,
        /// including ParametroEvaluacion. With no columns, the single placeholder row is type 0.
        /// </summary>
        public override int GetItemViewType (int position)
        {
            if (columnas.Count == 0) {
                return 0;
            }
            switch (columnas[position].Tipo) {
            case "PromedioParametro":
                return 1;
            case "ParametroEvaluacion":
            default:
                return 0;
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder (ViewGroup parent, int viewType)
        {
            if (viewType == 1) {
                // currentParent is used only for layout parameters here. attachToRoot is false, so
                // the RecyclerView adds the row itself.
                View view = actividad.LayoutInflater.Inflate (Resource.Layout.lista_cortes_evaluaciones_agrupadas, currentParent, false);

                return new EvaluacionesAgrupadasViewHolder (view);
            } else {
                View view = LayoutInflater.From (parent.Context).Inflate (Resource.Layout.lista_cortes_evaluaciones_detalladas, parent, false);

                // The detailed holder gets OnClickEditNote as its callback, which links its clicks
                // to the EditNote event.
                return new EvaluacionesViewHolder (view, OnClickEditNote);
            }
        }

        /// <summary>
        /// Fills the row for the column at the given position. Headers come from Encabezado row 0
        /// for main titles, row 1 for subtitles and the last row for percentages. Grades come from
        /// info.Datos[indiceEstudiante] at the column's index in info.Columnas.
        /// </summary>
        public override void OnBindViewHolder (RecyclerView.ViewHolder holder, int position)
        {
            ColumnaEvaluacion columna;
            DatoEvaluacion datoNota;
            SpannableString textoPorcentaje;
            EvaluacionesViewHolder vh;
            EvaluacionesAgrupadasViewHolder vhAgrup;
            LinearLayout linear;

            if (columnas.Count > 0)
            {
                columna = columnas[position];
                int indexCurrentColumn = info.Columnas.IndexOf (columna);
                // Dispatches on the holder's full type name, so these strings must match the
                // namespace and class names exactly. A holder of any other type is left unbound.
                switch (holder.GetType ().ToString ()) {
                case "DRAROLIO.Jack.Mobile.Droid.Code.Evaluaciones.Tabs.EvaluacionesAgrupadasViewHolder":
                    vhAgrup = holder as EvaluacionesAgrupadasViewHolder;
                    // The header is set and currentParent is switched to the group view only
                    // while no group is open; the group view itself stays the RecyclerView's row.
                    // The sub-item lookups and inserts below then go inside this group, which
                    // starts empty on each bind. The end of this case closes it again.
                    if (currentParent == rootView.Parent) {
                        vhAgrup.vConceptoAgrup.Text = info.Encabezado [0].Celdas [indexCurrentColumn].Titulo + " ";
                        this.currentParent = (ViewGroup)vhAgrup.viewAgrup;
                        currentParent.FindViewById<LinearLayout> (Resource.Id.containerDetailGeneral).RemoveAllViews ();
                    }

                    switch (columna.Tipo) {
                    case "PromedioParametro":
                        var textoTitulo = new SpannableString (info.Encabezado [1].Celdas [indexCurrentColumn].Titulo);
                        textoTitulo.SetSpan (new ForegroundColorSpan (darkGray), 0, textoTitulo.Length (), SpanTypes.ExclusiveExclusive);
                        currentParent.FindViewById<TextView> (Resource.Id.vPorcentajeAgrup).TextFormatted = textoTitulo;
                        TextView viewPromedio = vhAgrup.viewAgrup.FindViewById<TextView> (Resource.Id.vNotaAgrup);
                        viewPromedio.SetBackgroundResource (Resource.Drawable.notas_fila_detalle);
                        viewPromedio.Tag = "indice" + indexCurrentColumn;
                        // Example: FormatoNotas "#.##" becomes the pattern "0.00", so 3.456 shows
                        // as "3.46" and 4 shows as "4.00". A null Valor gives an empty string, and
                        // the else branch below keeps it empty.
                        viewPromedio.Text = info.Datos [indiceEstudiante] [indexCurrentColumn].Valor != null ? string.Format ("{0:" + info.FormatoNotas.Replace ("#", "0") + "}", info.Datos [indiceEstudiante] [indexCurrentColumn].Valor) : "";
                        if (!string.IsNullOrEmpty (viewPromedio.Text)) {
                            // The text is parsed back under the same current culture that
                            // string.Format used, then compared with NotaMinimaAprobacion. A grade
                            // equal to the minimum counts as passed.
                            if (double.Parse (viewPromedio.Text) < info.NotaMinimaAprobacion) {
                                viewPromedio.SetTextColor (colorNotaPerdida);
                            } else {
                                viewPromedio.SetTextColor (colorNotaGanada);
                            }
                        } else {
                            viewPromedio.Text = "";
                        }
                        break;
                    }
                    // Each child column gets a freshly inflated detail row. It is filled like a
                    // ParametroEvaluacion row, but its title comes from Encabezado row 1.
                    if (columna.hijos.Count > 0) {
                        foreach (ColumnaEvaluacion hijoColumna in columna.hijos) {
                            int indexChildColumn = this.info.Columnas.IndexOf (hijoColumna);
                            View paramView = (actividad.LayoutInflater.Inflate (Resource.Layout.lista_cortes_evaluaciones_detalladas, currentParent, false));
                            TextView vConcepto = paramView.FindViewById<TextView> (Resource.Id.vConceptoDetalle);
                            TextView vPorcentaje = paramView.FindViewById<TextView> (Resource.Id.vPorcentajeDetalle);
                            // Declared per row, so each row's click reads its own tag.
                            TextView vNota = paramView.FindViewById<TextView> (Resource.Id.vNotaDetalle);
                            TextView viewComentarios = paramView.FindViewById<TextView> (Resource.Id.vComentarios);
                            // The row's tag is the student's per_codigoP.
                            paramView.Tag = info.Estudiantes [indiceEstudiante].per_codigoP;
                            datoNota = info.Datos [indiceEstudiante] [indexChildColumn];
                            vConcepto.Text = info.Encabezado [1].Celdas [indexChildColumn].Titulo + " ";
                            textoPorcentaje = new SpannableString (info.Encabezado.Last ().Celdas [indexChildColumn].Titulo);
                            textoPorcentaje.SetSpan (new ForegroundColorSpan (darkGray), 0, textoPorcentaje.Length (), SpanTypes.ExclusiveExclusive);
                            vPorcentaje.Append (textoPorcentaje);
                            // string.Format writes a null Valor as an empty string, so that grade
                            // shows blank and gets no color.
                            vNota.Text = string.Format ("{0:" + info.FormatoNotas.Replace ("#", "0") + "}", datoNota.Valor);
                            if (!string.IsNullOrEmpty (vNota.Text)) {
                                if (double.Parse (vNota.Text) < info.NotaMinimaAprobacion) {
                                    vNota.SetTextColor (colorNotaPerdida);
                                } else {
                                    vNota.SetTextColor (colorNotaGanada);
                                }
                            } else {
                                vNota.Text = "";
                            }
                            // A cell is editable only when datoNota is Editable, info is not
                            // Cerrado and the student's matpla_estado is not '3'. The column index
                            // is stored in the grade view's Tag for the dialog.
                            if (datoNota.Editable && !info.Cerrado && info.Estudiantes [indiceEstudiante].matpla_estado != '3') {
                                vNota.SetBackgroundResource (Resource.Drawable.celda_fila_nota);
                                vNota.Tag = indexChildColumn;
                                // The handler reads vNota.Tag and currentParent at click time, not
                                // at bind time. The dialog receives this row and currentParent
                                // cast to LinearLayout.
                                paramView.Click += (object sender, EventArgs e) => {
                                    new EditNoteDialog (info, (int)vNota.Tag, indiceEstudiante, Fragmento, paramView, (LinearLayout)this.currentParent).Show (this.fm.BeginTransaction (), "notes_dialog");
                                };
                            } else  {
                                // A locked cell that has a justification shows it in a short toast
                                // when clicked; without one, the row gets no click handler.
                                if (!string.IsNullOrEmpty (datoNota.JustificacionEditable)) {
                                    paramView.Click += (object sender, EventArgs e) => {
                                        Toast.MakeText (actividad.LayoutInflater.Context, datoNota.JustificacionEditable, ToastLength.Short).Show ();
                                    };
                                }
                            }

                            // The insert is posted to the UI thread. currentParent is read when
                            // the action runs, after the end of this case may already have reset it.
                            actividad.RunOnUiThread (() => {
                                currentParent.FindViewById<LinearLayout> (Resource.Id.containerDetailGeneral).AddView (paramView);
                            });
                        }
                    }
                    // Closes the group, so later bindings inflate and search against rootView's
                    // parent again.
                    this.currentParent = (ViewGroup)rootView.Parent;
                    break;
                case "DRAROLIO.Jack.Mobile.Droid.Code.Evaluaciones.Tabs.EvaluacionesViewHolder":
                    {
                        vh = holder as EvaluacionesViewHolder;
                        // Only ParametroEvaluacion fills this holder. A column of any other Tipo
                        // also maps to view type 0, so its row keeps whatever it showed when
                        // inflated or last bound.
                        switch (columna.Tipo) {
                        case "ParametroEvaluacion":
                            // Points the shared parent back at rootView's parent before this
                            // binding uses it.
                            this.currentParent = (ViewGroup)rootView.Parent;
                            // Top-level rows are bold; child rows inside groups keep the layout's
                            // own style.
                            vh.vConcepto.SetTypeface (null, TypefaceStyle.Bold);
                            vh.vNota.SetTypeface (null, TypefaceStyle.Bold);
                            datoNota = info.Datos [indiceEstudiante] [indexCurrentColumn];
                            vh.vConcepto.Text = info.Encabezado [0].Celdas [indexCurrentColumn].Titulo + " ";
                            textoPorcentaje = new SpannableString (info.Encabezado.Last ().Celdas [indexCurrentColumn].Titulo);
                            textoPorcentaje.SetSpan (new ForegroundColorSpan (darkGray), 0, textoPorcentaje.Length (), SpanTypes.ExclusiveExclusive);
                            vh.vPorcentaje.TextFormatted = textoPorcentaje;
                            vh.vNota.Text = string.Format ("{0:" + info.FormatoNotas.Replace ("#", "0") + "}", datoNota.Valor);
                            if (!string.IsNullOrEmpty (vh.vNota.Text)) {
                                if (double.Parse (vh.vNota.Text) < info.NotaMinimaAprobacion) {
                                    vh.vNota.SetTextColor (colorNotaPerdida);
                                } else {
                                    vh.vNota.SetTextColor (colorNotaGanada);
                                }
                            } else {
                                vh.vNota.Text = "";
                            }
                            // A holder bound again drops the click of its previous binding first.
                            vh.view.Click -= vh.clickNota;
                            vh.clickNota = null;
                            if (datoNota.Editable && !info.Cerrado && info.Estudiantes [indiceEstudiante].matpla_estado != '3') {
                                vh.vNota.SetBackgroundResource (Resource.Drawable.celda_fila_nota);
                                vh.vNota.Tag = indexCurrentColumn;
                                vh.clickNota = (object sender, EventArgs e) => {
                                    new EditNoteDialog (info, (int)vh.vNota.Tag, indiceEstudiante, Fragmento, vh.view, (LinearLayout)this.currentParent).Show (this.fm.BeginTransaction (), "notes_dialog");
                                };
                            } else  {
                                if (!string.IsNullOrEmpty (datoNota.JustificacionEditable)) {
                                    vh.clickNota = (object sender, EventArgs e) => {
                                        Toast.MakeText (actividad.LayoutInflater.Context, datoNota.JustificacionEditable, ToastLength.Short).Show ();
                                    };
                                }
                            }
                            // If neither branch set a handler, clickNota is null, adding it
                            // attaches nothing, and the row stays unclickable.
                            vh.view.Click += vh.clickNota;
                            break;
                        }
                        break;
                    }
                }
            } 
        }

        /// <summary>
        /// Returns one row when there are no columns, so the list shows a single placeholder;
        /// otherwise it returns one row per column.
        /// </summary>
        public override int ItemCount {
            get {
                if (columnas.Count > 0)
                {
                    return columnas.Count;
                }
                return 1;
            }
        }

        /// <summary>
        /// Forwards a click only when EditNote has subscribers, with this adapter as the sender.
        /// </summary>
        private void OnClickEditNote(int position, View view)
        {
            if (EditNote != null)
            {
                EditNote(this, new Tuple<int, View>(position, view));
            }
        }
	}
    
    /// <summary>
    /// Holds the grouped row's view. viewAgrup is also the container that binding switches
    /// currentParent to.
    /// </summary>
    public class EvaluacionesAgrupadasViewHolder : RecyclerView.ViewHolder
    {
        public TextView vConceptoAgrup { get; private set; }
        public TextView vNotaAgrup { get; private set; }
        public TextView vPorcentajeAgrup { get; private set; }
        public View viewAgrup { get; private set; }


        /// <summary>
        /// Looks up the title and grade views by the detail ids inside the grouped layout. Binding
        /// reaches the percentage view through currentParent by the vPorcentajeAgrup id.
        /// </summary>
        public EvaluacionesAgrupadasViewHolder (View view1) : base (view1)
        {
            this.viewAgrup = view1;
            this.vConceptoAgrup = view1.FindViewById<TextView> (Resource.Id.vConceptoDetalle);
            this.vNotaAgrup = view1.FindViewById<TextView> (Resource.Id.vNotaDetalle);
        }
    }
}

/*
 * Fills a RecyclerView with one row per attendance column for a single student, using an inflated
 * justification layout. Each row shows whether the student attended, with the won or lost color,
 * plus a switch to change it and a justification area whose parts are shown or hidden according to
 * the stored value. Switch and button callbacks from the holder pass through private methods to
 * the public CheckedChange, AddJust and EditJust events, so a subscriber applies the edits. Data
 * is read from info by the column's index in info.Columnas, not by the list position.
 */
using System;
using System.Collections.Generic;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace DRAROLIO.Jack.Mobile.Droid.Code.Evaluaciones.Tabs
{
    public class InasistenciasAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Full evaluation configuration; its Columnas, Datos, Encabezado and Estudiantes are all
        /// indexed by the same column index.
        /// </summary>
        public ConfiguracionEvaluacion info;
        /// <summary>
        /// Columns actually listed; each bound column is looked up in info.Columnas, so it must
        /// belong to that list.
        /// </summary>
        public List<ColumnaEvaluacion> columnas;

        public EventHandler<int> AddJust;
        public EventHandler<Tuple<int, View>> EditJust;
        public EventHandler<Tuple<int, View>> CheckedChange;

        private static Color colorNotaGanada = Color.Rgb(60, 118, 61);
        private static Color colorNotaPerdida = Color.Rgb(169, 68, 66);
        public readonly string[] colors = {"#5C6BC0", "#9CCC65", "#4DD0E1", "#78909C", "#FF7043", "#42A5F5" };

        /// <summary>
        /// True only while Checked is being set from data during a bind, so code reacting to the
        /// switch change can tell a bind from a user toggle.
        /// </summary>
        public bool primeraVez = true;
        /// <summary>
        /// Row of info.Datos and info.Estudiantes being shown; static, so every adapter instance
        /// shares it.
        /// </summary>
        private static int indiceEstudiante = 0;


        public InasistenciasAdapter(ConfiguracionEvaluacion info, List<ColumnaEvaluacion> columnas)
        {
            this.info = info;
            this.columnas = columnas;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // attachToRoot is false because the RecyclerView attaches the row itself.
            var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.ViewParcialJustificacion, parent, false);

            return new InasistenciasViewHolder(itemView, OnCheckedChange, OnClickAdd, OnClickEdit);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Other holder types are left untouched.
            if (holder.GetType() == typeof(InasistenciasViewHolder))
            {
                InasistenciasViewHolder ivH = holder as InasistenciasViewHolder;
                if(this.columnas.Count > 0)
                {
                    // A holder hidden as the empty list's placeholder may be bound again to a column.
                    ivH.view.Visibility = ViewStates.Visible;
                    ColumnaEvaluacion columna = columnas[position];
                    if (columna.Tipo == "DetalleInasistencia" || columna.Tipo == "AsistenciaJustificacion")
                    {
                        // The position in the shown list can differ from the configuration index.
                        // For example, if the shown list holds only attendance columns and the
                        // first sits fifth in info.Columnas, position 0 maps to index 4. The index
                        // is stored in tags so handlers can find the column.
                        int index = info.Columnas.IndexOf(columna);
                        ivH.vAsis.Tag = index;
                        ivH.view.Tag = "vista" + index.ToString();
                        // Using |= keeps the existing paint flags and only adds underlining.
                        ivH.btnAgregarJust.PaintFlags |= PaintFlags.UnderlineText;
                        DatoEvaluacion dato = info.Datos[indiceEstudiante][index];
                        ivH.vConcepto.Text = info.Encabezado[0].Celdas[index].Titulo + " ";

                        var val = dato.Valor;
                        // A null stored value keeps this default, so the row is shown as attended
                        // with no justification.
                        bool asistio = true;

                        if (val != null)
                        {
                            if (columna.Tipo == "DetalleInasistencia")
                            {
                                // The stored value means absent, so attendance is its negation.
                                // This column has no justification, so its area is hidden, also on
                                // a holder that showed one before.
                                asistio = !(bool)val;
                                ivH.vJust.Visibility = ViewStates.Gone;
                            }
                            else
                            {
                                // The value has the form absent|justification. Splitting with a
                                // limit of 2 keeps any later '|' inside the justification. For
                                // example, "true|Cita" gives absent with "Cita" as text, and
                                // "true|" gives absent with an empty text, which shows the add
                                // button instead.
                                string[] vls = val.ToString().Split(new[] { '|' }, 2);
                                asistio = !bool.Parse(vls[0]);
                                string just = vls[1];
                                if (!asistio)
                                {
                                    if (!string.IsNullOrEmpty(just))
                                    {
                                        ivH.txtJust.Visibility = ViewStates.Visible;
                                        ivH.txtJust.Text = just;
                                        ivH.vJustInner.Visibility = ViewStates.Visible;
                                        ivH.btnJust.Visibility = ViewStates.Visible;
                                        ivH.btnAgregarJust.Visibility = ViewStates.Gone;
                                        ivH.vJust.Visibility = ViewStates.Visible;
                                    }
                                    else
                                    {
                                        ivH.vJust.Visibility = ViewStates.Visible;
                                        ivH.vJustInner.Visibility = ViewStates.Visible;
                                        ivH.btnAgregarJust.Visibility = ViewStates.Visible;
                                        ivH.txtJust.Visibility = ViewStates.Gone;
                                        ivH.btnJust.Visibility = ViewStates.Gone;
                                    }
                                }
                                else
                                {
                                    ivH.txtJust.Visibility = ViewStates.Gone;
                                    ivH.vJustInner.Visibility = ViewStates.Gone;
                                    ivH.btnJust.Visibility = ViewStates.Gone;
                                    ivH.btnAgregarJust.Visibility = ViewStates.Gone;
                                    ivH.vJust.Visibility = ViewStates.Gone;
                                }
                            }
                        }
                        else if (!asistio)
                        {
                            ivH.vJust.Visibility = ViewStates.Visible;
                            ivH.vJustInner.Visibility = ViewStates.Visible;
                            ivH.btnAgregarJust.Visibility = ViewStates.Visible;
                            ivH.txtJust.Visibility = ViewStates.Gone;
                            ivH.btnJust.Visibility = ViewStates.Gone;
                        }
                        else {
                            ivH.txtJust.Visibility = ViewStates.Gone;
                            ivH.vJustInner.Visibility = ViewStates.Gone;
                            ivH.btnJust.Visibility = ViewStates.Gone;
                            ivH.btnAgregarJust.Visibility = ViewStates.Gone;
                            ivH.vJust.Visibility = ViewStates.Gone;
                        }

                       
                        ivH.txtAsis.Text = asistio ? "Asistió" : "No asistió";
                        ivH.txtAsis.SetTextColor(asistio ? colorNotaGanada : colorNotaPerdida);
                        // Multiply tints the switch thumb with the same color as the label.
                        ivH.vAsis.ThumbDrawable.SetColorFilter(asistio ? colorNotaGanada : colorNotaPerdida, PorterDuff.Mode.Multiply);
                        // The switch is hidden when the cell is not editable, the evaluation is
                        // closed or the student's state is '3'.
                        if (!dato.Editable || info.Cerrado || info.Estudiantes[indiceEstudiante].matpla_estado == '3')
                            ivH.vAsis.Visibility = ViewStates.Gone;
                        else
                        {
                            ivH.vAsis.Visibility = ViewStates.Visible;
                            // Setting Checked may raise the holder's change callback, so the flag
                            // brackets the assignment.
                            primeraVez = true;
                            ivH.vAsis.Checked = asistio;
                            primeraVez = false;
                        }



                        // A student in state '3' always gets the cancellation message in the lost
                        // color, overriding whatever justification state was set above.
                        if (info.Estudiantes[indiceEstudiante].matpla_estado == '3')
                        {
                            ivH.txtJust.Visibility = ViewStates.Visible;
                            ivH.btnJust.Visibility = ViewStates.Gone;
                            ivH.txtJust.Text = "Cancelado por inasistencia";
                            ivH.vJustInner.Visibility = ViewStates.Visible;
                            ivH.btnAgregarJust.Visibility = ViewStates.Gone;
                            ivH.vJust.Visibility = ViewStates.Visible;
                            ivH.txtJust.SetTextColor(colorNotaPerdida);
                        }
                    }
                }else
                    ivH.view.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// An empty list still reports one item, so one placeholder row is bound and then hidden.
        /// For example, 0 columns gives 1 item and 3 columns gives 3.
        /// </summary>
        public override int ItemCount => columnas.Count != 0 ? columnas.Count : 1;


        /// <summary>
        /// Each forwarder raises its event with the adapter as sender and does nothing when no
        /// handler is subscribed.
        /// </summary>
        void OnCheckedChange(int position, View view)
        {
            if (CheckedChange != null)
                CheckedChange(this, new Tuple<int, View>(position, view));
        }

        void OnClickAdd(int position)
        {
            if (AddJust != null)
                AddJust(this, position);
        }

        void OnClickEdit(int position, View view)
        {
            if (EditJust != null)
                EditJust(this, new Tuple<int, View>(position, view));
        }
    }
}

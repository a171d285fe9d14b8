/*
 * Renders one session column of a group's attendance table as a list, one row per student.
 * OnCreateViewHolder wires each row's switch, add link and menu button once, and they raise
 * CheckedChange, AddJust and EditJust with the row's current adapter position, plus the row view
 * for the switch and the menu. OnBindViewHolder reads the student's cell in the chosen column and
 * derives attendance, justification, cancellation and editability from it. Subscribers change the
 * table; the adapter only reads it.
 */
using System;
using System.Collections.Generic;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace DRAROLIO.Jack.Mobile.Droid
{
    /// <summary>
    /// Binds one row per student for a single session column: index, name, attendance switch and
    /// the justification. The row is tagged with per_codigoP and its switch with the student's
    /// index, which is how InasistenciasDetalleFragment finds them again.
    /// </summary>
    public class InasistenciasDetalleAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Row n of info.Datos must belong to estudiantes[n], since binding reads both with the
        /// same position, and column 0 of each row holds the number shown as the row's index.
        /// </summary>
        public ConfiguracionEvaluacion info;
        public List<InformacionEstudiante> estudiantes;
        /// <summary>
        /// The session column being shown; every bind reads Datos[position][indiceColumna] and
        /// Columnas[indiceColumna].Tipo.
        /// </summary>
        private int indiceColumna;

        /// <summary>
        /// Raised only when subscribed, with the adapter position of the row that was tapped.
        /// </summary>
        public EventHandler<int> AddJust;
        public EventHandler<Tuple<int, View>> EditJust;
        public EventHandler<Tuple<int, View>> CheckedChange;

        /// <summary>
        /// True while binding sets the switches, so the checked-change handler can skip those
        /// changes.
        /// </summary>
        public bool primeraVez = true;

        public InasistenciasDetalleAdapter(ConfiguracionEvaluacion info, List<InformacionEstudiante> estudiantes, int indiceColumna)
        {
            this.info = info;
            this.estudiantes = estudiantes;
            this.indiceColumna = indiceColumna;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Not attached to parent here, since the RecyclerView adds the row itself.
            var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.row_inasistencia_detalle, parent, false);
            var holder = new FilaViewHolder(itemView);

            // The position is read when the event fires, since a holder serves other rows later.
            itemView.FindViewById<SwitchCompat>(Resource.Id.swAsistenciaDetalleInasistencia).CheckedChange += (sender, e) => OnCheckedChange(holder.AdapterPosition, itemView);
            // Handlers are attached when the holder is created and not in bind, so rebinding a
            // recycled row adds no second handler.
            itemView.FindViewById<TextView>(Resource.Id.tvAgregarMotivoInasistencia).Click += (sender, e) => OnClickAdd(holder.AdapterPosition);
            itemView.FindViewById<ImageView>(Resource.Id.btnMoreOpsInasistenciasDetalle).Click += (sender, e) => OnClickEdit(holder.AdapterPosition, itemView);
            return holder;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            View item = holder.ItemView;
            var resources = item.Context.Resources;
            TextView indice = item.FindViewById<TextView>(Resource.Id.tvIndiceEstudianteDetalleInasistencia);
            SwitchCompat switchs = item.FindViewById<SwitchCompat>(Resource.Id.swAsistenciaDetalleInasistencia);
            TextView nombreEstudiante = item.FindViewById<TextView>(Resource.Id.tvNombreEstudianteDetalleInasistencia);
            TextView asistencia = item.FindViewById<TextView>(Resource.Id.tvEstadoAsistenciaDetalleInasistencia);
            View containerMotivo = item.FindViewById<View>(Resource.Id.containerMotivoInasistenciaDetalle);
            TextView labelMotivo = item.FindViewById<TextView>(Resource.Id.tvMotivoInaistenciaDetalle);
            View borde = item.FindViewById<View>(Resource.Id.viewBordeMotivoInasistencia);
            ImageView menuMotivo = item.FindViewById<ImageView>(Resource.Id.btnMoreOpsInasistenciasDetalle);
            TextView agregarMotivo = item.FindViewById<TextView>(Resource.Id.tvAgregarMotivoInasistencia);
            agregarMotivo.PaintFlags |= PaintFlags.UnderlineText;

            InformacionEstudiante estudiante = estudiantes[position];
            // This student's cell in the session column.
            DatoEvaluacion dato = info.Datos[position][indiceColumna];
            item.Tag = estudiante.per_codigoP;
            switchs.Tag = position;
            indice.Text = info.Datos[position][0].Valor.ToString();
            nombreEstudiante.Text = estudiante.per_nombre_completo;

            // A session with no value counts as attended; "AsistenciaJustificacion" values read
            // "absent|justification".
            bool asistio = true;
            string motivo = null;
            if (dato.Valor != null)
            {
                // A "DetalleInasistencia" value is a bool that is true for an absence, so true
                // gives asistio false.
                if (info.Columnas[indiceColumna].Tipo == "DetalleInasistencia")
                    asistio = !(bool)dato.Valor;
                else
                {
                    // At most two parts: "True|Enfermo" gives asistio false and motivo "Enfermo",
                    // and a justification containing '|' stays whole.
                    string[] partes = dato.Valor.ToString().Split(new[] { '|' }, 2);
                    asistio = !bool.Parse(partes[0]);
                    motivo = partes[1];
                }
            }

            // matpla_estado '3' marks a cancelled student, whose row shows "Cancelado por
            // inasistencia" even when attended.
            bool cancelado = estudiante.matpla_estado == '3';
            // A closed table, a locked cell or a cancelled student hides the switch, the add link
            // and the menu.
            bool editable = dato.Editable && !info.Cerrado && !cancelado;
            // Only an absence in a column with justification has one to show or add.
            bool justificable = !asistio && info.Columnas[indiceColumna].Tipo == "AsistenciaJustificacion";
            // One color for the status text and the switch thumb, so both follow the attendance
            // state.
            Color color = resources.GetColor(asistio ? Resource.Color.colorAsistenciaSi : Resource.Color.colorAsistenciaNo);

            asistencia.Text = asistio ? "Asistió" : "No asistió";
            asistencia.SetTextColor(color);
            switchs.ThumbDrawable.SetColorFilter(color, PorterDuff.Mode.Multiply);

            // The justification area opens for a justifiable absence or a cancelled student; the
            // border follows it.
            containerMotivo.Visibility = borde.Visibility = justificable || cancelado ? ViewStates.Visible : ViewStates.Gone;
            labelMotivo.Visibility = cancelado || (justificable && !string.IsNullOrEmpty(motivo)) ? ViewStates.Visible : ViewStates.Gone;
            labelMotivo.Text = cancelado ? "Cancelado por inasistencia" : motivo;
            labelMotivo.SetTextColor(cancelado ? resources.GetColor(Resource.Color.colorAsistenciaNo) : Color.Rgb(114, 114, 114));
            // The menu appears only for an existing justification and the add link only for a
            // missing one, so at most one of them shows.
            menuMotivo.Visibility = editable && justificable && !string.IsNullOrEmpty(motivo) ? ViewStates.Visible : ViewStates.Gone;
            agregarMotivo.Visibility = editable && justificable && string.IsNullOrEmpty(motivo) ? ViewStates.Visible : ViewStates.Gone;
            switchs.Visibility = editable ? ViewStates.Visible : ViewStates.Gone;

            // Setting Checked raises CheckedChange; primeraVez marks it as not done by the user.
            primeraVez = true;
            switchs.Checked = asistio;
            primeraVez = false;
        }

        /// <summary>
        /// One row per student; info.Datos needs at least as many rows.
        /// </summary>
        public override int ItemCount => estudiantes.Count;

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

        /// <summary>
        /// Keeps no view references, so each bind looks its views up again with FindViewById.
        /// </summary>
        class FilaViewHolder : RecyclerView.ViewHolder
        {
            public FilaViewHolder(View itemView) : base(itemView)
            {
            }
        }
    }
}

/*
 * Shows one student's row of the host activity's evaluation table in one of two views: grades
 * ("Inicial") or detailed attendance ("Asistencia"). The activity holds the shared state (info,
 * infoAsistencia, vistaActual, mostrandoAuditoria), and the fragment reads it through
 * DetalleActivity. OnCreateView binds the views, wires the click handlers and calls CargarVista,
 * which picks a loader from vistaActual. Editable cells open dialogs that receive the table, the
 * column index and the student index. Attendance switches save directly through
 * ActualizarAsistencia, which writes the server's answer back into the table and asks the activity
 * to refresh. Attendance data is fetched the first time that view is needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.Support.V4.App;
using Android.Text.Style;
using Android.Text;
using Android.Support.V7.Widget;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Android.OS;

namespace DRAROLIO.Jack.Mobile.Droid
{
    public class EvaluacionesDetalleEstudianteFragment : Fragment
    {
        /// <summary>
        /// Row index into info.Datos and info.Estudiantes, read from the "index" argument, which
        /// the pager sets to the page position.
        /// </summary>
        private int indiceEstudiante = 0;

        private TextView nombreEstudiante;
        private LinearLayout rootView;
        private LinearLayout rootViewAsistencia;
        private TextView inasistencias;
        private TextView observaciones;
        private TextView inasistenciasInasistencias;

        private ImageView btnObservaciones;
        private View detalleNotas;
        private View detalleAsistencia;

        /// <summary>
        /// Audit labels built by the most recent load; each loader clears it first, so
        /// ExpandAuditoria and CollapseAuditoria only touch views in the current layout.
        /// </summary>
        private List<TextView> auditorias = new List<TextView>();

        /// <summary>
        /// The index goes into the Arguments bundle rather than a field because the framework
        /// restores a fragment's arguments when it recreates the fragment.
        /// </summary>
        public static EvaluacionesDetalleEstudianteFragment NewInstance(int index)
        {
            var f = new EvaluacionesDetalleEstudianteFragment();

            var args = new Bundle();
            args.PutInt("index", index);

            f.Arguments = args;

            return f;
        }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.EvaluacionesDetalleEstudianteFragment, container, false);

            // Falls back to student 0 when the argument is missing.
            indiceEstudiante = Arguments.GetInt("index", 0);

            nombreEstudiante = view.FindViewById<TextView>(Resource.Id.nombreEstudiante);
            rootView = view.FindViewById<LinearLayout>(Resource.Id.rootView);
            rootViewAsistencia = view.FindViewById<LinearLayout>(Resource.Id.rootViewAsistencia);
            inasistencias = view.FindViewById<TextView>(Resource.Id.inasistencias);
            inasistenciasInasistencias = view.FindViewById<TextView>(Resource.Id.inasistenciasInasistencias);
            observaciones = view.FindViewById<TextView>(Resource.Id.observaciones);

            btnObservaciones = view.FindViewById<ImageView>(Resource.Id.btnObservaciones);
            detalleNotas = view.FindViewById(Resource.Id.detalleNotas);
            detalleAsistencia = view.FindViewById(Resource.Id.detalleAsistencia);

            // The Tag holds the observations column index only when CargarNotas found that cell
            // editable and the table open; otherwise the tap does nothing.
            btnObservaciones.Click += delegate
            {
                if (observaciones.Tag != null)
                    new EditObservacionesDialog(DetalleActivity.info, (int)observaciones.Tag, indiceEstudiante, null, null).Show(Activity.SupportFragmentManager.BeginTransaction(), "obs_dialog");
            };

            // A Tag means the absence total is directly editable, so its dialog opens. Otherwise,
            // for tables with detailed absences, vistaActual is set before loading so that
            // CargarVista in any fragment refreshed afterwards also picks the attendance view.
            inasistencias.Click += delegate
            {
                if (inasistencias.Tag != null)
                {
                    new EditInasistenciasDialog(DetalleActivity.info, (int)inasistencias.Tag, indiceEstudiante, null, null).Show(Activity.SupportFragmentManager.BeginTransaction(), "inas_dialog");
                }
                else
                {
                    if (DetalleActivity.info.InasistenciaDetallada)
                    {
                        DetalleActivity.vistaActual = "Asistencia";
                        CargarAsistencia();
                        DetalleActivity.UpdateActiveFragments();
                    }
                }
            };

            // Runs last because both loaders write into the fields bound above.
            CargarVista();

            return view;
        }

        /// <summary>
        /// Casts the host on every access, so the fragment only works inside
        /// EvaluacionesDetalleActivity and returns null while detached.
        /// </summary>
        public EvaluacionesDetalleActivity DetalleActivity
        {
            get
            {
                return (EvaluacionesDetalleActivity)Activity;
            }
        }

        /// <summary>
        /// Re-renders in whichever view vistaActual names; the pager adapter calls this from
        /// GetItemPosition.
        /// </summary>
        public void Update()
        {
            CargarVista();
        }

        /// <summary>
        /// Only cells that carry a FechaActualizacion have a label in auditorias, so other cells
        /// stay unchanged.
        /// </summary>
        public void ExpandAuditoria()
        {
            foreach (var a in auditorias)
            {
                a.Visibility = Android.Views.ViewStates.Visible;
            }
        }

        public void CollapseAuditoria()
        {
            foreach (var a in auditorias)
            {
                a.Visibility = Android.Views.ViewStates.Gone;
            }
        }

        /// <summary>
        /// Any value other than "Asistencia" falls back to the grades view.
        /// </summary>
        private void CargarVista()
        {
            switch (DetalleActivity.vistaActual)
            {
                case "Inicial":
                    CargarNotas();
                    break;
                case "Asistencia":
                    CargarAsistencia();
                    break;
                default:
                    CargarNotas();
                    break;
            }  
        }

        /// <summary>
        /// Sets vistaActual before building so a later refresh stays on grades. The grades
        /// container is emptied and rebuilt from scratch on every call.
        /// </summary>
        private void CargarNotas()
        {
            DetalleActivity.vistaActual = "Inicial";

            var info = DetalleActivity.info;
            var mostrarAuditoria = DetalleActivity.mostrandoAuditoria;

            // Column 1 of the student's row is used as the display name, so a null value there
            // throws.
            nombreEstudiante.Text = info.Datos[indiceEstudiante][1].Valor.ToString();
            detalleAsistencia.Visibility = Android.Views.ViewStates.Gone;
            detalleNotas.Visibility = Android.Views.ViewStates.Visible;
            rootView.RemoveAllViews();
            auditorias.Clear();

            // rootLayout tracks where the next grade row goes: the parent of rootView means top
            // level, while a group header view means rows nest under that header.
            var rootLayout = (ViewGroup)rootView.Parent;

            for (int i = 0; i < info.Columnas.Count; i++)
            {
                ColumnaEvaluacion col = info.Columnas[i];

                switch (col.Tipo)
                {
                    // An average column writes into the fixed fNota and promedio views and resets
                    // rootLayout to top level, so the next grouped parameter starts a new header.
                    case "PromedioParametro":
                        var encabezadoTitulo = new SpannableString(info.Encabezado[1].Celdas[i].Titulo);
                        encabezadoTitulo.SetSpan(new ForegroundColorSpan(Resources.GetColor(Resource.Color.jack_green_dark)), 0, encabezadoTitulo.Length(), SpanTypes.ExclusiveExclusive);
                        var tituloGrupo = rootLayout.FindViewById<TextView>(Resource.Id.fNota);
                        tituloGrupo.Append(encabezadoTitulo);

                        var evaluacionPromedio = rootLayout.FindViewById<TextView>(Resource.Id.promedio);
                        // Each '#' in FormatoNotas becomes '0', forcing digits to show: "#.##"
                        // becomes "0.00", so 4.5 is displayed as "4.50" rather than "4.5". A null
                        // value shows as empty text.
                        evaluacionPromedio.Text = info.Datos[indiceEstudiante][i].Valor == null ? "" : string.Format("{0:" + info.FormatoNotas.Replace("#", "0") + "}", info.Datos[indiceEstudiante][i].Valor);

                        rootLayout = (ViewGroup)rootView.Parent;
                        break;
                    case "InasistenciasAcumuladas":
                        var datoInasistencia = info.Datos[indiceEstudiante][i];
                        // Unlike observations, a null absence total throws here.
                        inasistencias.Text = info.Datos[indiceEstudiante][i].Valor.ToString();

                        // A save can lock the cell (a cancelled student), so the Tag is cleared.
                        inasistencias.Tag = datoInasistencia.Editable && !info.Cerrado ? (Java.Lang.Object)i : null;
                        // With no Tag and no detailed view, tapping the cell does nothing, so its
                        // background is removed.
                        if (inasistencias.Tag == null && !info.InasistenciaDetallada)
                            inasistencias.Background = null;
                        
                        break;
                    case "Observaciones":
                        var datoObservaciones = info.Datos[indiceEstudiante][i];
                        observaciones.Text = (string)datoObservaciones.Valor;

                        // When the cell is locked or the table is closed, the edit button is
                        // hidden.
                        if (datoObservaciones.Editable && !info.Cerrado)
                            observaciones.Tag = i;
                        else
                            btnObservaciones.Visibility = Android.Views.ViewStates.Gone;
                        
                        break;
                    // A non-null IdRelacion marks a parameter that belongs to a group. The first
                    // such column reached at top level inflates a header, adds it to rootView and
                    // makes it rootLayout, so the related columns after it nest inside that
                    // header.
                    case "ParametroEvaluacion":
                        bool existePadre = false;
                        if (col.IdRelacion != null)
                        {
                            if (rootLayout == rootView.Parent)
                            {
                                var encabezadoSuperior = Activity.LayoutInflater.Inflate(Resource.Layout.EvaluacionDetalleParametroTemplate, rootLayout, false);
                                encabezadoSuperior.FindViewById<TextView>(Resource.Id.fNota).Text = info.Encabezado[0].Celdas[i].Titulo + " ";
                                // FindViewById also matches the view it is called on, so this
                                // returns rootView itself.
                                rootView.FindViewById<ViewGroup>(Resource.Id.rootView).AddView(encabezadoSuperior);
                                rootLayout = (ViewGroup)encabezadoSuperior;
                            }
                            existePadre = true;
                        }

                        // Inflated against rootLayout for layout parameters but not attached;
                        // AddView below attaches it.
                        var notaLayout = Activity.LayoutInflater.Inflate(Resource.Layout.EvaluacionDetalleNotaTemplate, rootLayout, false);
                        var tituloNota = notaLayout.FindViewById<TextView>(Resource.Id.fNota);
                        TextView vNota = notaLayout.FindViewById<TextView>(Resource.Id.vNota);
                        TextView auditoria = notaLayout.FindViewById<TextView>(Resource.Id.auditoria);

                        DatoEvaluacion datoNota = info.Datos[indiceEstudiante][i];
                        // The template may lack an audit label. A label is only made for cells
                        // with a FechaActualizacion, and its visibility follows the activity's
                        // current mostrandoAuditoria setting.
                        if (auditoria != null)
                        {
                            if (datoNota.FechaActualizacion != null)
                            {
                                // "hh" and "tt" give a 12-hour clock with an AM/PM designator.
                                auditoria.Text = "Modificado por " + datoNota.ActualizadoPor + " el " + datoNota.FechaActualizacion.Value.ToString("dd/MM/yyyy hh:mm tt");
                                auditoria.Visibility = mostrarAuditoria ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;

                                auditorias.Add(auditoria);
                            }
                        }

                        // Top-level parameters are bolded; grouped ones keep regular text under
                        // their header.
                        if (!existePadre)
                        {
                            tituloNota.SetTypeface(null, TypefaceStyle.Bold);
                            vNota.SetTypeface(null, TypefaceStyle.Bold);
                        }

                        // Grouped columns take their title from header row 1, because row 0
                        // already appears on the group header. The last header row is then
                        // appended in green.
                        tituloNota.Text = info.Encabezado[existePadre ? 1 : 0].Celdas[i].Titulo + " ";

                        var encabezado = new SpannableString(info.Encabezado.Last().Celdas[i].Titulo);
                        encabezado.SetSpan(new ForegroundColorSpan(Resources.GetColor(Resource.Color.jack_green_dark)), 0, encabezado.Length(), SpanTypes.ExclusiveExclusive);
                        tituloNota.Append(encabezado);

                        if (datoNota.Valor != null)
                        {
                            vNota.Text = String.Format("{0:" + info.FormatoNotas.Replace("#", "0") + "}", datoNota.Valor);
                            // Grades below NotaMinimaAprobacion are shown in red. A whole number
                            // arrives as a long, hence Convert rather than a cast.
                            if (Convert.ToDouble(datoNota.Valor) < info.NotaMinimaAprobacion)
                                vNota.SetTextColor(Resources.GetColor(Resource.Color.jack_red));
                        }

                        else
                            vNota.Text = "";

                        // Editable cells get the Editable background and keep their column index
                        // in the Tag for the dialog. Locked cells with a JustificacionEditable
                        // text show it as a toast instead.
                        if (datoNota.Editable && !info.Cerrado)
                        {
                            vNota.SetBackgroundResource(Resource.Drawable.Editable);
                            vNota.Tag = i;
                            vNota.Click += delegate
                            {
                                new EditNoteDialog(info, (int)vNota.Tag, indiceEstudiante, null, null, null)
                                    .Show(Activity.SupportFragmentManager.BeginTransaction(), "notes_dialog");
                            };
                        }
                        else if (!string.IsNullOrEmpty(datoNota.JustificacionEditable))
                        {
                            vNota.Click += delegate
                            {
                                Toast.MakeText(Activity, datoNota.JustificacionEditable, ToastLength.Short).Show();
                            };
                        }

                        // With rootLayout at top level this finds rootView. Inside a group it
                        // searches only the header view, which must contain its own container with
                        // that id.
                        rootLayout.FindViewById<ViewGroup>(Resource.Id.rootView).AddView(notaLayout);

                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Runs in two passes. With no attendance table yet it fetches one and calls itself again
        /// on the UI thread; the second pass takes the else branch and builds the view.
        /// </summary>
        private void CargarAsistencia()
        {
            if (DetalleActivity.infoAsistencia == null)
            {
                var service = new EvaluacionesService(JackApplication.AplentId);
                service.GetTablaEvaluacion(DetalleActivity.info.plaaca_consecutivoP, "Asistencia", DetalleActivity.info.IdSesion).ContinueWith((t) =>
                {
                    // On failure infoAsistencia stays null, so the next request repeats the fetch.
                    if (t.Exception != null)
                    {
                        Activity.RunOnUiThread(() =>
                        {
                            Toast.MakeText(Activity, "Ocurrió un error al consultar la información de asistencia", ToastLength.Long).Show();
                        });
                        return;
                    }

                    DetalleActivity.infoAsistencia = t.Result;
                    // ActualizarAsistencia later reads the session and the plaaca_consecutivoP
                    // value from the attendance table, so both are copied over from the grades
                    // table.
                    DetalleActivity.infoAsistencia.IdSesion = DetalleActivity.info.IdSesion;
                    DetalleActivity.infoAsistencia.plaaca_consecutivoP = DetalleActivity.info.plaaca_consecutivoP;

                    Activity.RunOnUiThread(() =>
                    {
                        CargarAsistencia();
                    });
                });
            }
            else
            {
                // Set here as well because this branch is reached both from CargarVista and from
                // the absence-total tap.
                DetalleActivity.vistaActual = "Asistencia";

                detalleAsistencia.Visibility = Android.Views.ViewStates.Visible;
                detalleNotas.Visibility = Android.Views.ViewStates.Gone;

                var info = DetalleActivity.infoAsistencia;
                var mostrarAuditoria = DetalleActivity.mostrandoAuditoria;

                // Uses the same student index in the attendance table as in the grades table.
                nombreEstudiante.Text = info.Datos[indiceEstudiante][1].Valor.ToString();
                rootViewAsistencia.RemoveAllViews();
                auditorias.Clear();

                for (int i = 0; i < info.Columnas.Count; i++)
                {
                    ColumnaEvaluacion col = info.Columnas[i];

                    switch (col.Tipo)
                    {
                        // Both column types share one template. DetalleInasistencia holds a bool
                        // absence flag. AsistenciaJustificacion holds "absent|justification". A
                        // null value counts as attended.
                        case "DetalleInasistencia":
                        case "AsistenciaJustificacion":
                            View inasView = Activity.LayoutInflater.Inflate(Resource.Layout.EvaluacionDetalleInasistenciasTemplate, rootViewAsistencia, false);

                            TextView callout = inasView.FindViewById<TextView>(Resource.Id.fNota);
                            SwitchCompat switchAsistencia = inasView.FindViewById<SwitchCompat>(Resource.Id.switchAsistencia);
                            TextView vAuditoria = inasView.FindViewById<TextView>(Resource.Id.auditoria);
                            TextView txtAsistencia = inasView.FindViewById<TextView>(Resource.Id.txtAsistencia);
                            View labelJustificacion = inasView.FindViewById(Resource.Id.labelJustificacion);
                            TextView txtJustificacion = inasView.FindViewById<TextView>(Resource.Id.txtJustificacion);
                            View detalleJustificacion = inasView.FindViewById(Resource.Id.detalleJustificacion);
                            ImageView btnJustificacion = inasView.FindViewById<ImageView>(Resource.Id.btnJustificacion);
                            TextView linkJustificacion = inasView.FindViewById<TextView>(Resource.Id.linkJustificacion);

                            linkJustificacion.PaintFlags |= PaintFlags.UnderlineText;

                            DatoEvaluacion datoAsis = info.Datos[indiceEstudiante][i];
                            if (vAuditoria != null && datoAsis.FechaActualizacion != null)
                            {
                                vAuditoria.Text = "Modificado por " + datoAsis.ActualizadoPor + " el " + datoAsis.FechaActualizacion.Value.ToString("dd/MM/yyyy hh:mm tt");
                                vAuditoria.Visibility = mostrarAuditoria ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;

                                auditorias.Add(vAuditoria);
                            }

                            // The column index is kept on the row view so the handlers below can
                            // read it when they fire.
                            inasView.Tag = i;

                            callout.Text = info.Encabezado[0].Celdas[i].Titulo + " ";

                            bool asistencia = true;

                            if (datoAsis.Valor != null)
                            {
                                if (col.Tipo == "DetalleInasistencia")
                                {
                                    asistencia = !(bool)datoAsis.Valor;
                                }
                                else
                                {
                                    // The limit of 2 keeps a justification that itself contains
                                    // '|' whole: "true|a|b" gives "true" and "a|b". For "true|"
                                    // the justification is empty, so the label shows and the link
                                    // to add one stays visible.
                                    string[] control = datoAsis.Valor.ToString().Split(new[] { '|' }, 2);

                                    asistencia = !bool.Parse(control[0]);
                                    string justificacion = control[1];
                                    if (!asistencia)
                                    {
                                        labelJustificacion.Visibility = ViewStates.Visible;

                                        if (!string.IsNullOrEmpty(justificacion))
                                        {
                                            txtJustificacion.Text = justificacion;

                                            detalleJustificacion.Visibility = ViewStates.Visible;
                                            linkJustificacion.Visibility = ViewStates.Gone;
                                        }
                                    }
                                }
                            }

                            // The initial state is set before the CheckedChange handler is
                            // attached, so building the view does not trigger a save.
                            switchAsistencia.Checked = asistencia;
                            txtAsistencia.Text = asistencia ? "Asistió" : "No asistió";
                            txtAsistencia.SetTextColor(Resources.GetColor(asistencia ? Resource.Color.jack_green : Resource.Color.jack_red));

                            // A locked cell or a closed table disables the switch; a
                            // JustificacionEditable message is attached to its Click.
                            if (!datoAsis.Editable || info.Cerrado)
                            {
                                switchAsistencia.Enabled = false;
                                if (!string.IsNullOrEmpty(datoAsis.JustificacionEditable))
                                {
                                    switchAsistencia.Click += delegate
                                    {
                                        Toast.MakeText(Activity, datoAsis.JustificacionEditable, ToastLength.Short).Show();
                                    };
                                }
                            }
                            else
                            {
                                // Checked means attended, so the saved value is the absence flag,
                                // the inverse of IsChecked.
                                switchAsistencia.CheckedChange += delegate (object sender, CompoundButton.CheckedChangeEventArgs e)
                                {
                                    ActualizarAsistencia(DetalleActivity.infoAsistencia, (int)inasView.Tag, indiceEstudiante, !e.IsChecked);
                                };

                                btnJustificacion.Click += delegate
                                {
                                    new EditJustificacionDialog(DetalleActivity.infoAsistencia, (int)inasView.Tag, indiceEstudiante, false, null, null)
                                        .Show(Activity.SupportFragmentManager.BeginTransaction(), "just_dialog");
                                };

                                linkJustificacion.Click += delegate
                                {
                                    new EditJustificacionDialog(DetalleActivity.infoAsistencia, (int)inasView.Tag, indiceEstudiante, false, null, null)
                                        .Show(Activity.SupportFragmentManager.BeginTransaction(), "just_dialog");
                                };
                            }

                            rootViewAsistencia.AddView(inasView);
                            
                            break;
                        // The absence total shown in the attendance view, read from the attendance
                        // table rather than the grades table.
                        case "InasistenciasAcumuladas":
                            inasistenciasInasistencias.Text = info.Datos[indiceEstudiante][i].Valor.ToString();

                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Sends one change row: student, column, old value, new value and the student's
        /// matpla_consecutivoP. The new value is "true|" or "false|", so saving a switch also
        /// clears any justification.
        /// </summary>
        private void ActualizarAsistencia(ConfiguracionEvaluacion info, int indiceColumna, int indiceEstudiante, bool valor)
        {
            var cambios = new object[][]
            {
                new object[]
                {
                    indiceEstudiante, 
                    indiceColumna, 
                    info.Datos[indiceEstudiante][indiceColumna].Valor,
                    valor.ToString().ToLower() + "|",
                    info.Estudiantes[indiceEstudiante].matpla_consecutivoP
                }
            };

            var service = new EvaluacionesService(JackApplication.AplentId);
            // Each row in Item1 is [student, column, value, optional editable flag]. Each row in
            // Item2 is [student, absence percentage].
            service.Guardar(cambios, info.plaaca_consecutivoP, "Asistencia", info.IdSesion).ContinueWith((t) =>
            {
                if (t.Exception != null)
                {
                    Activity.RunOnUiThread(() =>
                    {
                        Toast.MakeText(Activity, "Ocurrió un error al guardar la información de asistencia", ToastLength.Long).Show();
                    });
                }
                else
                {
                    ActualizacionesEvaluacion data = t.Result;
                    foreach (List<object> data2 in data.Item1)
                    {
                        int ind_est = Convert.ToInt32(data2[0]);
                        int ind_col = Convert.ToInt32(data2[1]);
                        object valor2 = data2[2];
                        // Whole numbers come back as long and are stored as double, matching how
                        // grade values are read elsewhere.
                        if (valor2 is long)
                            valor2 = Convert.ToDouble(valor2);

                        info.Datos[ind_est][ind_col].Valor = valor2;

                        // A fourth element, when present and non-null, can lock or unlock the cell
                        // after the save.
                        if (data2.Count > 3)
                        {
                            object editable = data2[3];
                            if (editable != null)
                                info.Datos[ind_est][ind_col].Editable = (bool)editable;
                        }
                    }

                    //Actualizar datos
                    if (data.Item2 != null)
                    {
                        foreach (List<object> data2 in data.Item2)
                        {
                            int ind_est = Convert.ToInt32(data2[0]);
                            float porcentajeInasistencia = Convert.ToSingle(data2[1]);

                            info.Estudiantes[ind_est].matpla_porcentaje_inasistencia = porcentajeInasistencia;
                        }
                    }

                    // Stamped locally so the audit label for the saved cell appears without
                    // another fetch.
                    info.Datos[indiceEstudiante][indiceColumna].ActualizadoPor = info.Usuario;
                    info.Datos[indiceEstudiante][indiceColumna].FechaActualizacion = DateTime.Now;
                }

                //Actualizar ventana
                Activity.RunOnUiThread(() =>
                {
                    // Runs after both success and failure. On failure the table is unchanged, so
                    // the rebuilt view puts the switch back to its stored state.
                    DetalleActivity.Update(info, "Asistencia");
                });
            });
        }
    }
}

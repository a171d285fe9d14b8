/*
 * Shows one student's attendance for an evaluation and saves edits to it through
 * EvaluacionesService. The data is the ConfiguracionEvaluacion kept on the host
 * EvaluacionesInasistenciaActivity and fetched once if missing. Its absence columns are listed in
 * an InasistenciasAdapter, and this fragment handles that adapter's switch and justification
 * events. Turning a switch off or removing a justification first asks the service whether the
 * absence cancels the course, and a confirmation sets estaCancelado. ActualizarAsistencia and
 * EliminarJustificacion save one cell and merge the returned cell and percentage updates into the
 * shared model. They then redraw the row with CargarEstudiante or pass a cancelled student to the
 * activity's Update.
 */
using System;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using DRAROLIO.Jack.Mobile.Droid.Code.Evaluaciones.Tabs;
using System.Linq;
using DRAROLIO.Jack.Mobile.Droid.Code.Evaluaciones;
using Android.Widget;
using System.Collections.Generic;
using static Android.Support.V7.App.AlertDialog;
using DRAROLIO.Jack.Mobile.Droid.Code.Utils;

namespace DRAROLIO.Jack.Mobile.Droid.Code.Evaluaciones.Tabs
{

    /// <summary>
    /// Network results arrive in task continuations, so view and dialog changes made after a
    /// service call go through Activity.RunOnUiThread.
    /// </summary>
    public class InasistenciasFragment : Fragment
    {
        /// <summary>
        /// Row of the student in the model's Estudiantes and Datos lists. Every lookup and save in
        /// this fragment indexes with it, so it must be set before the view is created.
        /// </summary>
        public int indiceEstudiante;
        public string MatriculaPlan;
        View detalleAsistencia;
        RecyclerView rootViewAsistencia;
        TextView inasistenciasInasistencias;
        /// <summary>
        /// Set by the Aceptar button of the cancellation dialog and read by the save that follows.
        /// While it is true, the save marks the student's matpla_estado as '3' and, on the UI
        /// thread, clears the flag and calls DetalleActivity.Update instead of redrawing the row.
        /// </summary>
        public bool estaCancelado;

        /// <summary>
        /// The cast means the fragment works only inside an EvaluacionesInasistenciaActivity, which
        /// holds the shared infoAsistencia model and the academic plan and MatriculaPlan used for
        /// fetching.
        /// </summary>
        public EvaluacionesInasistenciaActivity DetalleActivity
        {
            get { return (EvaluacionesInasistenciaActivity)Activity; }
        }


        /// <summary>
        /// Inflates the detail layout, binds the count label and the recycler with a
        /// LinearLayoutManager, and starts loading before returning the view. Rows appear only once
        /// cargarVistaAsistencia sets the adapter.
        /// </summary>
        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.ev_FragmentDetail, container, false);
            rootViewAsistencia = view.FindViewById<RecyclerView>(Resource.Id.notasRecycler);
            inasistenciasInasistencias = view.FindViewById<TextView>(Resource.Id.inasistenciasInasistencias);
            detalleAsistencia = view.FindViewById(Resource.Id.detalleAsistencia);
            LinearLayoutManager linearLayoutManager = new LinearLayoutManager(Activity);
            rootViewAsistencia.SetLayoutManager(linearLayoutManager);
            cargarVistaAsistencia();
            return view;
        }

        /// <summary>
        /// Runs in two passes. With no model on the activity, it fetches the "Asistencia" table,
        /// stores it and calls itself again on the UI thread. With a model present, it fills the
        /// count label, builds the adapter and wires the row events.
        /// </summary>
        public void cargarVistaAsistencia()
        {
            var svc = new EvaluacionesService(JackApplication.AplentId);
            // A null model means nothing has been loaded into the activity yet. Once the fetched
            // result is stored there, a second call goes straight to the else branch.
            if (DetalleActivity.infoAsistencia == null)
            {
                svc
                .GetDetalleTablaEvaluacion(DetalleActivity.PlanAcademico, "Asistencia", DetalleActivity.MatriculaPlan, Settings.IdSesion)
                .ContinueWith(t =>
                {
                    // On failure the activity is closed after logging and a toast, since the
                    // screen has nothing to show without the model.
                    if (t.Exception != null)
                    {
                        Activity.RunOnUiThread(() =>
                        {
                            ((JackApplication)Activity.Application).LogException(t.Exception);
                            // A message containing "conexión a internet" is shown as the service
                            // gave it, and any other failure gets a generic message. The inner
                            // exception is read because a faulted task wraps its error in an
                            // AggregateException.
                            if (t.Exception.InnerException.Message.Contains("conexión a internet"))
                            {
                                Toast.MakeText(Activity, t.Exception.InnerException.Message, ToastLength.Long).Show();
                            }
                            else
                            {
                                Toast.MakeText(Activity, "Ocurrió un error al consultar la información de asistencia, por favor intentelo nuevamente.", ToastLength.Long).Show();
                            }
                            Activity.Finish();
                        });
                        return;
                    }
                    // The session id and academic plan are copied onto the model because
                    // ActualizarAsistencia and EliminarJustificacion read them from it
                    // (info.IdSesion, info.plaaca_consecutivoP) when saving.
                    DetalleActivity.infoAsistencia = t.Result;
                    DetalleActivity.infoAsistencia.IdSesion = Settings.IdSesion;
                    DetalleActivity.infoAsistencia.plaaca_consecutivoP = DetalleActivity.PlanAcademico;
                    // The recursive call now takes the else branch, because infoAsistencia is no
                    // longer null.
                    Activity.RunOnUiThread(() =>
                    {
                    cargarVistaAsistencia();
                    });
                });
            }
            else
            {
                Activity.RunOnUiThread(() =>
                {
                    // Column 2 of the student's row supplies the absence count shown in the
                    // circle. An empty Datos list shows "0" instead.
                    if (DetalleActivity.infoAsistencia.Datos.Count > 0)
                    {
                        inasistenciasInasistencias.Text = DetalleActivity.infoAsistencia.Datos[indiceEstudiante][2].Valor.ToString();
                    }
                    else
                    {
                        inasistenciasInasistencias.Text = "0";
                    }
                    inasistenciasInasistencias.SetBackgroundResource(Resource.Drawable.circle_inasistencia);
                    // With no students no adapter is set, so the list stays empty and no events
                    // are wired.
                    if (DetalleActivity.infoAsistencia.Estudiantes.Count > 0)
                    {
                        // Only absence-detail and justification columns become rows. The handlers
                        // below map adapter position p to model column p + 3, so row 0 is column 3
                        // and row 2 is column 5.
                        var columnas = DetalleActivity.infoAsistencia.Columnas.Where(c => c.Tipo == "DetalleInasistencia" || c.Tipo == "AsistenciaJustificacion").ToList();
                        var adapter = new InasistenciasAdapter(DetalleActivity.infoAsistencia, columnas);
                        rootViewAsistencia.SetAdapter(adapter);
                        // This state is shared by every switch event of this adapter. When
                        // esCancelar is true and checkeado is false, the code itself is turning a
                        // switch back on after a refused or failed absence, and that event is
                        // swallowed instead of saved.
                        bool checkeado = true;
                        bool esCancelar = false;
                        adapter.CheckedChange += (object sender, Tuple<int, View> e) =>
                        {
                            // While the adapter's primeraVez is true, this handler does nothing.
                            if (!adapter.primeraVez)
                            {
                                // The switch is found by a tag equal to the column index, e.g. tag
                                // 5 for row 2.
                                int indiceColumna = e.Item1 + 3;
                                View view = e.Item2;
                                var switchs = (SwitchCompat)view.FindViewWithTag(indiceColumna);
                                var isChecked = switchs.Checked;
                                // A switch turned on (attended) is saved at once with valor false.
                                // ActualizarAsistencia sends this as "false|", an absence flag of
                                // false with an empty justification part.
                                if (isChecked && !esCancelar)
                                {
                                    ActualizarAsistencia(DetalleActivity.infoAsistencia, indiceColumna, indiceEstudiante, !isChecked);
                                }
                                else if(isChecked == true && esCancelar == false && checkeado == false)
                                {
                                    ActualizarAsistencia(DetalleActivity.infoAsistencia, indiceColumna, indiceEstudiante, !isChecked);
                                }
                                else
                                {
                                    // This branch covers a switch turned off, or one turned back
                                    // on by the code. The latter arrives with checkeado false and
                                    // only restores both flags to their defaults without saving.
                                    if (checkeado == false)
                                    {
                                        checkeado = true;
                                        esCancelar = false;
                                    }
                                    else
                                    {
                                        // A real switch-off first asks the service whether this
                                        // absence would cancel the course. The call passes the
                                        // student's consecutive, the column id and the student's
                                        // current state.
                                        svc.ValidarPerdidaInasistencia(DetalleActivity.infoAsistencia.Estudiantes[indiceEstudiante].matpla_consecutivoP, DetalleActivity.infoAsistencia.Columnas[indiceColumna].Id, DetalleActivity.infoAsistencia.Estudiantes[indiceEstudiante].matpla_estado, true).ContinueWith(t =>
                                        {
                                            if (t.Exception != null)
                                            {
                                                Activity.RunOnUiThread(() =>
                                                {
                                                    ((JackApplication)Activity.Application).LogException(t.Exception);
                                                    if (t.Exception.InnerException.Message.Contains("conexión a internet"))
                                                    {
                                                        Toast.MakeText(Activity, t.Exception.InnerException.Message, ToastLength.Long).Show();
                                                }
                                                    else
                                                    {
                                                        Toast.MakeText(Activity, "Ocurrió un error al consultar la información de asistencia, por favor intentelo nuevamente.", ToastLength.Long).Show();
                                                    }
                                                    // On a failed check the switch is forced back on.
                                                    // Setting checkeado false and esCancelar true first
                                                    // makes the resulting CheckedChange take the reset
                                                    // path instead of saving.
                                                    checkeado = false;
                                                    esCancelar = true;
                                                    switchs.Checked = true;
                                                });
                                                return;
                                            }
                                            // Stored in the field only once the teacher accepts,
                                            // so that ActualizarAsistencia marks the student as
                                            // cancelled after that save alone.
                                            var cancelaCurso = t.Result;
                                            Activity.RunOnUiThread(() =>
                                            {
                                                // When the absence would cancel the course, the
                                                // teacher must confirm it. Otherwise the absence is
                                                // saved at once with valor true, sent as "true|".
                                                if (cancelaCurso)
                                                {
                                                    var alerta = new Android.Support.V7.App.AlertDialog.Builder(Activity);
                                                    alerta.SetTitle("Cancelación por Inasistencia");
                                                    alerta.SetMessage("Al ingresar esta inasistencia se le cancelará el curso al estudiante ¿Desea Continuar?");
                                                    alerta.SetPositiveButton("Aceptar", (sender2, args) =>
                                                    {
                                                        // Set before the save, so that ActualizarAsistencia
                                                        // marks the student cancelled and hands off to
                                                        // DetalleActivity.Update.
                                                        estaCancelado = true;
                                                        ActualizarAsistencia(DetalleActivity.infoAsistencia, indiceColumna, indiceEstudiante, !isChecked);
                                                    });
                                                    // Refusing restores the switch the same way a failed
                                                    // check does, including the flags that make the
                                                    // restore event a no-op.
                                                    alerta.SetNegativeButton("Cancelar", (sender2, args) =>
                                                    {
                                                    checkeado = false;
                                                        esCancelar = true;
                                                        switchs.Checked = true;
                                                    });
                                                    alerta.SetCancelable(true);
                                                    // Cancelling the dialog resets the flags as Cancelar does.
                                                    alerta.SetOnCancelListener(new AlertCancel(Activity, switchs, () => { checkeado = false; esCancelar = true; }));
                                                    alerta.Show();
                                                }
                                                else
                                                {
                                                    ActualizarAsistencia(DetalleActivity.infoAsistencia, indiceColumna, indiceEstudiante, !isChecked);
                                                }
                                            });
                                        });
                                    }
                                }
                            }
                        };

                        // Justification add, edit and delete are wired only for students whose
                        // matpla_estado is not '3', the state the saves assign when a course is
                        // cancelled for absences.
                        if (DetalleActivity.infoAsistencia.Estudiantes[indiceEstudiante].matpla_estado != '3')
                        {
                            adapter.AddJust += (sender, rowIndex) =>
                            {
                                // Uses the same position-to-column offset as the switch handler,
                                // e.g. row 1 opens the dialog for column 4.
                                int indiceColumna = rowIndex + 3;
                                new EditJustificacionDialog(DetalleActivity.infoAsistencia, indiceColumna, indiceEstudiante, false, null, this).Show(Activity.SupportFragmentManager.BeginTransaction(), "just_dialog");
                            };
                            // The options button opens a popup anchored on the row's evBtnOptions
                            // image, and the row view arrives as e.Item2.
                            adapter.EditJust += (sender, e) =>
                            {
                                int indiceColumna = e.Item1 + 3;

                                var btnJust = (ImageView)e.Item2.FindViewById(Resource.Id.evBtnOptions);

                                Android.Widget.PopupMenu m = new Android.Widget.PopupMenu(Activity, btnJust);
                                m.Inflate(Resource.Menu.ev_popup);
                                m.MenuItemClick += (s1, arg1) =>
                                {
                                // Items are matched by their displayed title, so the titles in the
                                // ev_popup menu resource must stay equal to these case labels.
                                switch (arg1.Item.TitleFormatted.ToString())
                                {
                                    case "Editar":
                                        new EditJustificacionDialog(DetalleActivity.infoAsistencia, indiceColumna, indiceEstudiante, false, null, this).Show(Activity.SupportFragmentManager.BeginTransaction(), "just_dialog");
                                        break;
                                    case "Eliminar":
                                        // Removing a justification keeps the absence itself, so
                                        // the same cancellation check runs before
                                        // EliminarJustificacion saves "true|".
                                        svc.ValidarPerdidaInasistencia(DetalleActivity.infoAsistencia.Estudiantes[indiceEstudiante].matpla_consecutivoP, DetalleActivity.infoAsistencia.Columnas[indiceColumna].Id, DetalleActivity.infoAsistencia.Estudiantes[indiceEstudiante].matpla_estado, true).ContinueWith(t =>
                                        {
                                        if (t.Exception != null)
                                            {
                                                Activity.RunOnUiThread(() =>
                                                {
                                                    ((JackApplication)Activity.Application).LogException(t.Exception);
                                                    if (t.Exception.InnerException.Message.Contains("conexión a internet"))
                                                    {
                                                        Toast.MakeText(Activity, t.Exception.InnerException.Message, ToastLength.Long).Show();
                                                    }
                                                    else
                                                    {
                                                        Toast.MakeText(Activity, "Ocurrió un error al consultar la información de asistencia, por favor intentelo nuevamente.", ToastLength.Long).Show();
                                                    }
                                                });
                                                return;
                                            }
                                            // Stored in the field only once the teacher accepts,
                                            // as for an absence.
                                            var cancelaCurso = t.Result;
                                            Activity.RunOnUiThread(() =>
                                            {
                                                if (cancelaCurso)
                                                {
                                                    var alerta = new Android.Support.V7.App.AlertDialog.Builder(Activity);
                                                    alerta.SetTitle("Cancelación por Inasistencia");
                                                    alerta.SetMessage("Al ingresar esta inasistencia se le cancelará el curso al estudiante ¿Desea Continuar?");
                                                    alerta.SetPositiveButton("Aceptar", (sender2, args) =>
                                                    {
                                                        estaCancelado = true;
                                                        EliminarJustificacion(DetalleActivity.infoAsistencia, indiceColumna, indiceEstudiante);
                                                    });
                                                    // Declining leaves the row as it is, since this path
                                                    // changed no switch.
                                                    alerta.SetNegativeButton("Cancelar", (sender2, args) =>
                                                    {
                                                    });
                                                    alerta.SetCancelable(true);
                                                    alerta.Show();
                                                }
                                                else
                                                {
                                                    EliminarJustificacion(DetalleActivity.infoAsistencia, indiceColumna, indiceEstudiante);
                                                }
                                            });
                                        });
                                        break;
                                }

                                };
                                m.Show();
                            };
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Saves one attendance cell, where valor is the absence flag and true means absent. It is
        /// sent as "true|" or "false|" with an empty justification part, the same
        /// "flag|justification" shape that CargarEstudiante parses.
        /// </summary>
        public void ActualizarAsistencia(ConfiguracionEvaluacion info, int indiceColumna, int indiceEstudiante, bool valor)
        {
            // A save row holds the student index, column index, current cell value, new value and
            // student consecutive. One cell is sent per call.
            object[][] datos = new object[][] {
                    new object[] {
                        indiceEstudiante,
                        indiceColumna,
                        info.Datos[indiceEstudiante][indiceColumna].Valor,
                        $"{valor.ToString().ToLower()}|",
                        info.Estudiantes[indiceEstudiante].matpla_consecutivoP
                    }
                };

            EvaluacionesService svc = new EvaluacionesService(JackApplication.AplentId);
            // The reply lists the cells the service changed (Item1) and the recalculated absence
            // percentages (Item2). Both are merged into the shared model in the continuation,
            // before any view is touched.
            svc.Guardar(datos, info.plaaca_consecutivoP, "Asistencia", info.IdSesion)
            .ContinueWith(t =>
            {
                if (t.Exception != null)
                {
                    Activity.RunOnUiThread(() =>
                    {
                        ((JackApplication)Activity.Application).LogException(t.Exception);
                        if (t.Exception.InnerException.Message.Contains("conexión a internet"))
                        {
                            Toast.MakeText(Activity, t.Exception.InnerException.Message, ToastLength.Long).Show();
                        }
                        else
                        {
                            Toast.MakeText(Activity, "Ocurrió un error al guardar la información de asistencia, por favor intentelo nuevamente.", ToastLength.Long).Show();
                        }
                    });
                    return;
                }

                ActualizacionesEvaluacion actualizaciones = t.Result;

                // Each Item1 entry is [row, col, value, optional editable]. Whole numbers that
                // arrive as Int64 are stored as double, so 2L becomes 2.0.
                foreach (List<object> item in actualizaciones.Item1)
                {
                    int row = Convert.ToInt32(item[0]);
                    int col = Convert.ToInt32(item[1]);
                    object value = item[2];
                    if (value is Int64) value = Convert.ToDouble(value);
                    info.Datos[row][col].Valor = value;

                    // The editable item is optional: an entry with three items, or with a null
                    // fourth item, keeps the cell's current Editable value.
                    if (item.Count > 3)
                    {
                        object editable = item[3];

                        if (editable != null)
                        {
                            info.Datos[row][col].Editable = (bool)editable;
                        }
                    }
                }

                // Item2 may be null. When it is present, each entry is [student row, percentage]
                // and overwrites that student's matpla_porcentaje_inasistencia.
                if (actualizaciones.Item2 != null)
                {
                    foreach (List<object> item in actualizaciones.Item2)
                    {
                        int row = Convert.ToInt32(item[0]);
                        float porcentaje = Convert.ToSingle(item[1]);
                        info.Estudiantes[row].matpla_porcentaje_inasistencia = porcentaje;
                    }
                }

                // The author and time are stamped locally on the edited cell from the model's user
                // and the device clock, not taken from the reply.
                info.Datos[indiceEstudiante][indiceColumna].ActualizadoPor = info.Usuario;
                info.Datos[indiceEstudiante][indiceColumna].FechaActualizacion = DateTime.Now;
                // This is set in the continuation, so the model already shows the cancellation
                // when Update runs on the UI thread.
                if (estaCancelado)
                {
                    info.Estudiantes[indiceEstudiante].matpla_estado = '3';
                }
                Activity.RunOnUiThread(() =>
                {
                    // Clearing the flag here keeps the next save from cancelling again. A
                    // cancelled student is handed to the activity's Update instead of having the
                    // row redrawn here.
                    if (estaCancelado)
                    {
                        estaCancelado = false;
                        DetalleActivity.Update(info, indiceEstudiante);
                   }
                    else
                    {
                        CargarEstudiante(info, indiceEstudiante, indiceColumna);
                    }
                });
            });
        }


        /// <summary>
        /// Removes a justification but keeps the absence by sending "true|", an absence flag of
        /// true with an empty justification. It then merges the reply and hands off exactly as
        /// ActualizarAsistencia does.
        /// </summary>
        public void EliminarJustificacion(ConfiguracionEvaluacion info, int indiceColumna, int indiceEstudiante)
        {
            object[][] datos = new object[][] {
                    new object[] {
                        indiceEstudiante,
                        indiceColumna,
                        info.Datos[indiceEstudiante][indiceColumna].Valor,
                        "true|",
                        info.Estudiantes[indiceEstudiante].matpla_consecutivoP
                    }
                };

            EvaluacionesService svc = new EvaluacionesService(JackApplication.AplentId);
            svc.Guardar(datos, info.plaaca_consecutivoP, "Asistencia", info.IdSesion)
            .ContinueWith(t =>
            {
                if (t.Exception != null)
                {
                    Activity.RunOnUiThread(() =>
                    {
                        ((JackApplication)Activity.Application).LogException(t.Exception);
                        if (t.Exception.InnerException.Message.Contains("conexión a internet"))
                        {
                            Toast.MakeText(Activity, t.Exception.InnerException.Message, ToastLength.Long).Show();
                        }
                        else
                        {
                            Toast.MakeText(Activity, "Ocurrió un error al guardar las justificaciones, por favor intentelo nuevamente.", ToastLength.Long).Show();
                        }
                    });
                    return;
                }
                ActualizacionesEvaluacion actualizaciones = t.Result;
                foreach (List<object> item in actualizaciones.Item1)
                {
                    int row = Convert.ToInt32(item[0]);
                    int col = Convert.ToInt32(item[1]);
                    object value = item[2];
                    if (value is Int64) value = Convert.ToDouble(value);
                    info.Datos[row][col].Valor = value;

                    if (item.Count > 3)
                    {
                        object editable = item[3];

                        if (editable != null)
                        {
                            info.Datos[row][col].Editable = (bool)editable;
                        }
                    }
                }

                if (actualizaciones.Item2 != null)
                {
                    foreach (List<object> item in actualizaciones.Item2)
                    {
                        int row = Convert.ToInt32(item[0]);
                        float porcentaje = Convert.ToSingle(item[1]);
                        info.Estudiantes[row].matpla_porcentaje_inasistencia = porcentaje;
                    }
                }

                info.Datos[indiceEstudiante][indiceColumna].ActualizadoPor = info.Usuario;
                info.Datos[indiceEstudiante][indiceColumna].FechaActualizacion = DateTime.Now;
                if (estaCancelado)
                {
                    info.Estudiantes[indiceEstudiante].matpla_estado = '3';
                }
                Activity.RunOnUiThread(() =>
                {
                    if (estaCancelado)
                    {
                        estaCancelado = false;
                        DetalleActivity.Update(info, indiceEstudiante);
                    }
                    else
                    {
                        CargarEstudiante(info, indiceEstudiante, indiceColumna, true);
                    }
                });
            });
        }
        /// <summary>
        /// Redraws one row from the model and then refreshes the count label. It finds the row view
        /// by its tag, derives attended or absent from the cell value, and shows or hides the
        /// justification widgets to match.
        /// </summary>
        public void CargarEstudiante(ConfiguracionEvaluacion infoAsistencia, int indiceEstudiante, int indiceColumna, bool esJustificacion = false)
        {
            // Rows are tagged "vista" plus the column index, e.g. "vista5" for column 5.
            // FindViewWithTag searches only the recycler's current children, so the row must be
            // laid out for the lookup to find it.
            View evAsisItem = rootViewAsistencia.FindViewWithTag("vista" + indiceColumna);
            var swAsis = evAsisItem.FindViewById<SwitchCompat>(Resource.Id.evSwitchAsis);
            var txtAsis = evAsisItem.FindViewById<TextView>(Resource.Id.evTextAsis);
            var vAsis = evAsisItem.FindViewById<View>(Resource.Id.evStateJust);
            var txtJust = evAsisItem.FindViewById<TextView>(Resource.Id.evTextJust);
            var vJust = evAsisItem.FindViewById<View>(Resource.Id.evStateJustInner);
            var btnJust = evAsisItem.FindViewById<ImageView>(Resource.Id.evBtnOptions);
            var btnAgregarJust = evAsisItem.FindViewById<TextView>(Resource.Id.evBtnJust);
            btnAgregarJust.PaintFlags |= Android.Graphics.PaintFlags.UnderlineText;
            DatoEvaluacion datoAsistencia = infoAsistencia.Datos[indiceEstudiante][indiceColumna];
            evAsisItem.Tag = "vista" + indiceColumna;
            // A null cell value leaves asis true, so the row shows "Asistió".
            bool asis = true;
            object valueAsis = datoAsistencia.Valor;
            if (valueAsis != null)
            {
                // An absence-detail cell holds a bool that is true when the student was absent.
                if (infoAsistencia.Columnas[indiceColumna].Tipo == "DetalleInasistencia")
                {
                    asis = !(bool)valueAsis;
                }
                else
                {
                    // A justification cell holds "flag|text". Splitting into at most two parts
                    // keeps any later bars in the text, so "true|a|b" gives an absence with
                    // justification "a|b".
                    string[] splits = valueAsis.ToString().Split(new[] { '|' }, 2);
                    asis = !bool.Parse(splits[0]);
                    string just = splits[1];
                    // An absence with text shows the text and the options button. An absence with
                    // empty text ("true|") shows the add link instead, and attendance hides the
                    // justification area.
                    if (!asis)
                    {
                        if (!string.IsNullOrEmpty(just))
                        {
                            txtJust.Visibility = ViewStates.Visible;
                            txtJust.Text = just;
                            vJust.Visibility = ViewStates.Visible;
                            btnJust.Visibility = ViewStates.Visible;
                            btnAgregarJust.Visibility = ViewStates.Gone;
                        }
                        else
                        {
                            vAsis.Visibility = ViewStates.Visible;
                            vJust.Visibility = ViewStates.Visible;
                            btnAgregarJust.Visibility = ViewStates.Visible;
                            txtJust.Visibility = ViewStates.Gone;
                            btnJust.Visibility = ViewStates.Gone;
                        }
                    }
                    else
                    {
                        vJust.Visibility = ViewStates.Gone;
                        btnAgregarJust.Visibility = ViewStates.Gone;
                    }
                }
            }
            // The label, its colour and the switch thumb tint all follow asis.
            txtAsis.Text = asis ? "Asistió" : "No asistió";
            txtAsis.SetTextColor(Resources.GetColor(asis ? Resource.Color.evPositiveColor : Resource.Color.evNegativeColor));
            swAsis.ThumbDrawable.SetColorFilter(Resources.GetColor(asis ? Resource.Color.evPositiveColor : Resource.Color.evNegativeColor), Android.Graphics.PorterDuff.Mode.Multiply);
            if (!datoAsistencia.Editable || infoAsistencia.Cerrado)
            {
                swAsis.Enabled = false;
            };
            // A student in state '3' gets the cancellation notice in the justification area in
            // place of any justification, whatever the cell holds.
            if (infoAsistencia.Estudiantes[indiceEstudiante].matpla_estado == '3')
            {
                btnJust.Visibility = ViewStates.Gone;
                txtJust.Visibility = ViewStates.Visible;
                txtJust.Text = "Cancelado por inasistencia";
                vJust.Visibility = ViewStates.Visible;
                vAsis.Visibility = ViewStates.Visible;
                txtJust.SetTextColor(Resources.GetColor(Resource.Color.evNegativeColor));
                btnAgregarJust.Visibility = ViewStates.Gone;
            }
            // Column 2 is read again so the count label picks up any value the save merged into
            // it.
            inasistenciasInasistencias.Text = infoAsistencia.Datos[indiceEstudiante][2].Valor.ToString();
        }
    }
}

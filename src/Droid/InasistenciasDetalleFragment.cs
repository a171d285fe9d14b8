/*
 * Shows the attendance list for one schedule entry. It loads the group's attendance table from the
 * service, builds a row adapter on that entry's column, and wires the switch, add-reason and
 * reason-menu events. Turning a switch to absent first calls ValidarPerdidaInasistencia, and if
 * the answer says the course would be cancelled, a dialog asks before saving. Saves go through
 * Guardar and merge the returned cells and percentages into the shared info. They then redraw one
 * row or, after a cancellation, make the host activity reload every live page. Service
 * continuations run off the UI thread, so view changes are posted through RunOnUiThread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using DRAROLIO.Jack.Mobile.Droid.Code.Evaluaciones.Tabs;

namespace DRAROLIO.Jack.Mobile.Droid
{
    public class InasistenciasDetalleFragment : Android.Support.V4.App.Fragment
    {        
        /// <summary>
        /// The page position, read from the arguments in OnCreateView. It indexes the activity's
        /// horarios and is the spinner selection this page always returns to.
        /// </summary>
        private int indiceHorario;        
        private RecyclerView rootViewAsistencia;
        private TextView inasistencias;
        private TextView mensaje;
        private View detalleAsistencia;
        private List<TextView> auditorias = new List<TextView>();
        private ProgressBar progressBar;
        private ScrollView mainContainer;
        private Spinner spinner;

        /// <summary>
        /// Shared between the checks and the saves. It is set from the result of
        /// ValidarPerdidaInasistencia and read by ActualizarAsistencia and EliminarJustificacion to
        /// mark the student cancelled. It goes back to false once the activity is told to reload.
        /// </summary>
        public bool estaCancelado = false;

        /// <summary>
        /// The index goes in the arguments bundle, so it is still there when the framework
        /// recreates the fragment.
        /// </summary>
        public static InasistenciasDetalleFragment NewInstance(int index)
        {
            InasistenciasDetalleFragment fragment = new InasistenciasDetalleFragment();
            var args = new Bundle();
            args.PutInt("index", index);
            fragment.Arguments = args;
            return fragment;
        }
                
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Use this to return your custom view for this Fragment
            View rootView = inflater.Inflate(Resource.Layout.fragment_inasistencias_detalle, container, false);

            // A missing "index" argument falls back to page 0.
            indiceHorario = Arguments.GetInt("index", 0);

            spinner = rootView.FindViewById<Spinner>(Resource.Id.spinnerCurso);           
            rootViewAsistencia = rootView.FindViewById<RecyclerView>(Resource.Id.rvDetalleInasistencias);
            inasistencias = rootView.FindViewById<TextView>(Resource.Id.textViewDetalleInasistencia);
            detalleAsistencia = rootView.FindViewById(Resource.Id.detalleInasistencia);
            mensaje = rootView.FindViewById<TextView>(Resource.Id.labelMessage);
            progressBar = rootView.FindViewById<ProgressBar>(Resource.Id.pbCarga);
            mainContainer = rootView.FindViewById<ScrollView>(Resource.Id.scrollViewContainer);

            var llm = new NoScrollLinearLayoutManager(Activity);
            rootViewAsistencia.SetLayoutManager(llm);

            // Loading starts as soon as the views are found. When the result arrives,
            // mainContainer is shown and the progress bar is hidden.
            CargarAsistencia();

            return rootView;
        }

        public void cargarSpinner()
        {
            // The spinner lists every schedule entry and starts on this page's own entry.
            spinner.Adapter = new CursosSpinnerAdapter(Activity, DetalleActivity.horarios);

            spinner.SetSelection(indiceHorario);

            // Every load runs this again, so the handler is taken off before it is added.
            spinner.ItemSelected -= spinner_ItemSelected;
            spinner.ItemSelected += spinner_ItemSelected;
        }

        void spinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {

            Spinner selector = (Spinner)sender;
            // The item's text must parse as an int and is taken as the page to move to. The
            // spinner is then put back on indiceHorario, because this page always stands for its
            // own entry and only the pager changes. If that reset raises the event again, the
            // position equals indiceHorario and nothing happens.
            int selectedPosition = int.Parse(selector.GetItemAtPosition(e.Position).ToString());
            selector.SetSelection(indiceHorario);

            if (selectedPosition != indiceHorario)
            {
                DetalleActivity.ChangeDate(selectedPosition);
            }
        }
                
        public InasistenciasDetalleActivity DetalleActivity
        {
            // A cast to the host activity, so this fragment works only inside
            // InasistenciasDetalleActivity.
            get { return (InasistenciasDetalleActivity)Activity; }
        }
                
        public void ExpandAuditoria()
        {
            foreach (TextView auditoria in auditorias)
                auditoria.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Called from the pager adapter's GetItemPosition after the activity reports changed data.
        /// It fetches everything again rather than reusing infoAsistencia.
        /// </summary>
        public void Update()
        {
            this.CargarAsistencia();
        }

        /// <summary>
        /// Redraws one row from the activity's shared info and indices, and is used for the
        /// neighbouring pages. CargarEstudiante needs that student's row view to be present in this
        /// page's list.
        /// </summary>
        public void UpdateEstudiante()
        {
            this.CargarEstudiante(DetalleActivity.infoAsistencia, DetalleActivity.indiceEstudiante, DetalleActivity.indiceColumna);
        }

        public void CollapseAuditoria()
        {
            foreach (TextView auditoria in auditorias)
                auditoria.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Fetches the attendance table for this page's entry and wires every row handler on the
        /// result. All the handlers share the one info instance, so saves and redraws see each
        /// other's changes.
        /// </summary>
        private void CargarAsistencia()
        {
            this.Activity.RunOnUiThread(
                () =>
                {
                    cargarSpinner();
                }
            );

            // Each load makes its own service instance. The switch and menu handlers below capture
            // that same instance.
            EvaluacionesService servicio = new EvaluacionesService(JackApplication.AplentId);
            servicio.GetTablaEvaluacion(DetalleActivity.horarios[indiceHorario].hor_plaaca_consecutivo, "Asistencia", Settings.IdSesion)
                .ContinueWith(
                    t =>
                    {
                        // On failure the whole activity closes, not just this page.
                        if (t.Exception != null)
                        {
                            this.Activity.RunOnUiThread(
                                () =>
                                {
                                    Toast.MakeText(Activity, "Ocurrió un error al consultar la información del grupo", ToastLength.Short).Show();
                                    this.Activity.Finish();
                                }
                            );
                            return;
                        }
                        ConfiguracionEvaluacion info = t.Result;
                        // IdSesion and plaaca_consecutivoP are copied onto info because
                        // ActualizarAsistencia and EliminarJustificacion read them back from info
                        // when saving.
                        info.IdSesion = Settings.IdSesion;
                        info.plaaca_consecutivoP = DetalleActivity.horarios[indiceHorario].hor_plaaca_consecutivo;

                        this.Activity.RunOnUiThread(
                            () => 
                            {
                                this.mainContainer.Visibility = ViewStates.Visible;
                                this.progressBar.Visibility = ViewStates.Gone;
                            }
                        );

                        // Handlers are wired only when there are students. With none, only the
                        // message is shown.
                        if (info.Estudiantes.Count > 0)
                        {
                            // Buscar la columna de asistencia del horario actual
                            var horario = info.Columnas.FirstOrDefault(c => c.Id == DetalleActivity.horarios[indiceHorario].hor_consecutivoP);
                            // indexHorario is the position of this entry's column in every Datos
                            // row. Every save and redraw receives it as indiceColumna.
                            int indexHorario = info.Columnas.IndexOf(horario);

                            InasistenciasDetalleAdapter adapter = new InasistenciasDetalleAdapter(info, info.Estudiantes, indexHorario);
                            this.Activity.RunOnUiThread(
                                () =>
                                {
                                    rootViewAsistencia.SetAdapter(adapter);
                                }
                            );
                            // The handler captures checkeado and esCancelar, so they persist
                            // across events on this adapter. Trace of a declined cancellation: the
                            // switch goes to absent and checkeado is true, so the check runs.
                            // Cancelar then sets checkeado false and esCancelar true and re-checks
                            // the switch. When that re-check comes back here, isChecked is true
                            // but esCancelar skips the save. Because checkeado is false, the else
                            // branch resets both flags without calling the service.
                            bool checkeado = true;
                            bool esCancelar = false;
                            adapter.CheckedChange += (object sender, Tuple<int, View> e) =>
                            {
                                // Events raised while the adapter's primeraVez is set are ignored.
                                if (!adapter.primeraVez)
                                {
                                    int indiceEstudiante = e.Item1;
                                    View item = e.Item2;
                                    // Each switch is tagged with its student index, so the row
                                    // view is searched by that tag.
                                    SwitchCompat switchs = (SwitchCompat)item.FindViewWithTag(indiceEstudiante);
                                    bool isChecked = switchs.Checked;
                                    if (isChecked && !esCancelar)
                                    {
                                        // The adapter switch means present when checked, while the
                                        // saved value is the absence flag, so the value is
                                        // inverted. A present mark never cancels, whatever an
                                        // earlier declined check left in estaCancelado.
                                        estaCancelado = false;
                                        ActualizarAsistencia(info, indexHorario, indiceEstudiante, !isChecked);
                                        return;
                                    }

                                    // Marking absent: the server is asked first whether this
                                    // absence would cancel the course.
                                    if (checkeado)
                                    {
                                        servicio.ValidarPerdidaInasistencia(info.Estudiantes[indiceEstudiante].matpla_consecutivoP, horario.Id, info.Estudiantes[indiceEstudiante].matpla_estado, true)
                                       .ContinueWith(
                                           t2 =>
                                           {
                                               if (t2.Exception != null)
                                               {
                                                   this.Activity.RunOnUiThread(
                                                       () =>
                                                       {
                                                           Toast.MakeText(Activity, "Ocurrió un error al consultar la información de asistencia", ToastLength.Short).Show();
                                                           // A failed check re-checks the switch the same way a
                                                           // declined dialog does. The flags make the handler
                                                           // skip the event that the re-check raises, so
                                                           // nothing is saved.
                                                           checkeado = false;
                                                           esCancelar = true;
                                                           switchs.Checked = true;
                                                       }
                                                   );

                                                   return;
                                               }

                                               // Stored in the field rather than a local, so the
                                               // save's completion knows to mark the student
                                               // cancelled.
                                               estaCancelado = t2.Result;

                                               this.Activity.RunOnUiThread(
                                                   () =>
                                                   {
                                                       if (estaCancelado)
                                                       {
                                                           Android.Support.V7.App.AlertDialog.Builder alert = new Android.Support.V7.App.AlertDialog.Builder(this.Activity);
                                                           alert.SetTitle("Cancelación por Inasistencia");
                                                           alert.SetMessage("Al ingresar esta inasistencia se le cancelará el curso al estudiante ¿Desea Continuar?");

                                                           alert.SetPositiveButton("Aceptar", (sender2, args) =>
                                                           {
                                                               // The list is hidden behind the progress bar while
                                                               // the save and the page reload run.
                                                               this.mainContainer.Visibility = ViewStates.Gone;
                                                               this.progressBar.Visibility = ViewStates.Visible;
                                                               ActualizarAsistencia(info, indexHorario, indiceEstudiante, !isChecked);

                                                           });
                                                           alert.SetNegativeButton("Cancelar", (sender2, args) =>
                                                           {
                                                               checkeado = false;
                                                               esCancelar = true;
                                                               switchs.Checked = true;
                                                           });

                                                           // Cancelling the dialog resets the flags as Cancelar does.
                                                           alert.SetOnCancelListener(new Code.Utils.AlertCancel(this.Activity, switchs, () => { checkeado = false; esCancelar = true; }));
                                                           alert.SetCancelable(true);
                                                           alert.Show();
                                                       }
                                                       else
                                                           ActualizarAsistencia(info, indexHorario, indiceEstudiante, !isChecked);
                                                   }
                                               );
                                           }
                                       );
                                    }
                                    else
                                    {
                                        // Reached for the event that follows a re-check after a
                                        // decline or a failed check. Both flags are reset so that
                                        // the next real change is handled normally.
                                        checkeado = true;
                                        esCancelar = false;
                                    }
                                }
                            };

                            // A tap on add reason opens the justification dialog for this student
                            // and column. The dialog receives this fragment and the same info
                            // instance.
                            adapter.AddJust += (object sender, int e) =>
                            {
                                int indiceEstudiante = e;

                                new EditJustificacionDialog(info, indexHorario, indiceEstudiante, true, this, null)
                                .Show(this.Activity.SupportFragmentManager.BeginTransaction(), "just_dialog");
                            };

                            // The row's more button anchors a popup menu offering Editar and
                            // Eliminar.
                            adapter.EditJust += (object sender, Tuple<int, View> e) =>
                            {
                                int indiceEstudiante = e.Item1;
                                View item = e.Item2;

                                var button = item.FindViewById<ImageView>(Resource.Id.btnMoreOpsInasistenciasDetalle);
                                Android.Widget.PopupMenu menu = new Android.Widget.PopupMenu(Activity, button);
                                menu.Inflate(Resource.Menu.menuInasistenciaDetalle);

                                menu.MenuItemClick += (s1, arg1) =>
                                {
                                    // The choice is matched on its displayed title, so these
                                    // strings must equal the titles in the menu resource.
                                    switch (arg1.Item.TitleFormatted.ToString())
                                    {
                                        case "Editar":
                                            // Editar opens the same dialog as adding a reason.
                                            new EditJustificacionDialog(info, indexHorario, indiceEstudiante, true, this, null)
                                           .Show(this.Activity.SupportFragmentManager.BeginTransaction(), "just_dialog");

                                            break;
                                        case "Eliminar":
                                            // Removing a reason runs the same cancellation check
                                            // and shows the same dialog text as marking absent.
                                            // Here Cancelar only closes the dialog.
                                            servicio.ValidarPerdidaInasistencia(info.Estudiantes[indiceEstudiante].matpla_consecutivoP, horario.Id, info.Estudiantes[indiceEstudiante].matpla_estado, true)
                                                .ContinueWith(
                                                    t2 =>
                                                    {
                                                        if (t2.Exception != null)
                                                        {
                                                            this.Activity.RunOnUiThread(
                                                                    () =>
                                                                    {
                                                                        Toast.MakeText(Activity, "Ocurrió un error al consultar la información de asistencia", ToastLength.Short).Show();
                                                                    }
                                                                );
                                                            return;
                                                        }

                                                        // Sets the shared flag, which EliminarJustificacion
                                                        // reads to choose between a full reload and a
                                                        // single-row redraw.
                                                        estaCancelado = t2.Result;

                                                        this.Activity.RunOnUiThread(
                                                            () =>
                                                            {
                                                                if (estaCancelado)
                                                                {
                                                                    Android.Support.V7.App.AlertDialog.Builder alert = new Android.Support.V7.App.AlertDialog.Builder(this.Activity);
                                                                    alert.SetTitle("Cancelación por Inasistencia");
                                                                    alert.SetMessage("Al ingresar esta inasistencia se le cancelará el curso al estudiante ¿Desea Continuar?");

                                                                    alert.SetPositiveButton("Aceptar", (sender2, args) =>
                                                                    {
                                                                        EliminarJustificacion(info, indexHorario, indiceEstudiante);
                                                                    });
                                                                    alert.SetNegativeButton("Cancelar", (sender2, args) => { });
                                                                    alert.SetCancelable(true);
                                                                    alert.Show();
                                                                }
                                                                else
                                                                    EliminarJustificacion(info, indexHorario, indiceEstudiante);
                                                            }
                                                        );
                                                    }
                                                );
                                            break;
                                    }
                                };
                                menu.Show();
                            };
                        }
                        else
                        {
                            this.Activity.RunOnUiThread(
                                () =>
                                {
                                    ShowMessage("El curso actual no tiene estudiantes activos en el momento");
                                }
                            );
                        }
                    }
                );
        }

        /// <summary>
        /// Saves one attendance cell. valor is the absence flag, sent as lowercase text plus a bar
        /// with no reason. Example: a switch turned to absent gives isChecked false, valor true and
        /// the text "true|". The row sent holds the student index, the column, the current value,
        /// the new text and the student's matpla_consecutivoP.
        /// </summary>
        private void ActualizarAsistencia(ConfiguracionEvaluacion info, int indiceColumna, int indiceEstudiante, bool valor)
        {
            var actualizaciones = new object[][]
            {
                new object[]{ indiceEstudiante, indiceColumna, info.Datos[indiceEstudiante][indiceColumna].Valor, valor.ToString().ToLower()+"|", info.Estudiantes[indiceEstudiante].matpla_consecutivoP }
            };
            EvaluacionesService servicio = new EvaluacionesService(JackApplication.AplentId);
            servicio.Guardar(actualizaciones, info.plaaca_consecutivoP, "Asistencia", info.IdSesion)
                .ContinueWith(
                delegate (Task<ActualizacionesEvaluacion> t)
                {
                    // t.Exception is an AggregateException, so its inner exception carries the
                    // service message. A message that mentions the internet connection is shown as
                    // it is, and any other error gets the generic text.
                    if (t.Exception != null)
                    {
                        this.Activity.RunOnUiThread(
                            () =>
                            {
                                if (t.Exception.InnerException.Message.Contains("conexión a internet"))
                                {
                                    Toast.MakeText(Activity, t.Exception.InnerException.Message, ToastLength.Short).Show();
                                    return;
                                }
                                Toast.MakeText(Activity, "Ocurrió un error al guardar la información de asistencia, por favor intentelo nuevamente.", ToastLength.Short).Show();
                            }
                        );
                    }
                    else
                    {
                        // Merging the response: each Item1 row holds the student index, the
                        // column, the new value and an optional editable flag. Each Item2 row
                        // holds a student index and that student's absence percentage.
                        ActualizacionesEvaluacion actu = t.Result;

                        // update info
                        foreach (var fila in actu.Item1)
                        {
                            int ii = Convert.ToInt32(fila[0]);
                            int jj = Convert.ToInt32(fila[1]);
                            object valorNuevo = fila[2];
                            // Json.NET reads whole numbers as Int64, and they are stored here as
                            // double.
                            if (valorNuevo is System.Int64)
                                valorNuevo = Convert.ToDouble(valorNuevo);

                            info.Datos[ii][jj].Valor = valorNuevo;
                            if (fila.Count > 3) // El editable alguna vez se modificó de estado
                            {
                                object edit = fila[3];
                                if (edit != null)
                                    info.Datos[ii][jj].Editable = (bool)edit;
                            }
                        }
                        if (actu.Item2 != null)
                        {
                            foreach (var actualizacion in actu.Item2)
                            {
                                int ii = Convert.ToInt32(actualizacion[0]);
                                float porcentaje = Convert.ToSingle(actualizacion[1]);
                                info.Estudiantes[ii].matpla_porcentaje_inasistencia = porcentaje;
                            }
                        }

                        // The editor and the time are stamped locally, from info.Usuario and the
                        // device clock.
                        info.Datos[indiceEstudiante][indiceColumna].ActualizadoPor = info.Usuario;
                        info.Datos[indiceEstudiante][indiceColumna].FechaActualizacion = DateTime.Now;

                        // '3' is the state that CargarEstudiante draws as cancelled for absence.
                        if (estaCancelado)
                            info.Estudiantes[indiceEstudiante].matpla_estado = '3';
                    }

                    // The failure branch does not return, so this step also runs after a failed
                    // save and redraws from info as it stood. After a cancellation the flag is
                    // cleared and the activity's Update reloads every live page, because the
                    // student's state changed. Otherwise only this row is redrawn.
                    this.Activity.RunOnUiThread(
                        () =>
                        {
                            if (estaCancelado)
                            {
                                estaCancelado = false;
                                this.DetalleActivity.Update(info);
                            }
                            else
                                this.CargarEstudiante(info, indiceEstudiante, indiceColumna);
                        }
                    );
                }
            );
        }

        /// <summary>
        /// Clears the reason by saving "true|". The student stays absent with an empty reason,
        /// which CargarEstudiante draws with the add-reason link. The merge matches
        /// ActualizarAsistencia, but here a failure returns before any redraw.
        /// </summary>
        public void EliminarJustificacion(ConfiguracionEvaluacion info, int indiceColumna, int indiceEstudiante)
        {
            var actualizaciones = new object[][]
            {
                new object[]{ indiceEstudiante, indiceColumna, info.Datos[indiceEstudiante][indiceColumna].Valor, "true|", info.Estudiantes[indiceEstudiante].matpla_consecutivoP }
            };
            EvaluacionesService servicio = new EvaluacionesService(JackApplication.AplentId);
            servicio.Guardar(actualizaciones, info.plaaca_consecutivoP, "Asistencia", info.IdSesion)
                .ContinueWith(
                delegate (Task<ActualizacionesEvaluacion> t)
                {
                    if (t.Exception != null)
                    {
                        this.Activity.RunOnUiThread(
                            () =>
                            {
                                if (t.Exception.InnerException.Message.Contains("conexión a internet"))
                                {
                                    Toast.MakeText(Activity, t.Exception.InnerException.Message, ToastLength.Short).Show();
                                    return;
                                }
                                Toast.MakeText(Activity, "Ocurrió un error al eliminar la justificación", ToastLength.Short).Show();
                            }
                        );
                        return;
                    }
                    else
                    {
                        ActualizacionesEvaluacion actu = t.Result;

                        // update info
                        foreach (var fila in actu.Item1)
                        {
                            int ii = Convert.ToInt32(fila[0]);
                            int jj = Convert.ToInt32(fila[1]);
                            object valorNuevo = fila[2];
                            if (valorNuevo is System.Int64)
                                valorNuevo = Convert.ToDouble(valorNuevo);

                            info.Datos[ii][jj].Valor = valorNuevo;
                            if (fila.Count > 3) // El editable alguna vez se modificó de estado
                            {
                                object edit = fila[3];
                                if (edit != null)
                                    info.Datos[ii][jj].Editable = (bool)edit;
                            }
                        }
                        if (actu.Item2 != null)
                        {
                            foreach (var actualizacion in actu.Item2)
                            {
                                int ii = Convert.ToInt32(actualizacion[0]);
                                float porcentaje = Convert.ToSingle(actualizacion[1]);
                                info.Estudiantes[ii].matpla_porcentaje_inasistencia = porcentaje;
                            }
                        }

                        info.Datos[indiceEstudiante][indiceColumna].ActualizadoPor = info.Usuario;
                        info.Datos[indiceEstudiante][indiceColumna].FechaActualizacion = DateTime.Now;

                        // estaCancelado was set by the check in the menu's Eliminar handler.
                        if (estaCancelado)
                            info.Estudiantes[indiceEstudiante].matpla_estado = '3';
                    }

                    // Redraws as in ActualizarAsistencia: a full reload after a cancellation,
                    // otherwise a single row.
                    this.Activity.RunOnUiThread(
                        () =>
                        {
                            if (estaCancelado)
                            {
                                estaCancelado = false;
                                this.DetalleActivity.Update(info);
                            }
                            else
                                this.CargarEstudiante(info, indiceEstudiante, indiceColumna);
                        }
                    );
                }
            );
        }

        /// <summary>
        /// Redraws one student's row from info without rebuilding the adapter. The row view is
        /// found by its per_codigoP tag, so the row must be bound and present in the list. The tag
        /// is then set again to the same key.
        /// </summary>
        public void CargarEstudiante(ConfiguracionEvaluacion infoAsistencia, int indiceEstudiante, int indiceColumna)
        {
            string key = infoAsistencia.Estudiantes[indiceEstudiante].per_codigoP;

            View item = rootViewAsistencia.FindViewWithTag(key);
            TextView indice = item.FindViewById<TextView>(Resource.Id.tvIndiceEstudianteDetalleInasistencia);
            SwitchCompat switchs = item.FindViewById<SwitchCompat>(Resource.Id.swAsistenciaDetalleInasistencia);
            TextView nombreEstudiante = item.FindViewById<TextView>(Resource.Id.tvNombreEstudianteDetalleInasistencia);
            TextView asistencia = item.FindViewById<TextView>(Resource.Id.tvEstadoAsistenciaDetalleInasistencia);
            View containerMotivo = item.FindViewById<View>(Resource.Id.containerMotivoInasistenciaDetalle);
            TextView labelMotivo = item.FindViewById<TextView>(Resource.Id.tvMotivoInaistenciaDetalle);
            View borde = item.FindViewById<View>(Resource.Id.viewBordeMotivoInasistencia);
            ImageView menuMotivo = item.FindViewById<ImageView>(Resource.Id.btnMoreOpsInasistenciasDetalle);
            TextView agregarMotivo = item.FindViewById<TextView>(Resource.Id.tvAgregarMotivoInasistencia);
            agregarMotivo.PaintFlags = agregarMotivo.PaintFlags | Android.Graphics.PaintFlags.UnderlineText;

            DatoEvaluacion datoAsistencia = infoAsistencia.Datos[indiceEstudiante][indiceColumna];

            item.Tag = key;
            // Column 0 of each data row holds the number shown beside the student.
            indice.Text = infoAsistencia.Datos[indiceEstudiante][0].Valor.ToString();

            object dato = datoAsistencia.Valor;

            bool asistio = true;

            // A null cell leaves asistio true, so the student shows as attended.
            if (dato != null)
            {
                // Columns of type DetalleInasistencia hold a bool absence flag, and other columns
                // hold "flag|reason" text.
                if (infoAsistencia.Columnas[indiceColumna].Tipo == "DetalleInasistencia")
                {
                    asistio = !(bool)dato;
                }
                else
                {
                    // Splitting into at most two parts keeps any bar inside the reason. Example:
                    // "true|Cita" gives asistio false and the reason "Cita", so the reason label
                    // and its menu show. "true|" gives an empty reason, so the add-reason link
                    // shows instead. "false|" hides the reason area.
                    string[] partes = dato.ToString().Split(new[] { '|' }, 2);
                    // A stored value without a bar makes partes[1] throw, so the text must contain
                    // one.
                    asistio = !Boolean.Parse(partes[0]);
                    string motivo = partes[1];
                    if (!asistio)
                    {
                        if (!String.IsNullOrEmpty(motivo))
                        {
                            labelMotivo.Visibility = ViewStates.Visible;
                            labelMotivo.Text = motivo;
                            labelMotivo.SetTextColor(Android.Graphics.Color.Rgb(114, 114, 114));
                            borde.Visibility = ViewStates.Visible;
                            menuMotivo.Visibility = ViewStates.Visible;
                            agregarMotivo.Visibility = ViewStates.Gone;
                        }
                        else
                        {
                            containerMotivo.Visibility = ViewStates.Visible;
                            borde.Visibility = ViewStates.Visible;
                            agregarMotivo.Visibility = ViewStates.Visible;
                            labelMotivo.Visibility = ViewStates.Gone;
                            menuMotivo.Visibility = ViewStates.Gone;
                        }
                    }
                    else
                    {
                        containerMotivo.Visibility = ViewStates.Gone;
                        borde.Visibility = ViewStates.Gone;
                        agregarMotivo.Visibility = ViewStates.Gone;
                    }
                }
            }

            // The status text, its colour and the switch thumb tint all follow asistio.
            asistencia.Text = asistio ? "Asistió" : "No asistió";
            asistencia.SetTextColor(Resources.GetColor(asistio ? Resource.Color.colorAsistenciaSi : Resource.Color.colorAsistenciaNo));

            switchs.ThumbDrawable.SetColorFilter(Resources.GetColor(asistio ? Resource.Color.colorAsistenciaSi : Resource.Color.colorAsistenciaNo), Android.Graphics.PorterDuff.Mode.Multiply);

            // A cancelled student gets no switch and no menu, whatever the cell holds. The label
            // shows the cancellation in the absence colour.
            if (infoAsistencia.Estudiantes[indiceEstudiante].matpla_estado == '3')
            {
                switchs.Visibility = ViewStates.Gone;
                menuMotivo.Visibility = ViewStates.Gone;
                labelMotivo.Visibility = ViewStates.Visible;
                labelMotivo.Text = "Cancelado por inasistencia";
                borde.Visibility = ViewStates.Visible;
                containerMotivo.Visibility = ViewStates.Visible;
                labelMotivo.SetTextColor(Resources.GetColor(Resource.Color.colorAsistenciaNo));
                agregarMotivo.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Shown when the course has no active students. In that case no adapter is set on the
        /// list.
        /// </summary>
        private void ShowMessage(String message)
        {
            mensaje.Visibility = ViewStates.Visible;
            mensaje.Text = message;
        }
    }
}

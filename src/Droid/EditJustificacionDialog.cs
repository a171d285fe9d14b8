/*
 * Edits the justification text of one attendance cell, picked by student row and column in a
 * ConfiguracionEvaluacion, inside a dimmed dialog. OnCreateView loads the text after the first '|'
 * of the cell value and re-runs Validate on every edit. The Done key and the save button both call
 * Save, but only with non-empty text. Save sends one row to the service as "Asistencia" and copies
 * the returned cell values and absence percentages into info. It then stamps the edited cell and
 * dismisses, and has the host activity or one of the two fragments redraw. Failures are logged,
 * shown in a toast, and close the dialog.
 */
using System;
using System.Linq;

using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Text;
using Android.Views.InputMethods;
using Android.Graphics.Drawables;
using Android.Support.V4.App;


namespace DRAROLIO.Jack.Mobile.Droid
{
    public class EditJustificacionDialog : DialogFragment
    {
        private ConfiguracionEvaluacion info;

        private int indiceColumna;
        private int indiceEstudiante;

        private TextView msg;
        private EditText txt;
        private Button btn, cerrar;
        private Android.Widget.ProgressBar progress;
        
        private EvaluacionesService service;



        private bool esAsistencia;
        private InasistenciasDetalleFragment Fragment;
        private Code.Evaluaciones.Tabs.InasistenciasFragment FragmentAsistencia;




        /// <summary>
        /// Save writes the server's results into this info object, and the same object is handed to
        /// the caller that redraws. Only one of fragment or fragAsis needs to be set, matching
        /// esAsistencia.
        /// </summary>
        public EditJustificacionDialog(ConfiguracionEvaluacion info, int indiceColumna, int indiceEstudiante, bool esAsistencia = false, InasistenciasDetalleFragment fragment = null, Code.Evaluaciones.Tabs.InasistenciasFragment fragAsis = null)
        {
            this.info = info;
            this.indiceColumna = indiceColumna;
            this.indiceEstudiante = indiceEstudiante;
            this.service = new EvaluacionesService(JackApplication.AplentId);




            this.esAsistencia = esAsistencia;
            this.Fragment = fragment;
            this.FragmentAsistencia = fragAsis;
        }


        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The style is set in OnCreate, before the dialog view exists, so that DialogTheme
            // applies to it.
            SetStyle(DialogFragment.StyleNormal, Resource.Style.DialogTheme);
        }

        public override View OnCreateView(LayoutInflater inflater, Android.Views.ViewGroup container, Bundle savedInstanceState)
        {
            var rootView = inflater.Inflate(Resource.Layout.edit_evaluacion_dialog, container, false);




            // The keyboard opens with the dialog. The window is made transparent so the layout's
            // own shape shows, and the screen behind it is dimmed to 0.8.
            Dialog.Window.SetSoftInputMode(SoftInput.StateAlwaysVisible);
            Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
            var attributes = Dialog.Window.Attributes;
            attributes.DimAmount = 0.8f;
            Dialog.Window.Attributes = attributes;




            var lbl = rootView.FindViewById<TextView>(Resource.Id.edit_inasistencias_msg);
            this.txt = rootView.FindViewById<EditText>(Resource.Id.edit_observacion_msg);
            this.msg = rootView.FindViewById<TextView>(Resource.Id.edit_observacion_count);
            this.btn = rootView.FindViewById<Button>(Resource.Id.edit_observacion_btn);
            this.progress = rootView.FindViewById<Android.Widget.ProgressBar>(Resource.Id.edit_observacion_progress);
            // The cerrar field is the close button, while this view only clears the text.
            var limpiar = rootView.FindViewById<ImageView>(Resource.Id.edit_justificacion_cancelar);
            this.cerrar = rootView.FindViewById<Button>(Resource.Id.edit_observacion_cerrar_btn);










            lbl.Text = "Justificación";
            // The cell value is read as a "flag|text" string; everything after the first '|' is
            // shown. With no '|' the box starts empty, and a non-string value fails the cast.
            var texto = ((string)info.Datos[indiceEstudiante][indiceColumna].Valor).Split(new[] { '|' }, 2);
            this.txt.Text = texto.Length > 1 ? texto[1] : "";
            // Puts the cursor after the loaded text so typing continues from the end.
            this.txt.SetSelection(this.txt.Text.Length);
            // Called once so the button and the message start in the right state for the loaded
            // text.
            Validate();




            this.txt.TextChanged += (sender, e) =>
            {
                Validate();
            };

            txt.EditorAction += (sender, e) =>
            {
                // Only the Done action saves. Other editor actions are ignored.
                if (e.ActionId.Equals(ImeAction.Done))
                {
                    if (!string.IsNullOrEmpty(this.txt.Text))
                        Save();
                    else
                        Toast.MakeText(Activity, "El campo de justificación es requerido", ToastLength.Long).Show();
                }
            };

            btn.Click += (sender, e) =>
            {
                // Validate accepts empty text, so the empty check is made here before Save is
                // called.
                if (!string.IsNullOrEmpty(this.txt.Text))
                    Save();
                else
                    Toast.MakeText(Activity, "El campo de justificación es requerido", ToastLength.Long).Show();
            };

            this.cerrar.Click += (sender, e) =>
            {
                Dismiss();
            };


            limpiar.Click += (sender, e) =>
            {
                this.txt.Text = "";
            };



            return rootView;
        }

        private void Save()
        {
            if (Validate())
            {
                var manager = (InputMethodManager)Activity.GetSystemService(Android.Content.Context.InputMethodService);
                if (btn.WindowToken != null)
                {
                    manager.HideSoftInputFromWindow(btn.WindowToken, HideSoftInputFlags.None);
                }

                // Hiding both buttons while the request runs keeps the user from saving twice or
                // closing mid-save. They are not shown again because every outcome dismisses the
                // dialog.
                this.btn.Visibility = ViewStates.Gone;
                this.cerrar.Visibility = ViewStates.Gone;
                this.progress.Visibility = ViewStates.Visible;
                // One row in the order student index, column index, current value, new value,
                // enrolment key. The new value keeps the "flag|text" form with the flag set to
                // true.
                var datos = new[] {
                    new[]{
                        indiceEstudiante,
                        indiceColumna,
                       info.Datos[this.indiceEstudiante][this.indiceColumna].Valor,
                        "true|" + txt.Text,
                        info.Estudiantes[indiceEstudiante].matpla_consecutivoP
                    }};



                // The continuation does all its UI work through RunOnUiThread.
                this.service.Guardar(datos, this.info.plaaca_consecutivoP, "Asistencia", this.info.IdSesion)
                      .ContinueWith(t =>
                  {
                      if (t.Exception != null)
                      {
                          Activity.RunOnUiThread(() =>
                          {
                              ((JackApplication)Activity.Application).LogException(t.Exception);

                              if (t.Exception.InnerException.Message.Contains("conexión a internet"))
                                  Toast.MakeText(Activity, "Ocurrió un error al guardar las justificaciones, " + t.Exception.InnerException.Message, ToastLength.Long).Show();
                              else
                                  Toast.MakeText(Activity, "Ocurrió un error al guardar las justificaciones.", ToastLength.Long).Show();

                              Dismiss();
                          });
                          return;
                      }

                    var result = t.Result;



                    // Each Item1 row holds student, column and value, and may also hold an
                    // editable flag as a fourth entry.
                    foreach (var item in result.Item1)
                      {
                          var estud = Convert.ToInt32(item[0]);
                          var campo = Convert.ToInt32(item[1]);
                          var valor = item[2];

                        // A boxed long cannot be unboxed as double, and the grade views cast
                        // values with (double). Converting the value here keeps those casts from
                        // throwing.
                        if (valor is long)
                              valor = Convert.ToDouble(valor);

                          this.info.Datos[estud][campo].Valor = valor;
                          if (item.Count > 3)
                          {
                              var editable = item[3];
                              if (editable != null)
                                  this.info.Datos[estud][campo].Editable = (bool)editable;
                          }
                      }
                      // Item2 can be null. When present, each row gives a student index and that
                      // student's new absence percentage.
                      if (result.Item2 != null)
                      {
                          foreach (var item in result.Item2)
                          {
                              var estud = Convert.ToInt32(item[0]);
                              var porcentaje = Convert.ToSingle(item[1]);
                              this.info.Estudiantes[estud].matpla_porcentaje_inasistencia = porcentaje;
                          }
                      }

                    // Only the edited cell gets the author and time stamp, using the device's
                    // local time, even when the server changed other cells.
                    this.info.Datos[indiceEstudiante][indiceColumna].ActualizadoPor = this.info.Usuario;
                      this.info.Datos[indiceEstudiante][indiceColumna].FechaActualizacion = DateTime.Now;
                      Activity.RunOnUiThread(() =>
                  {
                      // When the host is an EvaluacionesDetalleActivity, its Update takes priority
                      // over either fragment. The dialog is dismissed before the reload starts.
                      var detalle = Activity as EvaluacionesDetalleActivity;
                      Dismiss();



                      // esAsistencia picks which fragment to reload; the other fragment reference
                      // may be null. The grades pager passes neither and redraws its pages.
                      if (detalle != null)
                          detalle.Update(info, "Asistencia");
                      else if (!esAsistencia)
                          FragmentAsistencia.CargarEstudiante(info, indiceEstudiante, indiceColumna, true);
                      else
                          Fragment.CargarEstudiante(info, indiceEstudiante, indiceColumna);


                  });
                  });
            }
        }

        private bool Validate()
        {
            // Text from 1 to 500 characters, or empty text, hides the message and shows the
            // button. At 501 characters the method returns false without changing either view, so
            // Save does nothing.
            if (string.IsNullOrEmpty(txt.Text) || txt.Text.Length <= 500)
            {
                msg.Visibility = ViewStates.Gone;
                btn.Visibility = ViewStates.Visible;
                return true;
            }

            return false;
        }
    }
}

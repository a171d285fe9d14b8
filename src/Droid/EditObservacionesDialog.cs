/*
 * Shows a borderless dialog for editing one student's free-text observation in the evaluation
 * grid, with a limit of 500 characters, and sends it to the evaluation service. The text is sent
 * as typed, empty text included, in a one-row batch with the student index, column index, previous
 * value and the student's matpla_consecutivoP. On success the reply's changed cells and absence
 * percentages are copied into the ConfiguracionEvaluacion passed in, and the edited cell is
 * stamped with the user and time. The host then redraws from that object after the dialog closes.
 * On failure the error is logged, shown in a toast, and the dialog closes.
 */
using System;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Content;
using DRAROLIO.Jack.Mobile.Droid.Code.Evaluaciones;
using DRAROLIO.Jack.Mobile.Droid.Code.Evaluaciones.Tabs;
using Java.Util;
using Java.Security;
using Android.Views.InputMethods;
using System.Collections.Generic;

namespace DRAROLIO.Jack.Mobile.Droid
{
	public class EditObservacionesDialog : DialogFragment
	{
		/// <summary>
		/// Shared with the caller: Save updates it in place, and the host redraws from it.
		/// </summary>
		ConfiguracionEvaluacion info;
		int indiceColumna;
		int indiceEstudiante;
		TextView msg;
		EditText txt;
		Button btn;
		Button cerrar;
		ProgressBar progress;
		/// <summary>
		/// Null unless the dialog is opened from a fragment; it is only used when the host is not
		/// an EvaluacionesDetalleActivity.
		/// </summary>
		EvaluacionesFragmentTest fragmentObs;
		EvaluacionesService service;
		View Parent;

			
		public EditObservacionesDialog(ConfiguracionEvaluacion info, int indiceColumna, int indiceEstudiante, EvaluacionesFragmentTest fragment = null, View view = null)
		{
			this.info = info;
			this.indiceColumna = indiceColumna;
			this.indiceEstudiante = indiceEstudiante;
			this.service = new EvaluacionesService(JackApplication.AplentId);
			this.fragmentObs = fragment;
			this.Parent = view;
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			SetStyle(DialogFragment.StyleNormal, Resource.Style.Dialog_no_border);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// Uses its own layout, so the title and text ids differ from the grade dialogs, while
			// the button, message and progress ids are the same.
			View view = inflater.Inflate(Resource.Layout.editar_observacion, container, false);
			//cambia el comportamiento del teclado cuando aparece y el color de fondo del dialogo
			Dialog.Window.SetSoftInputMode(SoftInput.StateAlwaysVisible);
			Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Transparent));
			var attrib = Dialog.Window.Attributes;
			attrib.DimAmount = 0.8f;
			Dialog.Window.Attributes = attrib;

			TextView name = view.FindViewById<TextView>(Resource.Id.editarObsTvName);
			txt = view.FindViewById<EditText>(Resource.Id.editarObsEdtNota);
			msg = view.FindViewById<TextView>(Resource.Id.dialogMsg);
			btn = view.FindViewById<Button>(Resource.Id.dialogBtnGuardar);
			progress = view.FindViewById<ProgressBar>(Resource.Id.mainProgress);
			ImageView clear = view.FindViewById<ImageView>(Resource.Id.editarNotvaBtnCleanCalificacion);
			cerrar = view.FindViewById<Button>(Resource.Id.dialogBtnCancelar);

			// The header shows the student's full name, cut to 20 characters plus "..." when
			// longer.
			var titulo = info.Estudiantes[indiceEstudiante].per_nombre_completo;
			name.Text = titulo.Length > 20 ? titulo.Substring(0, 20) + "..." : titulo;
			// The cast expects the observation cell to hold a string value.
			txt.Text = (string)info.Datos[indiceEstudiante][indiceColumna].Valor;
			txt.SetSelection(txt.Text.Length);
			// Sets the message and button state for the initial text before any typing.
			Validate();
			// Evento que vuelve a validar el texto después de cada cambio
			txt.TextChanged += (sender, e) =>
			{
				Validate();
			};

			// Evento que controla el enter del teclado
			txt.EditorAction += (sender, e) =>
			{
				//e.ActionId es el boton oprimido en el teclado
				//ImeAction.Done es el enum del evento que quiero controlar
				if (e.ActionId.Equals(global::Android.Views.InputMethods.ImeAction.Done))
				{
					Save();
				}
			};

			btn.Click += (sender, e) =>
			{
				Save();
			};

			cerrar.Click += (sender, e) =>
			{
				Dismiss();
			};

			clear.Click += (sender, e) =>
			{
				// Clearing re-runs Validate, which accepts empty text; it is saved as an empty
				// string, not as null.
				txt.Text = "";
			};

			return view;
		}

		private void Save()
		{
			if (Validate())
			{
				var Imm = (InputMethodManager)Activity.GetSystemService(Context.InputMethodService);
				if (btn.WindowToken != null)
				{
					Imm.HideSoftInputFromWindow(btn.WindowToken, HideSoftInputFlags.None);
				}

				// Both buttons are hidden so that neither a second save nor a close can happen
				// during the request.
				btn.Visibility = ViewStates.Gone;
				cerrar.Visibility = ViewStates.Gone;
				progress.Visibility = ViewStates.Visible;
				// No more typing while the save runs, so the save button does not come back.
				txt.Enabled = false;


				// Unlike the grade dialogs, the fourth element is the raw text with no parsing.
				object[] valores = new object[]
				{
					indiceEstudiante,
					indiceColumna,
					info.Datos[indiceEstudiante][indiceColumna].Valor,
					txt.Text,
					info.Estudiantes[indiceEstudiante].matpla_consecutivoP
				};
				// The continuation can run off the UI thread, so UI work is posted with
				// RunOnUiThread.
				service.Guardar(new object[][] { valores }, info.plaaca_consecutivoP, "Inicial", info.IdSesion)
					.ContinueWith(t =>
					{
						if (t.Exception != null)
						{
							Activity.RunOnUiThread(() =>
							{
								((JackApplication)Activity.Application).LogException(t.Exception);
								if (t.Exception.InnerException.Message.Contains("conexión a internet"))
									Toast.MakeText(Activity, "Ocurrió un error al guardar las observaciones, " + t.Exception.InnerException.Message, ToastLength.Long).Show();
								else
									Toast.MakeText(Activity, "Ocurrió un error al guardar las observaciones.", ToastLength.Long).Show();
								
								Dismiss();
							});
							// Returning here keeps t.Result unread, because reading it on a
							// faulted task throws.
							return;
						}
						else
						{
							ActualizacionesEvaluacion resultado = t.Result;
							//Indices que se modificaron
							foreach (List<object> indiceCamb in resultado.Item1)
							{
								// Each Item1 entry is [student index, column index, new value,
								// optional editable flag].
								int indEst = Convert.ToInt32(indiceCamb[0]);
								int indCol = Convert.ToInt32(indiceCamb[1]);
								object valorNueva = indiceCamb[2];
								// Int64 values become double, for example 4L becomes 4.0, so
								// numeric cells share one type.
								if (valorNueva is Int64)
								{
									valorNueva = Convert.ToDouble(valorNueva);
								}
								info.Datos[indEst][indCol].Valor = valorNueva;
								if (indiceCamb.Count > 3)
								{

									var valorEditable = indiceCamb[3];
									if(valorEditable!=null)
										info.Datos[indEst][indCol].Editable = (bool)valorEditable;
								}
							}

							// Item2 may be null; each entry is [student index, percentage] for
							// that student.
							if(resultado.Item2!=null)
							foreach (List<object> indiceCamb in resultado.Item2)
							{
								int indEst = Convert.ToInt32(indiceCamb[0]);
								float value = Convert.ToSingle(indiceCamb[1]);
								info.Estudiantes[indEst].matpla_porcentaje_inasistencia = value;
							}

							// Only the edited cell gets the local user and device time.
							info.Datos[indiceEstudiante][indiceColumna].ActualizadoPor = info.Usuario;
							info.Datos[indiceEstudiante][indiceColumna].FechaActualizacion = DateTime.Now;

							// From the grades pager, which passes no tab, the pages are redrawn.
							Activity.RunOnUiThread(() =>
							{
								// Dismiss runs first; a detail host reloads everything, and
								// otherwise the fragment redraws this student's observation.
								var detalle = Activity as EvaluacionesDetalleActivity;
								Dismiss();
								if (detalle != null)
									detalle.Update(info, "Inicial");
								else
									fragmentObs.CargarEstudianteObservacion(info, indiceEstudiante, indiceColumna, Parent);
							});
						}
					});
			}
		}

		/// <summary>
		/// Text up to 500 characters, or empty text, hides the message and shows the save button.
		/// Longer text returns false and leaves the message and button as they were, which also
		/// makes Save do nothing.
		/// </summary>
		private bool Validate()
		{
			// validando el limite de caracteres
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

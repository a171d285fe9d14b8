/*
 * Shows a borderless dialog for editing one student's absence count in one cell of the evaluation
 * grid, checks while typing that it is a whole number, and sends it to the evaluation service.
 * Save sends a one-row batch with the student index, column index, old value, new value or null,
 * and the student's matpla_consecutivoP. The reply's changed cells and absence percentages are
 * written back into the same ConfiguracionEvaluacion the caller passed in. On success the dialog
 * closes and either the detail activity or the given fragment redraws from that object. On failure
 * the error is logged, shown in a toast, and the dialog closes.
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
	public class EditInasistenciasDialog : DialogFragment
	{
		/// <summary>
		/// The caller's object is shared: Save writes server results into it in place, so the
		/// redraw reads the new values without another request.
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
		/// May be null; it is only used when the host activity is not an
		/// EvaluacionesDetalleActivity.
		/// </summary>
		EvaluacionesFragmentTest fragmentInas;
		EvaluacionesService service;
		/// <summary>
		/// Passed back unchanged to the fragment's CargarEstudianteInasistencia redraw; null when
		/// the caller gives no view.
		/// </summary>
		View Parent;

			
		public EditInasistenciasDialog(ConfiguracionEvaluacion info, int indiceColumna, int indiceEstudiante, EvaluacionesFragmentTest fragment = null, View view = null)
		{
			this.info = info;
			this.indiceColumna = indiceColumna;
			this.indiceEstudiante = indiceEstudiante;
			this.service = new EvaluacionesService(JackApplication.AplentId);
			this.fragmentInas = fragment;
			this.Parent = view;
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// Set in OnCreate, before the dialog and its view are built, so the borderless style
			// applies to the window that is created.
			SetStyle(DialogFragment.StyleNormal, Resource.Style.Dialog_no_border);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View view = inflater.Inflate(Resource.Layout.editar_nota, container, false);
			//cambia el comportamiento del teclado cuando aparece y el color de fondo del dialogo
			Dialog.Window.SetSoftInputMode(SoftInput.StateAlwaysVisible);
			// A transparent window background lets the layout's own background shape show.
			Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Transparent));
			var attrib = Dialog.Window.Attributes;
			// The dim amount only takes effect once the attributes object is assigned back to the
			// window.
			attrib.DimAmount = 0.8f;
			Dialog.Window.Attributes = attrib;

			TextView name = view.FindViewById<TextView>(Resource.Id.editarNotaTvName);
			txt = view.FindViewById<EditText>(Resource.Id.editarNotaEdtNota);
			msg = view.FindViewById<TextView>(Resource.Id.dialogMsg);
			btn = view.FindViewById<Button>(Resource.Id.dialogBtnGuardar);
			progress = view.FindViewById<ProgressBar>(Resource.Id.mainProgress);
			ImageView clear = view.FindViewById<ImageView>(Resource.Id.editarNotvaBtnCleanCalificacion);
			cerrar = view.FindViewById<Button>(Resource.Id.dialogBtnCancelar);

			name.Text = "Inasistencias";
			// Convert.ToString turns a null cell into an empty box and a stored number such as 3.0
			// into "3".
			txt.Text = Convert.ToString(info.Datos[indiceEstudiante][indiceColumna].Valor);
			// The raw input type only asks for a numeric keypad and does not filter input, so
			// Validate still parses every change.
			txt.SetRawInputType(InputTypes.ClassNumber);
			// Puts the cursor after the current value so typing appends to it.
			txt.SetSelection(txt.Text.Length);

			// Runs once on the initial value so the message starts in the right state.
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
				// Clearing fires TextChanged, and Validate accepts an empty box; saving it sends
				// null as the new count.
				txt.Text = "";
			};

			return view;
		}

		private void Save()
		{
			if (Validate())
			{
				var Imm = (InputMethodManager)Activity.GetSystemService(Context.InputMethodService);
				// WindowToken is null when the button is not attached to a window, and the
				// keyboard can only be hidden through a live token.
				if (btn.WindowToken != null)
				{
					Imm.HideSoftInputFromWindow(btn.WindowToken, HideSoftInputFlags.None);
				}

				// Hiding both buttons blocks a second save or a close while the request runs; the
				// progress bar replaces them.
				btn.Visibility = ViewStates.Gone;
				cerrar.Visibility = ViewStates.Gone;
				progress.Visibility = ViewStates.Visible;

				// Row layout read by the service: student index, column index, previous cell
				// value, new count as int? (for example "4" becomes 4, an empty box becomes null),
				// and the student's matpla_consecutivoP.
				object[] valores = new object[]
				{
					indiceEstudiante,
					indiceColumna,
					info.Datos[indiceEstudiante][indiceColumna].Valor,
					!string.IsNullOrEmpty(txt.Text) ? (int?)int.Parse(txt.Text) : null,
					info.Estudiantes[indiceEstudiante].matpla_consecutivoP
				};
				// The continuation can run off the UI thread, so every view and toast call inside
				// it is posted with RunOnUiThread.
				service.Guardar(new object[][] { valores }, info.plaaca_consecutivoP, "Inicial", info.IdSesion)
					.ContinueWith(t =>
					{
						if (t.Exception != null)
						{
							Activity.RunOnUiThread(() =>
							{
								((JackApplication)Activity.Application).LogException(t.Exception);
								// When the inner error's message contains the internet-connection
								// phrase, that message is added to the toast; any other error gets
								// the generic text.
								if (t.Exception.InnerException.Message.Contains("conexión a internet"))
									Toast.MakeText(Activity, "Ocurrió un error al guardar las inasistencias, " + t.Exception.InnerException.Message, ToastLength.Long).Show();
								else
									Toast.MakeText(Activity, "Ocurrió un error al guardar las inasistencias.", ToastLength.Long).Show();

								Dismiss();
							});
							// Leaves before t.Result is read, because reading the result of a
							// faulted task throws.
							return;
						}
						else
						{
							// entrega los indices de celdas que cambiaron
							ActualizacionesEvaluacion resultado = t.Result;
							//Indices que se modificaron
							foreach (List<object> indiceCamb in resultado.Item1)
							{
								// Each Item1 entry is [student index, column index, new value,
								// optional editable flag], so one save can change several cells.
								int indEst = Convert.ToInt32(indiceCamb[0]);
								int indCol = Convert.ToInt32(indiceCamb[1]);
								object valorNueva = indiceCamb[2];
								// Whole numbers that arrive as Int64 are stored as double, so 4L
								// becomes 4.0 and numeric cells keep one type.
								if (valorNueva is Int64)
								{
									valorNueva = Convert.ToDouble(valorNueva);
								}
								info.Datos[indEst][indCol].Valor = valorNueva;
								// The editable flag is optional, and when it is null the cell's
								// Editable is left as it was.
								if (indiceCamb.Count > 3)
								{
									var valorEditable = indiceCamb[3];
									if (valorEditable != null)
										info.Datos[indEst][indCol].Editable = (bool)valorEditable;
								}
							}

							// Item2 may be null; each entry is [student index, percentage], stored
							// as a float on that student.
							if(resultado.Item2!=null)
							foreach (List<object> indiceCamb in resultado.Item2)
							{
								int indEst = Convert.ToInt32(indiceCamb[0]);
								float value = Convert.ToSingle(indiceCamb[1]);
								info.Estudiantes[indEst].matpla_porcentaje_inasistencia = value;
							}

							// The user and local time are stamped here on the edited cell only;
							// cells changed by the reply are not stamped.
							info.Datos[indiceEstudiante][indiceColumna].ActualizadoPor = info.Usuario;
							info.Datos[indiceEstudiante][indiceColumna].FechaActualizacion = DateTime.Now;

							// The screen is redrawn on the UI thread once the dialog is closed: the
							// grades pager, which passes no tab, redraws its pages.
							Activity.RunOnUiThread(() =>
							{
								// Dismiss runs before the redraw; from the detail activity the
								// whole configuration is reloaded, otherwise only this student's
								// cell is redrawn through the fragment.
								var detalle = Activity as EvaluacionesDetalleActivity;
								Dismiss();
								if (detalle != null)
									detalle.Update(info, "Inicial");
								else
									fragmentInas.CargarEstudianteInasistencia(info, indiceEstudiante, indiceColumna, Parent);
							});
						}
					});
			}
		}

		/// <summary>
		/// Returns true for an empty box or any text that int.TryParse accepts; "2.5" or "12a"
		/// shows the message and returns false. Invisible hides the message but keeps its space, so
		/// the layout does not shift.
		/// </summary>
		private bool Validate()
		{
			string message = "";
			int resultado;

			if (!string.IsNullOrEmpty(txt.Text))
			{
				if (!int.TryParse(txt.Text,out resultado))
				{
					message = "El valor debe ser un número entero";
					msg.Text = message;
					msg.Visibility = ViewStates.Visible;
					return false;
				}
			}

			msg.Text = message;
			msg.Visibility = ViewStates.Invisible;
			return true;
		}
	}
}

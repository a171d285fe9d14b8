/*
 * Shows a borderless dialog for editing one grade cell of the evaluation grid, checks the entry
 * while typing against the configured minimum, maximum and number of decimals, and sends it to the
 * evaluation service. Validate and Save both rewrite a typed '.' to the current culture's decimal
 * separator before parsing, so a '.' typed on a numeric keypad is read as a decimal point. On
 * success the reply's changed cells and absence percentages are written into the
 * ConfiguracionEvaluacion passed in, and the edited cell is stamped with the user and time. The
 * host then redraws from that object after the dialog closes. On failure the error is logged,
 * shown in a toast, and the dialog closes.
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
using Java.Interop;
using System.Collections.Generic;
using Java.Text;
using System.Globalization;

namespace DRAROLIO.Jack.Mobile.Droid
{
	public class EditNoteDialog : DialogFragment
	{
		/// <summary>
		/// Shared with the caller: Save writes the server's changes into it in place before the
		/// redraw.
		/// </summary>
		ConfiguracionEvaluacion info;
		int indiceColumna;
		int indiceEstudiante;
		TextView msg;
		EditText txt;
		Button btn;
		Button cerrar;
		ProgressBar progress;
		EvaluacionesService service;
		/// <summary>
		/// Null unless the dialog is opened from a fragment; it is only used when the host is not
		/// an EvaluacionesDetalleActivity.
		/// </summary>
		EvaluacionesFragmentTest FragmentNota;
		/// <summary>
		/// RootView and Parent are only passed on to CargarEstudianteNota for the redraw.
		/// </summary>
		View RootView;
		LinearLayout Parent;
			
		public EditNoteDialog(ConfiguracionEvaluacion info, int indiceColumna, int indiceEstudiante, EvaluacionesFragmentTest fragNote = null, View view = null, LinearLayout parent=null)
		{
			this.info = info;
			this.indiceColumna = indiceColumna;
			this.indiceEstudiante = indiceEstudiante;
			this.service = new EvaluacionesService(JackApplication.AplentId);
			this.RootView = view;
			this.Parent = parent;
			this.FragmentNota = fragNote;
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			SetStyle(DialogFragment.StyleNormal, Resource.Style.Dialog_no_border);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View view = inflater.Inflate(Resource.Layout.editar_nota, container, false);
			//cambia el comportamiento del teclado cuando aparece y el color de fondo del dialogo
			Dialog.Window.SetSoftInputMode(SoftInput.StateAlwaysVisible);
			Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Transparent));
			var attrib = Dialog.Window.Attributes;
			attrib.DimAmount = 0.8f;
			Dialog.Window.Attributes = attrib;

			TextView name = view.FindViewById<TextView>(Resource.Id.editarNotaTvName);
			txt = view.FindViewById<EditText>(Resource.Id.editarNotaEdtNota);
			msg = view.FindViewById<TextView>(Resource.Id.dialogMsg);
			btn = view.FindViewById<Button>(Resource.Id.dialogBtnGuardar);
			progress = view.FindViewById<ProgressBar>(Resource.Id.mainProgress);
			ImageView clear = view.FindViewById<ImageView>(Resource.Id.editarNotvaBtnCleanCalificacion);
			cerrar = view.FindViewById<Button>(Resource.Id.dialogBtnCancelar);

			var columna = info.Columnas[indiceColumna];
			// A column with an IdRelacion takes its title from the second header row; any other
			// column takes it from the first. The same column index is used in both rows.
			var titulo = info.Encabezado[columna.IdRelacion.HasValue ? 1 : 0].Celdas[indiceColumna].Titulo;
			// Titles longer than 18 characters are cut to their first 18 followed by "...", so a
			// 25-character title shows 18 plus the ellipsis.
			name.Text = titulo.Length > 18 ? titulo.Substring(0, 18) + "..." : titulo;
			var value = info.Datos[indiceEstudiante][indiceColumna].Valor;
			// Replacing '#' with '0' in FormatoNotas forces every digit to show, so "#.##" becomes
			// "0.00" and 3.5 is shown as "3.50" in a culture that uses '.'.
			txt.Text = string.Format("{0:" + info.FormatoNotas.Replace("#", "0") + "}", value);
			// Only grades with no decimals get the numeric keypad; otherwise the layout's input
			// type stays, so a separator can be typed.
			if (info.NumeroDecimalesNota == 0)
				txt.SetRawInputType(InputTypes.ClassNumber);
			
			// Puts the cursor after the formatted value, and the next call shows any message for
			// that value.
			txt.SetSelection(txt.Text.Length);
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

				// compensación de punto y coma
				var numeroEntrada = txt.Text;
				// Convert.ToChar needs the culture's separator to be exactly one character.
				char separatorToAdd = Convert.ToChar(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
				// With a ',' culture, "3.5" becomes "3,5", which double.Parse reads as 3.5; text
				// without '.' is parsed as typed.
				numeroEntrada = txt.Text.Contains(".") ? txt.Text.Replace('.',separatorToAdd) : txt.Text;

				// Hiding both buttons blocks a second save or a close while the request runs.
				btn.Visibility = ViewStates.Gone;
				cerrar.Visibility = ViewStates.Gone;
				progress.Visibility = ViewStates.Visible;

				// Same row layout as the other edit dialogs: student index, column index, previous
				// value, new grade as double? (null when the box is empty), and the student's
				// matpla_consecutivoP.
				object[] valores = new object[]
				{
					indiceEstudiante,
					indiceColumna,
					info.Datos[indiceEstudiante][indiceColumna].Valor,
					!string.IsNullOrEmpty(txt.Text) ? (double?)double.Parse(numeroEntrada) : null,
					info.Estudiantes[indiceEstudiante].matpla_consecutivoP
				};
				// The continuation can run off the UI thread, so all view and toast work inside it
				// goes through RunOnUiThread.
				service.Guardar(new object[][] { valores }, info.plaaca_consecutivoP, "Inicial", info.IdSesion)
					.ContinueWith(t =>
					{
						if (t.Exception != null)
						{
							Activity.RunOnUiThread(() =>
							{
								((JackApplication)Activity.Application).LogException(t.Exception);
								// Only an error whose inner message contains the
								// internet-connection phrase has that message added to the toast.
								if(t.Exception.InnerException.Message.Contains("conexión a internet"))
									Toast.MakeText(Activity,"Ocurrió un error al guardar la nota, "+t.Exception.InnerException.Message ,ToastLength.Long).Show();
								else
									Toast.MakeText(Activity, "Ocurrió un error al guardar la nota.", ToastLength.Long).Show();

								Dismiss();
							});
						}
						else
						{			
							// This branch is reached only when the task has no exception, so
							// reading t.Result does not throw here.
							ActualizacionesEvaluacion resultado = t.Result;
							//Indices que se modificaron
							foreach (List<object> indiceCamb in resultado.Item1)
							{
								// Each Item1 entry is [student index, column index, new value,
								// optional editable flag]; a grade can change other cells, for
								// example computed columns.
								int indEst = Convert.ToInt32(indiceCamb[0]);
								int indCol = Convert.ToInt32(indiceCamb[1]);
								object valorNueva = indiceCamb[2];
								// Int64 values are stored as double, so 4L becomes 4.0 and grade
								// cells keep one numeric type.
								if (valorNueva is Int64)
								{
									valorNueva = Convert.ToDouble(valorNueva);
								}
								info.Datos[indEst][indCol].Valor = valorNueva;
								// The fourth element is optional, and when it is null the cell's
								// Editable is left as it was.
								if (indiceCamb.Count > 3)
								{
									var valorEditable = indiceCamb[3];
									if (valorEditable!=null)
										info.Datos[indEst][indCol].Editable = (bool)valorEditable;
								}
							}

							// Item2 may be null; each entry is [student index, percentage], stored
							// as a float on the student.
							if(resultado.Item2!=null)
							foreach (List<object> indiceCamb in resultado.Item2)
							{
								int indEst = Convert.ToInt32(indiceCamb[0]);
								float value = Convert.ToSingle(indiceCamb[1]);
								info.Estudiantes[indEst].matpla_porcentaje_inasistencia = value;
							}

							// Only the edited cell is stamped, with the dialog's user and the
							// device's local time.
							info.Datos[indiceEstudiante][indiceColumna].ActualizadoPor = info.Usuario;
							info.Datos[indiceEstudiante][indiceColumna].FechaActualizacion = DateTime.Now;

							// The grid is only touched from the UI thread, after the dialog is
							// closed, to redraw this student's cell; opened from the grades pager,
							// which passes no tab, the pager's pages are redrawn instead.
							Activity.RunOnUiThread(() =>
							{
								var detalle = Activity as EvaluacionesDetalleActivity;
								Dismiss();
								if (detalle != null)
									detalle.Update(info, "Inicial");
								else
									FragmentNota.CargarEstudianteNota(info, indiceEstudiante, indiceColumna, RootView, Parent);
							});
						}
					});
			}
		}

		/// <summary>
		/// Checks run in order: range first, then the number of decimals. With minimum 1, maximum 5
		/// and 2 decimals, "5.5" gets the range message, "4.125" gets the decimals message, and ""
		/// passes and is later saved as null.
		/// </summary>
		private bool Validate()
		{
			string message = "";
			double resultadoNumerico;
		
			// compensación de punto y coma
			var numeroEntrada = txt.Text;
			char separatorToAdd = Convert.ToChar(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
			// Each '.' becomes the culture separator, so "4.125" is checked as "4,125" in a ','
			// culture.
			numeroEntrada = numeroEntrada.Replace('.', separatorToAdd);

			if (!string.IsNullOrEmpty(numeroEntrada))
			{
				// Both bounds are inclusive: a value equal to NotaMinima or NotaMaxima passes, and
				// text that does not parse also gets the range message.
				if (!(double.TryParse(numeroEntrada,out resultadoNumerico)
					&& !(resultadoNumerico < info.NotaMinima)
					&& !(resultadoNumerico > info.NotaMaxima))
				    )
				{
					// The bounds use the same '#'-to-'0' format as the displayed value, so the
					// message shows them with the configured decimals.
					message = string.Format("El valor debe estar entre {0:" + info.FormatoNotas.Replace("#", "0") + "} y {1:" + info.FormatoNotas.Replace("#", "0") + "}", info.NotaMinima, info.NotaMaxima);
					msg.Text = message;
					msg.Visibility = Android.Views.ViewStates.Visible;
					return false;
				}
			}

			//Validar # de decimales
			if (!string.IsNullOrEmpty(numeroEntrada) && numeroEntrada.Contains(separatorToAdd.ToString()) && numeroEntrada.Split(separatorToAdd)[1].Length > info.NumeroDecimalesNota)
			{
				// Counts the digits after the first separator; with NumeroDecimalesNota 0 even
				// "3,0" is rejected. The singular word is used for 0 or 1, and the plural only
				// above 1.
				message = string.Format("La nota puede tener máximo {0} {1}", info.NumeroDecimalesNota, info.NumeroDecimalesNota > 1 ? "decimales" : "decimal");
				msg.Text = message;
				msg.Visibility = Android.Views.ViewStates.Visible;
				return false;
			}

			// Invisible keeps the message's space, so the layout does not shift between valid and
			// invalid input.
			msg.Text = message;
			msg.Visibility = Android.Views.ViewStates.Invisible;
			return true;
		}
	}
}

/*
 * Decides which program's results to open. It first asks whether grades are available to the
 * student, then asks for the student's programs. If any blocking flag is set, the results screen
 * opens at once with a placeholder program so that screen can show the matching message. With
 * exactly one program that program opens directly, and otherwise the program names fill the list.
 * Request errors show a toast and close the activity.
 */
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Android.Content;

using Newtonsoft.Json;


namespace DRAROLIO.Jack.Mobile.Droid
{
	public class ResultsProgramsFragment : Android.Support.V4.App.ListFragment
	{
		List<Program> programs;

		public override void OnViewCreated (View view, Bundle savedInstanceState)
		{
			base.OnViewCreated (view, savedInstanceState);

			view.SetBackgroundColor (this.Resources.GetColor(Resource.Color.galdatia_blue));

			// Reaches into the ListFragment's built-in layout, taking the first child of its first
			// child as the progress bar, and sizes it to 48dp square.
			var progressBar = (ProgressBar)((ViewGroup)((ViewGroup)view).GetChildAt (0)).GetChildAt (0);
			progressBar.LayoutParameters.Width = progressBar.LayoutParameters.Height = AndroidUtils.DPToPixels(this.Activity, 48);
		}

		public override void OnActivityCreated (Bundle savedInstanceState)
		{
			base.OnActivityCreated (savedInstanceState);

			var service = new ResultsService(JackApplication.AplentId);

			service.GetDisponibilidadNotas().ContinueWith(t =>
			{
				if (t.Exception != null)
				{
					if (t.Exception.InnerException.Message.Contains ("conexión a internet"))
					{
						this.Activity.RunOnUiThread(() => Toast.MakeText(this.Activity, t.Exception.InnerException.Message, ToastLength.Long).Show());
					}
					else
					{
						this.Activity.RunOnUiThread(() => Toast.MakeText(this.Activity, "Ocurrió un error al consultar los programas", ToastLength.Long).Show());
					}
					this.Activity.Finish();
					return;
				}

				var estado = t.Result;

				if(estado.EncuestasPendientes || estado.EnMora || estado.ActualizacionInformacionPendiente)
				{
					// The placeholder program carries only a name; ResultsFragment finds the flags
					// in estado and shows its message without loading terms.
					this.AbrirDetalle(new Program() { pro_nombre = "Resultados" }, estado);
				}
				else
				{
					service.GetPrograms().ContinueWith(t2 =>
					{
						if (t2.Exception != null)
						{
							if (t2.Exception.InnerException.Message.Contains ("conexión a internet"))
							{
								this.Activity.RunOnUiThread(() => Toast.MakeText(this.Activity, t2.Exception.InnerException.Message, ToastLength.Long).Show());
							}
							else
							{
								this.Activity.RunOnUiThread(() => Toast.MakeText(this.Activity, "Ocurrió un error al consultar los programas", ToastLength.Long).Show());
							}
							this.Activity.Finish();
							return;
						}

						this.programs = t2.Result;

						if (this.programs.Count == 0)
						{
							this.Activity.RunOnUiThread(() => Toast.MakeText(this.Activity, "Ocurrió un error al consultar los programas", ToastLength.Long).Show());
						}
						// A single program skips the list and opens directly.
						if (this.programs.Count == 1)
						{
							var prog = this.programs[0];
							this.AbrirDetalle(prog, estado);
						}
						else
						{
							this.Activity.RunOnUiThread(() =>
							{
								var programsArray = this.programs.Select(p => p.pro_nombre).ToArray();
								this.ListAdapter = new ArrayAdapter<string>(this.Activity,
								                                            Resource.Layout.list_item,
								                                            programsArray);
							});
						}
					});
				}
			});
		}

		/// <summary>
		/// The program and the state travel as JSON extras that ResultsFragment deserializes.
		/// Without animation, this activity finishes with transitions turned off around Finish, so
		/// the results screen replaces it; with animation it stays in the back stack.
		/// </summary>
		void AbrirDetalle(Program programa, EstadoEstudiante estado , bool animation = false)
		{
			var intent = new Intent(this.Activity, typeof(ResultsActivity));
			intent.PutExtra("programa", JsonConvert.SerializeObject(programa));
			intent.PutExtra("estadoEstudiante", JsonConvert.SerializeObject(estado));
			this.StartActivity(intent);
			if (!animation)
			{
				this.Activity.OverridePendingTransition(0, 0);
				this.Activity.Finish();
				this.Activity.OverridePendingTransition(0, 0);
			}
		}

		public override void OnListItemClick (ListView l, View v, int position, long id)
		{
			var prog = this.programs[position];
			// A default EstadoEstudiante is sent, since the list is only filled when no blocking
			// flag was set.
			this.AbrirDetalle(prog, new EstadoEstudiante(), true);
		}
	}
}

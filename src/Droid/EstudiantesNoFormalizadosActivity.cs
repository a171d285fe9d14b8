/*
 * Lists the students that GetEstudiantesNoFormalizados returns for the academic plan id sent in
 * the intent, one inflated row each with the full name, identification and code. The progress bar
 * stays up until the request ends. The rows are added to rootView and the scroll container is
 * shown on the UI thread. A failure is logged, shown in a toast, and closes the activity.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Content.PM;
using Android.App;
using Android.Support.V7.App;
using Android.Widget;
using Android.Support.Design.Widget;
using Android.Text;
using Android.Content;
using Android.Support.V4.Widget;
using Android.Support.V4.App;
using Java.Text;
using Android.Util;
using Java.Util;
using Android.Views.InputMethods;
using Android.Graphics;
using Android.Graphics.Drawables;
using DRAROLIO.Jack.Mobile.Droid.Code.Evaluaciones;

namespace DRAROLIO.Jack.Mobile.Droid
{
	/// <summary>
	/// The screen is locked to portrait.
	/// </summary>
	[Activity(Label = "Estudiantes no formalizados", ScreenOrientation = ScreenOrientation.Portrait)]
	public class EstudiantesNoFormalizadosActivity : BaseActivity
	{
		LinearLayout rootView;

		protected override int LayoutResource
		{
			get { return Resource.Layout.estudiantes_no_formalizados; }
		}

		/// <summary>
		/// The toolbar's Home (up) item closes the screen, and returning true marks the item as
		/// handled; other items go to the base class.
		/// </summary>
		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Android.Resource.Id.Home:
					this.Finish();
					return true;
			}
			return base.OnOptionsItemSelected(item);
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			var progressBar = FindViewById<ProgressBar>(Resource.Id.mainProgress);
			var mainContainer = FindViewById<ScrollView>(Resource.Id.mainContainer);
			rootView = FindViewById<LinearLayout>(Resource.Id.rootView);

			// A missing "planAcademico" extra falls back to 0, which is still sent to the service.
			var planAcademico = Intent.GetIntExtra("planAcademico", 0);
			var service = new EvaluacionesService(JackApplication.AplentId);
			service.GetEstudiantesNoFormalizados(planAcademico)
			       .ContinueWith(t =>
			       {
						//Si lanza la excepción
						if (t.Exception != null)
							RunOnUiThread(() =>
							{
								((JackApplication)Application).LogException(t.Exception);
								// A connection error's own message is shown alone; any other error
								// shows a generic text that suggests checking the connection.
								if (t.Exception.InnerException.Message.Contains("conexión a internet"))
									Toast.MakeText(this, t.Exception.InnerException.Message, ToastLength.Long).Show();
								else
									Toast.MakeText(this, "Ocurrió un error al consultar los estudiantes no formalizados, comprueba tu conexión a internet e intentalo nuevamente.", ToastLength.Long).Show();
								// The screen closes after any failure, since there is nothing to
								// show.
								Finish();
							});
						else
						{
							var info = t.Result;
							RunOnUiThread(() =>
							{
								//Por cada estudiante lo añade a la vista
    							foreach (var est in info)
    							{
    								// Passing rootView as parent gives the row its layout
    								// parameters, and false leaves adding it to AddView below.
    								View view = LayoutInflater.Inflate(Resource.Layout.item_estudiante_no_formalizado, rootView, false);
    								view.FindViewById<TextView>(Resource.Id.itemEstudianteNoFormalizado_Nombre).Text = est.per_nombre_completo;
    								// Joins identification and code with two spaces on each side
    								// of the dash, for example "1234  -  Cód. 56".
    								var identificacion = string.Format("{0}  -  Cód. {1}", est.Identificacion, est.mat_codigoP);
    								view.FindViewById<TextView>(Resource.Id.itemEstudianteNoFormalizado_Id).Text = identificacion;
    								rootView.AddView(view);
    							}

    							// The list is shown and the progress bar removed only after every
    							// row has been added; with an empty result the container shows
    							// with no rows.
    							mainContainer.Visibility = ViewStates.Visible;
    							progressBar.Visibility = ViewStates.Gone;

							});
						}
			       });
		}
	}
}

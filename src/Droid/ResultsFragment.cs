/*
 * Shows a student's grades for one program, either for one term or cumulative, in a fragment that
 * is kept across configuration changes. OnCreateView reads the program and the student's status
 * from the activity's intent. A pending survey, overdue credit or pending data update replaces the
 * content with a message; otherwise the term list is fetched and fills the spinner. The first
 * term, or a later spinner choice, sets Periodo and calls LoadPeriodo, which runs LoadPeriodoAsync
 * and turns its failures into toasts. LoadPeriodoAsync picks both the request and the row builder
 * (SetAsignaturas with SetNotasAsignatura, or SetModulos) from the program's evaluation type, and
 * ToggleLoading switches between the progress bar and the content around each load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Android.App;
using Android.OS;
using Android.Support.V4.App;
using Android.Text;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Content;

using Newtonsoft.Json;
using Android.Graphics;
using Android.Net;

namespace DRAROLIO.Jack.Mobile.Droid
{
	public class ResultsFragment : Android.Support.V4.App.Fragment
	{
		/// <summary>
		/// Created once in the constructor; because the instance is retained, it survives
		/// configuration changes along with the fragment.
		/// </summary>
		readonly ResultsService service;
		List<Periodo> periodos;

		View progressBar;
		LinearLayout listaAsignaturas;
		View layoutNotas;
		/// <summary>
		/// Kept from OnCreateView so the row builders can inflate rows after the asynchronous loads
		/// finish.
		/// </summary>
		LayoutInflater inflater;
		View layoutContenido;
		Spinner spinner;
		TextView notAvailableMessage;

		/// <summary>
		/// Makes Spinner_ItemSelected ignore the first event after the adapter is set, since the
		/// term for that selection is already loaded directly.
		/// </summary>
		bool firstSelection = true;

		public ResultsFragment()
		{
			// Keeps this instance across configuration changes, so the service, periodos and
			// Programa stay set when the view is rebuilt.
			this.RetainInstance = true;

			this.service = new ResultsService(JackApplication.AplentId);
		}

		/// <summary>
		/// Takes the service and RetainInstance from the parameterless constructor.
		/// </summary>
		public ResultsFragment (Program programa) : this()
		{
			// Set before OnCreateView runs; when it is left null, OnCreateView reads the program
			// from the intent instead.
			this.Programa = programa;
		}

		public Program Programa { get; set; }

		public Periodo Periodo { get; set; }

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			this.inflater = inflater;
			var view = inflater.Inflate (Resource.Layout.results, container, false);

			spinner = view.FindViewById<Spinner>(Resource.Id.results_spinner_periodo);
			this.progressBar = view.FindViewById (Resource.Id.progress);
			listaAsignaturas = view.FindViewById<LinearLayout> (Resource.Id.results_list);
			this.layoutNotas = view.FindViewById (Resource.Id.layout_promedios);

			this.layoutContenido = view.FindViewById (Resource.Id.results_content);
			notAvailableMessage = view.FindViewById<TextView>(Resource.Id.results_empty);

			// The intent's "programa" JSON is used only when no program came through the
			// constructor.
			if (this.Programa == null) {
				this.Programa = JsonConvert.DeserializeObject<Program> (this.Activity.Intent.GetStringExtra ("programa"));
			}

			// A missing "estadoEstudiante" extra is turned into an empty string before
			// deserializing; a null result skips every check and the terms load.
			var estadoEstudiante = JsonConvert.DeserializeObject <EstadoEstudiante>(this.Activity.Intent.GetStringExtra ("estadoEstudiante") ?? string.Empty);
			var vigenciaDocumentos = true;
			var mensajeDocumentos = string.Empty;
			// The flags are tested in this order and only the first true one sets the message,
			// e.g. a pending survey together with overdue credit shows only the survey text.
			if (estadoEstudiante != null)
			{
				if (estadoEstudiante.EncuestasPendientes)
				{
					vigenciaDocumentos = false;
					mensajeDocumentos = "Estimado estudiante actualmente tiene una encuesta institucional pendiente por responder, si desea visualizar sus notas le invitamos a ingresar a la plataforma y responderla.";
				}
				else
				{
					if (estadoEstudiante.EnMora)
					{
						vigenciaDocumentos = false;
						mensajeDocumentos = "Estimado estudiante actualmente presenta días en mora en alguno de sus créditos con la institución. si desea visualizar sus notas le agradecemos ponerse al día.";
					}
					else
					{
						if (estadoEstudiante.ActualizacionInformacionPendiente)
						{
							vigenciaDocumentos = false;
							mensajeDocumentos = "Estimado estudiante actualmente tiene pendiente una actualización de datos, si desea visualizar sus notas le invitamos a ingresar a la plataforma y actualizarlos.";
						}
					}
				}
			}

			if (!vigenciaDocumentos)
			{
				ShowNotAvailableMessage(mensajeDocumentos);
			}
			else
			{
				// Runs off the UI thread. A failed request shows its toast and closes the screen, and
				// IsAdded guards against a fragment that has already been detached.
				this.service.GetPeriodos(this.Programa).ContinueWith(t =>
				{
					// The continuation's exception is an AggregateException, so the service's own
					// error and its message are in InnerException.
					if (t.Exception != null)
					{
						var mensaje = t.Exception.InnerException.Message;
						this.Activity.RunOnUiThread(() =>
						{
							Toast.MakeText(this.Activity, mensaje.Contains("conexión a internet") ? mensaje : "Ocurrió un error al cargar el periodo", ToastLength.Long).Show();
							this.Activity.Finish();
						});
						return;
					}
					// Kept on the instance so Spinner_ItemSelected can map later spinner positions
					// back to terms.
					this.periodos = t.Result;
					if (IsAdded)
					{
						this.Activity.RunOnUiThread(() =>
						{
							var list = this.periodos.Select(p => p.per_nombre).ToList();
							list.Insert(0, "Todos");
							var adapter = new ArrayAdapter<string>(this.Activity,
							                                       Android.Resource.Layout.SimpleSpinnerItem, list.ToArray());
							adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
							this.spinner.Adapter = adapter;

							firstSelection = true;
							// Removing the handler before adding it leaves a single subscription
							// when this runs again on the retained instance.
							this.spinner.ItemSelected -= this.Spinner_ItemSelected;
							this.spinner.ItemSelected += this.Spinner_ItemSelected;

							// Index 1 is the first real term, which matches periodos[0]. Passing
							// false turns off animation, and that term is then loaded directly. An
							// empty term list selects "Todos" and loads the cumulative results.
							this.spinner.SetSelection(this.periodos.Count > 0 ? 1 : 0, false);
							this.Periodo = this.periodos.FirstOrDefault();
							this.LoadPeriodo();
						});
					}
				});
			}

			return view;
		}

		void Spinner_ItemSelected (object sender, AdapterView.ItemSelectedEventArgs e)
		{
			// Example: selecting position 2 sets Periodo to periodos[1], and position 0 sets null
			// for the cumulative view.
			if (!this.firstSelection)
			{
				this.Periodo = e.Position == 0? null : this.periodos[e.Position - 1];
				this.LoadPeriodo();
			}
			this.firstSelection = false;
		}

		void LoadPeriodo ()
		{
			// The task is not awaited, so errors surface only here; this continuation also hides
			// the progress bar that LoadPeriodoAsync leaves showing when it throws.
			LoadPeriodoAsync().ContinueWith(t =>
			{
				// Errors are reported as toasts and the content shows again. A message about the
				// internet connection is shown as it is, and any other error gets a generic text.
				if (t.Exception != null)
				{
					// The continuation can run on a pool thread, so view and toast work is posted
					// to the UI thread.
					this.Activity.RunOnUiThread(() =>
					{
						this.ToggleLoading(false);
						if(t.Exception.InnerException.Message.Contains("conexión a internet"))
						{
							Toast.MakeText(this.Activity, t.Exception.InnerException.Message, ToastLength.Long).Show();
						}
						else
						{
							Toast.MakeText(this.Activity, "Ocurrió un error al cargar el periodo", ToastLength.Short).Show();
						}
					});
				}
			});
		}

		/// <summary>
		/// It is called on the UI thread, so the code after each await resumes there and can update
		/// views directly.
		/// </summary>
		async Task LoadPeriodoAsync ()
		{
			this.ToggleLoading (true);
			// The evaluation type picks both the request and the row builder; any value other than
			// these two shows an alert whose button finishes the activity.
			if (this.Programa.matpro_tipo_evaluacion == '2')
			{
				var results = await this.service.GetResultadosCuantitativo(this.Programa, this.Periodo);

				this.layoutNotas.FindViewById<View>(Resource.Id.layout_not_period).Visibility =
					this.Periodo != null? ViewStates.Visible : ViewStates.Gone;
				this.layoutNotas.FindViewById<View>(Resource.Id.layout_not_gpa).Visibility =
					this.Periodo == null ? ViewStates.Visible : ViewStates.Gone;
				
				this.layoutNotas.FindViewById<TextView>(Resource.Id.results_text_type_period).Text = "Promedio Período";
				// Uses the decimal count from the result, e.g. DecimalesPromedioPromedios 2
				// formats 3.456 as "3.46" with current-culture separators; a missing average shows
				// "-".
				this.layoutNotas.FindViewById<TextView>(Resource.Id.results_text_period).Text = results.PromedioPeriodo.HasValue ? results.PromedioPeriodo.Value.ToString ($"N{results.DecimalesPromedioPromedios}") : "-";
				this.layoutNotas.FindViewById<TextView>(Resource.Id.results_text_type_gpa).Text = "Promedio Acumulado";
				this.layoutNotas.FindViewById<TextView>(Resource.Id.results_text_gpa).Text = results.PromedioAcumulado.HasValue ? results.PromedioAcumulado.Value.ToString ($"N{results.DecimalesPromedioPromedios}") : "-";

				this.SetAsignaturas (results);
			}
			else if (this.Programa.matpro_tipo_evaluacion == '4')
			{
				var results = await this.service.GetResultadosCompetencias(this.Programa, this.Periodo);
				
				this.layoutNotas.FindViewById<View>(Resource.Id.layout_not_period).Visibility =
					this.Periodo != null ? ViewStates.Visible : ViewStates.Gone;
				this.layoutNotas.FindViewById<View>(Resource.Id.layout_not_gpa).Visibility =
					this.Periodo == null ? ViewStates.Visible : ViewStates.Gone;

				this.layoutNotas.FindViewById<TextView>(Resource.Id.results_text_type_period).Text = "Promedio Período";
				// Same layout as the quantitative branch, but competency averages get a percent
				// sign after the number.
				this.layoutNotas.FindViewById<TextView>(Resource.Id.results_text_period).Text = results.PromedioPeriodo.HasValue ? results.PromedioPeriodo.Value.ToString($"N{results.DecimalesPromedioPromedios}") + "%" : "-";
				this.layoutNotas.FindViewById<TextView>(Resource.Id.results_text_type_gpa).Text = "Promedio Acumulado";
				this.layoutNotas.FindViewById<TextView>(Resource.Id.results_text_gpa).Text = results.PromedioAcumulado.HasValue ? results.PromedioAcumulado.Value.ToString($"N{results.DecimalesPromedioPromedios}") + "%" : "-";

				this.SetModulos(results);
			}
			else
			{
				AndroidUtils.DisplayAlert(this.Activity, "No disponible", "El tipo de evaluación no se encuentra disponible aún", false, (sender, args) => {
					this.Activity.Finish();
				});
			}

			// Skipped when an await throws; LoadPeriodo's continuation then hides the progress bar
			// instead.
			this.ToggleLoading (false);
		}

		/// <summary>
		/// Rebuilds the whole list on each load, mixing ad rows in among the modules from
		/// GetResultadosCompetencias.
		/// </summary>
		void SetModulos(ResultadoCompetencias results)
		{
			this.listaAsignaturas.RemoveAllViews();

			// After this call, entries whose mod_codigoP is "-2" are drawn as ad rows and all
			// others as module rows.
			AdsService.InsertAdPlaceholders(results.Modulos, 0);

			foreach (var mod in results.Modulos) {
				if (mod.mod_codigoP == "-2")
				{
					var adView = this.inflater.Inflate(Resource.Layout.ads_item, this.listaAsignaturas, false);

					var ad = AdsService.GetAd();
					adView.FindViewById<TextView>(Resource.Id.ads_text).Text = ad.Description;
					var image = adView.FindViewById<ImageView>(Resource.Id.ads_image);
					// The photo URL is escaped before loading, and a Resize height of 0 lets
					// Picasso scale the image to the screen width while keeping its aspect ratio.
					var url = System.Uri.EscapeUriString(ad.PhotoUrl);
					var width = this.Resources.DisplayMetrics.WidthPixels;
					JackApplication.PicassoInstance.Load(url).Resize(width, 0).Into(image);
					adView.Click += (sender, e) =>
					{
						// Opens the ad's link in whichever app handles ACTION_VIEW for that URI.
						var uri = Android.Net.Uri.Parse(ad.Url);
						var intent = new Intent(Intent.ActionView, uri);
						this.StartActivity(intent);
					};

					this.listaAsignaturas.AddView(adView);
				}
				else
				{
					var moduleView = this.inflater.Inflate (Resource.Layout.results_competencias_item, this.listaAsignaturas, false);

					moduleView.FindViewById<TextView> (Resource.Id.item_nombre).Text = mod.mod_nombre;

					var status = moduleView.FindViewById<TextView> (Resource.Id.item_estado);
					status.Text = mod.ESTADO;

					// Builds a drawable name from the state, e.g. "En curso" becomes
					// "badge_en_curso"; GetIdentifier returns 0 when no such drawable exists, and
					// a resource id of 0 clears the background.
					var statusId = this.Resources.GetIdentifier("badge_" + (mod.ESTADO ?? "").Replace(" ", "_").ToLower(), "drawable", this.Activity.PackageName);
					status.SetBackgroundResource(statusId);

					var teacher = moduleView.FindViewById<TextView> (Resource.Id.item_docente);
					teacher.Text = mod.per_nombre_completo_docente;
					if (string.IsNullOrEmpty(mod.per_nombre_completo_docente))
					{
						teacher.Visibility = ViewStates.Gone;
					}

					moduleView.FindViewById<TextView> (Resource.Id.item_periodo).Text = "Período: " + (mod.per_nombre);

					moduleView.FindViewById<TextView> (Resource.Id.txtInasistencia).Text = "Inasistencias: " + (mod.Inasistencia);

					moduleView.FindViewById<TextView> (Resource.Id.item_nota).Text = mod.EstadoActual + " "+ mod.PorcentajeFormat;
					// An EstiloAprobacion of "a-b" looks up drawable "badge_nota_a_b" and color
					// "nota_a_b"; a result of 0 means not found, and that styling is skipped.
					var badgeNotaId = this.Resources.GetIdentifier ("badge_nota_" + (mod.EstiloAprobacion ?? "").Replace ("-", "_").ToLower (), "drawable", this.Activity.PackageName);
					var colorId = this.Resources.GetIdentifier ("nota_" + (mod.EstiloAprobacion ?? "").Replace ("-", "_").ToLower (), "color", this.Activity.PackageName);

					if (badgeNotaId != default(int))
					{
						moduleView.FindViewById<View> (Resource.Id.item_nota_container).SetBackgroundResource (badgeNotaId);
					}

					if (colorId != default(int))
					{
						moduleView.FindViewById<TextView> (Resource.Id.item_nota).SetTextColor (this.Resources.GetColor(colorId));
					}
						
					// Each row captures its own mod, which goes to the detail screen as JSON in
					// the "modulo" extra.
					moduleView.Click += (sender, e) =>
					{
						var intent = new Intent(this.Activity, typeof (ResultsDetailActivity));
						intent.PutExtra("modulo", Newtonsoft.Json.JsonConvert.SerializeObject(mod));
						this.StartActivity(intent);
					};

					this.listaAsignaturas.AddView(moduleView);
				}
			}
		}

		/// <summary>
		/// Same structure as SetModulos but for quantitative results: an Id of "-2" marks ad rows,
		/// and each subject row holds an inline table of partial grades.
		/// </summary>
		void SetAsignaturas (Resultado results)
		{
			this.listaAsignaturas.RemoveAllViews ();

			AdsService.InsertAdPlaceholders(results.Notas, 0);

			foreach (var asig in results.Notas)
			{
				if (asig.Id == "-2")
				{
					var adView = this.inflater.Inflate(Resource.Layout.ads_item, this.listaAsignaturas, false);

					var ad = AdsService.GetAd();
					adView.FindViewById<TextView>(Resource.Id.ads_text).Text = ad.Description;
					var image = adView.FindViewById<ImageView>(Resource.Id.ads_image);
					var url = System.Uri.EscapeUriString(ad.PhotoUrl);
					var width = this.Resources.DisplayMetrics.WidthPixels;
					JackApplication.PicassoInstance.Load(url).Resize(width, 0).Into(image);
					adView.Click += (sender, e) =>
					{
						var uri = Android.Net.Uri.Parse(ad.Url);
						var intent = new Intent(Intent.ActionView, uri);
						this.StartActivity(intent);
					};

					this.listaAsignaturas.AddView(adView);
				}
				else
				{
					var asigView = this.inflater.Inflate (Resource.Layout.results_item, this.listaAsignaturas, false);

					asigView.FindViewById<TextView> (Resource.Id.item_nombre).Text = asig.Nombre;

					var status = asigView.FindViewById<TextView> (Resource.Id.item_estado);
					status.Text = asig.Estado;

					var statusId = this.Resources.GetIdentifier("badge_" + (asig.Estado ?? "").Replace(" ", "_").ToLower(), "drawable", this.Activity.PackageName);
					status.SetBackgroundResource(statusId);

					var teacher = asigView.FindViewById<TextView> (Resource.Id.item_docente);
					teacher.Text = asig.Docente;
					if (string.IsNullOrEmpty(asig.Docente))
					{
						teacher.Visibility = ViewStates.Gone;
					}

					asigView.FindViewById<TextView> (Resource.Id.item_periodo).Text = "Período: " + (asig.Periodo);

					// A null absence count shows "-" rather than empty text.
					asigView.FindViewById<TextView> (Resource.Id.txtInasistencia).Text = "Inasistencias: " + (asig.Inasistencias.HasValue? asig.Inasistencias.ToString() : "-" );

					// Subject grades use DecimalesPromedioNotas, while the partial grades in
					// SetNotasAsignatura use DecimalesNota.
					asigView.FindViewById<TextView> (Resource.Id.item_nota).Text = asig.Valor.HasValue ? asig.Valor.Value.ToString ($"N{results.DecimalesPromedioNotas}") : " -  ";

					var badgeNotaId = this.Resources.GetIdentifier ("badge_nota_" + (asig.EstiloAprobacion ?? "").Replace ("-", "_").ToLower (), "drawable", this.Activity.PackageName);
					var colorId = this.Resources.GetIdentifier ("nota_" + (asig.EstiloAprobacion ?? "").Replace ("-", "_").ToLower (), "color", this.Activity.PackageName);

					if (badgeNotaId != default(int))
					{
						asigView.FindViewById<View> (Resource.Id.item_nota_container).SetBackgroundResource (badgeNotaId);
					}

					if (colorId != default(int))
					{
						asigView.FindViewById<TextView> (Resource.Id.item_nota).SetTextColor (this.Resources.GetColor(colorId));
						// The symbol beside the grade takes the same color as the grade.
						asigView.FindViewById<TextView>(Resource.Id.item_nota_symbol).SetTextColor(this.Resources.GetColor(colorId));
					}

					var detail = asigView.FindViewById<TableLayout> (Resource.Id.item_detail);
					// Subjects in state "habilitada" or "homologada", compared case-insensitively,
					// hide the detail table; a null state shows it.
					if (asig.Estado != null && (asig.Estado.ToLower () == "habilitada" || asig.Estado.ToLower () == "homologada"))
					{
						detail.Visibility = ViewStates.Gone;
					}
					else
					{
						this.SetNotasAsignatura (detail, asig, results);
					}

					this.listaAsignaturas.AddView(asigView);
				}
			}
		}

		/// <summary>
		/// Appends one row to root for each partial grade of asig; root is the table inside that
		/// subject's inflated row.
		/// </summary>
		void SetNotasAsignatura (TableLayout root, NotaAsignatura asig, Resultado results)
		{
			var counter = 0;
			foreach (var nota in asig.Notas)
			{
				var notaView = this.inflater.Inflate (Resource.Layout.results_detail_row, root, false);
				notaView.FindViewById<TextView> (Resource.Id.row_nota_nombre).Text = nota.Nombre;
				notaView.FindViewById<TextView>(Resource.Id.row_nota_porcentaje).Text = nota.PorcentajeFormat;
				notaView.FindViewById<TextView>(Resource.Id.row_nota_valor).Text = nota.Valor.HasValue? nota.Valor.Value.ToString($"N{results.DecimalesNota}") :  "-";

				// Rows 0, 2, 4 and so on get a light gray background, which stripes the table.
				if ((counter % 2) == 0)
				{
					notaView.SetBackgroundColor(Color.ParseColor("#EEEEEE"));
				}

				root.AddView (notaView);
				counter++;
			}
		}

		/// <summary>
		/// Shows either the progress bar or the content; the not-available message is not changed.
		/// </summary>
		void ToggleLoading (bool isLoading)
		{
			this.progressBar.Visibility = isLoading ? ViewStates.Visible : ViewStates.Gone;
			this.layoutContenido.Visibility = isLoading ? ViewStates.Gone : ViewStates.Visible;
		}

		/// <summary>
		/// Used instead of any load, so the progress bar and the content both stay hidden while the
		/// message shows.
		/// </summary>
		void ShowNotAvailableMessage(string message)
		{
			this.progressBar.Visibility = ViewStates.Gone;
			this.layoutContenido.Visibility = ViewStates.Gone;
			this.notAvailableMessage.Visibility = ViewStates.Visible;
			this.notAvailableMessage.Text = message;
		}
	}
}

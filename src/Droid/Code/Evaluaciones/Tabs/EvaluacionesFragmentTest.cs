/*
 * Shows one student's grades, absences, observations and average as a tab of
 * EvaluacionesInasistenciaActivity, reading and writing the table that activity caches.
 * CargarVistaNotas fetches the "Inicial" table when the activity has none, stores it there, then
 * calls itself again to draw. Drawing groups the parameter columns under their average columns for
 * EvaluacionesAdapter, fills the absence and observation cards and colors the average. A column
 * index kept in a TextView's Tag marks that value as editable and lets its dialog open.
 * CargarEstudianteNota, CargarEstudianteObservacion and CargarEstudianteInasistencia redraw single
 * values, and the first also puts the new average back on the activity.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V7.Widget;
using Android.Support.V4.App;
using Android.Net;
using Android.Content;
using Android.Util;

using Java.Lang;

namespace DRAROLIO.Jack.Mobile.Droid.Code.Evaluaciones.Tabs
{
    /// <summary>
    /// Layout manager for the grade list that refuses vertical scrolling, so the RecyclerView never
    /// scrolls its rows by itself.
    /// </summary>
    class NoScrollLinearLayoutManager : LinearLayoutManager
    {
        public NoScrollLinearLayoutManager(Context context) : base(context)
        {
        }

        public override bool CanScrollVertically()
        {
            return false;
        }
    }
    public class EvaluacionesFragmentTest : Fragment
    {
        /// <summary>
        /// The evaluation table being shown. Each draw sets it from the activity's cached table,
        /// and it is handed to the adapter and to the edit dialogs.
        /// </summary>
        public ConfiguracionEvaluacion info;

        /// <summary>
        /// Index of the student shown: the position in info.Estudiantes and the first index into
        /// info.Datos.
        /// </summary>
        public int indiceEstudiante;

        RecyclerView rootView;
        TextView observaciones, inasistencias, promedio;
        ImageView btnObservaciones;
        CardView ViewTextInas, viewObservaciones, viewPromedio;
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.evaluacion_tab, container, false);

            this.rootView = view.FindViewById<RecyclerView>(Resource.Id.notas_lst);
            this.observaciones = view.FindViewById<TextView>(Resource.Id.observaciones);
            this.promedio = view.FindViewById<TextView>(Resource.Id.promedio);
            this.btnObservaciones = view.FindViewById<ImageView>(Resource.Id.evaluacion_observaciones_editar);
            this.inasistencias = view.FindViewById<TextView>(Resource.Id.inasistencias);
            this.ViewTextInas = view.FindViewById<CardView>(Resource.Id.evaluacion_tab_inasistencias);
            this.viewObservaciones = view.FindViewById<CardView>(Resource.Id.evaluacion_observaciones);
            this.viewPromedio = view.FindViewById<CardView>(Resource.Id.card_evaluacion_promedio);

            // A RecyclerView lays out nothing without a layout manager; this one also keeps the
            // list from scrolling.
            var layoutManager = new NoScrollLinearLayoutManager(Activity);
            this.rootView.SetLayoutManager(layoutManager);

            // The Tag holds the observation column's index only when the value is editable and the
            // table is open, so a null Tag makes the button do nothing.
            btnObservaciones.Click += (sender, e) =>
            {
                if (observaciones.Tag != null)
                    new EditObservacionesDialog(info, (int)observaciones.Tag, indiceEstudiante, this, view)
                        .Show(Activity.SupportFragmentManager.BeginTransaction(), "obs_dialog");
            };
            // Same rule for absences, except that a value that cannot be edited answers with a
            // message instead of doing nothing.
            ViewTextInas.Click += (sender, e) =>
            {
                if (inasistencias.Tag != null)
                    new EditInasistenciasDialog(info, (int)inasistencias.Tag, indiceEstudiante, this, view)
                        .Show(Activity.SupportFragmentManager.BeginTransaction(), "inas_dialog");
                else
                    Toast.MakeText(Activity, "Inasistencia no modificable", ToastLength.Short).Show();
            };

            // Draws from the activity's cached table, or fetches that table first.
            this.CargarVistaNotas();
            return view;
        }
        /// <summary>
        /// The fragment must be hosted by EvaluacionesInasistenciaActivity; any other host makes
        /// this cast throw.
        /// </summary>
        public EvaluacionesInasistenciaActivity DetalleActivity
        {
            get { return ((EvaluacionesInasistenciaActivity)Activity); }
        }

        /// <summary>
        /// Runs in two passes when the activity has no table yet. The fetch's continuation stores
        /// the table on the activity and calls this method again on the UI thread, and that call
        /// takes the drawing branch. Any later call draws from the cache without a request.
        /// </summary>
        public void CargarVistaNotas()
        {
            var service = new EvaluacionesService(JackApplication.AplentId);

            if (this.DetalleActivity.infoEvaluacion == null)
            {
                // The detail table is asked for this student's MatriculaPlan within the group's
                // plan, for the current session.
                service.GetDetalleTablaEvaluacion(this.DetalleActivity.PlanAcademico, "Inicial", this.DetalleActivity.MatriculaPlan, Settings.IdSesion)
                .ContinueWith(t =>
                {
                    // ContinueWith runs off the UI thread, so logging, toasts and closing go
                    // through RunOnUiThread. The return keeps t.Result from being read, since
                    // reading it would rethrow.
                    if (t.Exception != null)
                    {
                        Activity.RunOnUiThread(() =>
                        {
                            ((JackApplication)Activity.Application).LogException(t.Exception);


                            // A fault arrives wrapped in an AggregateException. A message about
                            // the internet connection is shown as it is, any other gets a generic
                            // text, and the screen closes either way.
                            if (t.Exception.InnerException.Message.Contains("conexión a internet"))
                                Toast.MakeText(Activity, t.Exception.InnerException.Message, ToastLength.Long).Show();
                            else
                                Toast.MakeText(Activity, "Ocurrió un error al consultar las notas del estudiante, por favor intentelo nuevamente.", ToastLength.Long).Show();
                            Activity.Finish();
                        });
                        return;
                    }

                    DetalleActivity.infoEvaluacion = t.Result;
                    // Stamps the table with the session and plan it was asked for before the
                    // redraw reads it.
                    DetalleActivity.infoEvaluacion.IdSesion = Settings.IdSesion;
                    DetalleActivity.infoEvaluacion.plaaca_consecutivoP = this.DetalleActivity.PlanAcademico;
                    Activity.RunOnUiThread(() =>
                    {
                        CargarVistaNotas();
                    });
                });
            }
            else
            {
                info = DetalleActivity.infoEvaluacion;
                Activity.RunOnUiThread(() =>
                {
                    // For state '3', the student's subject grade on the activity's list is forced
                    // to 0 and the state is copied there, so the average drawn below reads 0.
                    if (info.Estudiantes[indiceEstudiante].matpla_estado == '3')
                    {
                        this.DetalleActivity.info[DetalleActivity.indiceEstudiante].Nota_asignatura = 0;
                        this.DetalleActivity.info[DetalleActivity.indiceEstudiante].matpla_estado = info.Estudiantes[indiceEstudiante].matpla_estado;
                    }

                    rootView.Visibility = ViewStates.Visible;
                    viewPromedio.Visibility = ViewStates.Visible;

                    // The accumulated-absence card appears only when absences are not recorded per
                    // class.
                    if (!DetalleActivity.infoEvaluacion.InasistenciaDetallada)
                    {
                        ViewTextInas.Visibility = ViewStates.Visible;
                    }
                    // Clears the rows of a previous draw before the new adapter is set.
                    rootView.RemoveAllViews();

                    var columnas = new List<ColumnaEvaluacion>();

                    var columnasParametros = new List<ColumnaEvaluacion>();

                    // Walks the parameter and parameter-average columns in table order. A
                    // parameter with IdRelacion waits in columnasParametros until the average
                    // column whose Id it names arrives; a parameter without one becomes a
                    // top-level row. For example, P1 (IdRelacion 10), P2 (IdRelacion 10), A (Id
                    // 10), P3 gives rows A, holding P1 and P2, then P3. Only the first waiting
                    // child is compared, so children of another group keep waiting.
                    foreach (var itemColumn in info.Columnas.Where(c => c.Tipo == "ParametroEvaluacion" || c.Tipo == "PromedioParametro").ToList())
                    {
                        if (itemColumn.Tipo == "ParametroEvaluacion")
                        {
                            if (itemColumn.IdRelacion != null)
                                columnasParametros.Add(itemColumn);
                            else
                                columnas.Add(itemColumn);
                        }
                        else if (itemColumn.Tipo == "PromedioParametro")
                        {
                            // A PromedioParametro column with no children pending is left out.
                            if (itemColumn.Id == columnasParametros.FirstOrDefault()?.IdRelacion)
                            {
                                columnas.Add(itemColumn);
                                // The table is cached on the activity, so a redraw starts the
                                // children afresh rather than adding them twice.
                                itemColumn.hijos.Clear();
                                itemColumn.hijos.AddRange(columnasParametros);
                                columnasParametros.Clear();
                            }
                        }

                    }


                    // With no grade columns, the adapter, the observation card and the absence
                    // value are all left unset.
                    if (columnas.Count > 0)
                    {
                        viewObservaciones.Visibility = ViewStates.Visible;
                        Android.Util.DisplayMetrics outMetrics = Resources.DisplayMetrics;
                        // Screen width in dp for the adapter; for example, 1080 px at density 3 is
                        // 360 dp.
                        int ancho = AndroidUtils.PixelsToDp(this.Context, outMetrics.WidthPixels);


                        var adapter = new EvaluacionesAdapter(info, columnas, rootView, Activity, this, Activity.SupportFragmentManager, ancho);
                        rootView.SetAdapter(adapter);


                        if (!DetalleActivity.infoEvaluacion.InasistenciaDetallada)
                        {
                            // Datos is indexed [student][column], so the absence value is reached
                            // through the column's position in Columnas.
                            var colInas = info.Columnas.FirstOrDefault(c => c.Tipo == "InasistenciasAcumuladas");
                            var indInas = info.Columnas.IndexOf(colInas);
                            var datoInas = info.Datos[indiceEstudiante][indInas];
                            inasistencias.Text = info.Datos[indiceEstudiante][indInas].Valor.ToString();
                            // Only an editable value in an open table gets the Tag that enables
                            // the absence dialog; otherwise the box loses its background.
                            if (datoInas.Editable && (!info.Cerrado))
                            {
                                inasistencias.Tag = indInas;
                            }
                            else if (!info.InasistenciaDetallada)
                            {
                                inasistencias.Background = null;
                            }
                        }

                        var colObs = info.Columnas.FirstOrDefault(c => c.Tipo == "Observaciones");
                        var indObs = info.Columnas.IndexOf(colObs);
                        var datoObs = info.Datos[indiceEstudiante][indObs];
                        this.observaciones.Text = (string)datoObs.Valor;
                        // An observation that cannot be edited hides its edit button instead of
                        // getting a Tag.
                        if (datoObs.Editable && (!info.Cerrado))
                        {
                            observaciones.Tag = indObs;
                        }
                        else
                        {
                            btnObservaciones.Visibility = ViewStates.Gone;
                        }

                    }

                    // The average comes from the activity's per-student list, not from the table.
                    var promValue = this.DetalleActivity.info[DetalleActivity.indiceEstudiante].Nota_asignatura;
                    // Every '#' in FormatoAcumulados becomes '0', so zeros print: '#.##' becomes
                    // '0.00' and 0.5 shows as '0.50'. A null value formats as an empty string.
                    var prom = string.Format("{0:" + info.FormatoAcumulados.Replace("#", "0") + "}", promValue);

                    this.promedio.Text = prom;
                    // Below NotaMinimaAprobacion the average is red, otherwise it is green; with
                    // no average it is gray.
                    if (promValue != null)
                    {
                        if (promValue < info.NotaMinimaAprobacion)
                        {
                            promedio.SetBackgroundResource(Resource.Drawable.round_corner_red);
                            promedio.SetTextColor(Resources.GetColor(Resource.Color.red));
                        }
                        else
                        {
                            promedio.SetBackgroundResource(Resource.Drawable.round_corner_verdenosotros);
                            promedio.SetTextColor(Resources.GetColor(Resource.Color.verde));
                        }
                    }
                    else
                    {
                        promedio.SetBackgroundResource(Resource.Drawable.round_corner_gris);
                    }

                    // Reveals the activity's content and hides its progress bar once this tab has
                    // drawn.
                    this.DetalleActivity.container.Visibility = ViewStates.Visible;
                    this.DetalleActivity.progressBar.Visibility = ViewStates.Invisible;
                    this.DetalleActivity.tabs.Visibility = ViewStates.Visible;
                    this.DetalleActivity.separator.Visibility = ViewStates.Visible;
                });

            }
        }



        /// <summary>
        /// Redraws one grade in paramView. For a grade inside a group it also redraws the group's
        /// average in currentParent. It then recomputes the subject average shown and stores it on
        /// the activity's list.
        /// </summary>
        public void CargarEstudianteNota(ConfiguracionEvaluacion info, int indiceEstudiante, int indiceColumna, View paramView, LinearLayout currentParent)
        {
            TextView nombre = paramView.FindViewById<TextView>(Resource.Id.nombre);
            // The adapter binds a grade inside a group to vNotaDetalle and a top-level one to
            // custom_notes_note.
            TextView nota = paramView.FindViewById<TextView>(info.Columnas[indiceColumna].IdRelacion != null ? Resource.Id.vNotaDetalle : Resource.Id.custom_notes_note);
            TextView porcentaje = paramView.FindViewById<TextView>(Resource.Id.porcentaje);
            // Tags the row with the student's code.
            paramView.Tag = info.Estudiantes[indiceEstudiante].per_codigoP;

            var dato = info.Datos[indiceEstudiante][indiceColumna];
            if (dato.Valor != null)
            {
                // The grade is formatted with FormatoNotas, with '#' turned into '0' as for the
                // average; the color test uses the raw value.
                nota.Text = string.Format("{0:" + info.FormatoNotas.Replace("#", "0") + "}", dato.Valor);
                if (Convert.ToDouble(dato.Valor) < info.NotaMinimaAprobacion)
                {
                    nota.SetTextColor(Resources.GetColor(Resource.Color.red));
                }
                else
                {
                    nota.SetTextColor(Resources.GetColor(Resource.Color.verde));
                }
            }
            else
            {
                nota.Text = "";
            }

            var columna = info.Columnas[indiceColumna];
            if (columna.IdRelacion != null)
            {
                // The group's average column is the one whose Id matches the child's IdRelacion.
                // Its cell in currentParent is found by the tag "indice" plus that column's index.
                var colPadre = info.Columnas.FirstOrDefault(c =>
                     c.Id == columna.IdRelacion);

                var indColPadre = info.Columnas.IndexOf(colPadre);



                var textNota = (TextView)currentParent.FindViewWithTag("indice" + indColPadre);
                textNota.Text = info.Datos[indiceEstudiante][indColPadre].Valor != null ? string.Format("{0:" + info.FormatoNotas.Replace("#", "0") + "}", info.Datos[indiceEstudiante][indColPadre].Valor) : "";

                if (!string.IsNullOrEmpty(textNota.Text))
                {
                    // The color is judged from the formatted text, parsed back, so the rounded
                    // value decides: with '0.0' and a minimum of 3, a value of 2.96 prints '3.0'
                    // and shows green.
                    if (double.Parse(textNota.Text) < info.NotaMinimaAprobacion)
                    {
                        textNota.SetTextColor(Resources.GetColor(Resource.Color.red));
                    }
                    else
                    {
                        textNota.SetTextColor(Resources.GetColor(Resource.Color.verde));
                    }
                }
                else
                {
                    textNota.Text = "";
                }
            }
            // The subject average is read from the table's "Promedio" column; without that column
            // it stays null and prints empty.
            var colProm = info.Columnas.FirstOrDefault(
                        c => c.Tipo == "Promedio");

            var promedioValue = (double?)null;
            if (colProm != null)
            {


                // A whole number arrives as a long, so it is converted rather than cast.
                var valorPromedio = info.Datos[indiceEstudiante][info.Columnas.IndexOf(colProm)].Valor;
                promedioValue = valorPromedio == null ? (double?)null : Convert.ToDouble(valorPromedio);
            }


            var prom = string.Format("{0:" + info.FormatoAcumulados.Replace("#", "0") + "}", promedioValue);

            this.promedio.Text = prom;
            if (promedioValue != null)
            {
                if (promedioValue < info.NotaMinimaAprobacion)
                {
                    promedio.SetBackgroundResource(Resource.Drawable.round_corner_red);
                    promedio.SetTextColor(Resources.GetColor(Resource.Color.red));
                }
                else
                {
                    promedio.SetBackgroundResource(Resource.Drawable.round_corner_verdenosotros);
                    promedio.SetTextColor(Resources.GetColor(Resource.Color.verde));
                }
            }
            else
            {
                promedio.SetBackgroundResource(Resource.Drawable.round_corner_gris);
            }

            // Stores the printed average rather than the raw one: 3.456 with '#.##' prints '3.46',
            // so 3.46 is kept. An empty text stores null.
            this.DetalleActivity.info[DetalleActivity.indiceEstudiante].Nota_asignatura = string.IsNullOrEmpty(prom) ? (Single?)null : Single.Parse(prom);
        }

        /// <summary>
        /// Rewrites the observation text from the table and puts the column index back in Tag,
        /// which keeps the edit button's dialog available.
        /// </summary>
        public void CargarEstudianteObservacion(ConfiguracionEvaluacion info, int indiceEstudiante, int indiceColumna, View parent)
        {
            TextView observaciones = parent.FindViewById<TextView>(Resource.Id.observaciones);
            var dato = info.Datos[indiceEstudiante][indiceColumna];
            observaciones.Text = (string)dato.Valor;
            observaciones.Tag = indiceColumna;
        }

        /// <summary>
        /// Rewrites the absence count from the table and puts the column index back in Tag, so a
        /// tap on the absence card still opens its dialog.
        /// </summary>
        public void CargarEstudianteInasistencia(ConfiguracionEvaluacion info, int indiceEstudiante, int indiceColumna, View parent)
        {
            TextView inasistencias = parent.FindViewById<TextView>(Resource.Id.inasistencias);
            var dato = info.Datos[indiceEstudiante][indiceColumna];
            inasistencias.Text = dato.Valor.ToString();
            inasistencias.Tag = indiceColumna;
        }
    }
}

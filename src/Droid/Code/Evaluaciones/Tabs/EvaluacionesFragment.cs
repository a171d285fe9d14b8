using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;
using Android.Support.V4.App;

using Java.Lang;
using Newtonsoft.Json;
using RestSharp;


using Plugin.Settings;
using Settings = DRAROLIO.Jack.Mobile.Droid.Settings;
using Java.Security;

namespace DRAROLIO.Jack.Mobile.Droid.Code.Evaluaciones.Tabs
{
    public class EvaluacionesFragment : Android.Support.V4.App.Fragment
    {
        public ConfiguracionEvaluacion info;
        public int indiceEstudiante;
        View detalleNotas;

        LinearLayout rootView;
        TextView observaciones;
        TextView inasistencias;
        TextView promedio;
        ImageView btnObservaciones;
        CardView ViewTextInas;
        CardView viewObservaciones;
        CardView viewPromedio;



        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.layout_notas, container, false);
            rootView = view.FindViewById<LinearLayout>(Resource.Id.tableLayout);
            observaciones = view.FindViewById<TextView>(Resource.Id.tvEvaluacionGeneralObservaciones);
            promedio = view.FindViewById<TextView>(Resource.Id.tvEvaluacionGeneralPromedio);
            btnObservaciones = view.FindViewById<ImageView>(Resource.Id.arrowObservaciones);
            inasistencias = view.FindViewById<TextView>(Resource.Id.inaEntTV);
            ViewTextInas = view.FindViewById<CardView>(Resource.Id.IdViewInas);
            viewObservaciones = view.FindViewById<CardView>(Resource.Id.IdViewObservaciones);
            viewPromedio = view.FindViewById<CardView>(Resource.Id.IdViewPomedio);



            btnObservaciones.Click += (sender, e) =>
            {
                if (observaciones.Tag == null) return;
            };

            ViewTextInas.Click += (sender, e) =>
            {

                if (inasistencias.Tag == null)
                    Toast.MakeText(Activity, "Inasistencia no modificable", ToastLength.Short).Show();
                else
                    return;
            };





            CargarVistaNotas();
            return view;
        }

        public EvaluacionesInasistenciaActivity DetalleActivity
        {
            get { return (EvaluacionesInasistenciaActivity)Activity; }
        }

        public void CargarVistaNotas()
        {



            var service = new EvaluacionesService(JackApplication.AplentId);
            if (DetalleActivity.infoEvaluacion == null)
            {
                service.GetDetalleTablaEvaluacion(DetalleActivity.PlanAcademico, "Inicial", DetalleActivity.MatriculaPlan, Settings.IdSesion).ContinueWith(t =>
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
                                Toast.MakeText(Activity, "Ocurrió un error al consultar las notas del estudiante, por favor intentelo nuevamente.", ToastLength.Long).Show();
                            }


                            Activity.Finish();
                        });
                        return;
                    }
                    else
                    {
                        DetalleActivity.infoEvaluacion = t.Result;
                    }
                    DetalleActivity.infoEvaluacion.IdSesion = Settings.IdSesion;
                    DetalleActivity.infoEvaluacion.plaaca_consecutivoP = DetalleActivity.PlanAcademico;

                    Activity.RunOnUiThread(() => CargarVistaNotas());



                });

                return;
            }

            info = DetalleActivity.infoEvaluacion;


            Activity.RunOnUiThread(() =>
            {

                if (info.Estudiantes[indiceEstudiante].matpla_estado == '3')
                {
                    DetalleActivity.info[DetalleActivity.indiceEstudiante].Nota_asignatura = 0;
                    DetalleActivity.info[DetalleActivity.indiceEstudiante].matpla_estado = info.Estudiantes[indiceEstudiante].matpla_estado;
                }
                viewObservaciones.Visibility = ViewStates.Visible;

                viewPromedio.Visibility = ViewStates.Visible;

                if (DetalleActivity.infoEvaluacion.InasistenciaDetallada == false)
                {
                    ViewTextInas.Visibility = ViewStates.Visible;

                }
                rootView.RemoveAllViews();
                ViewGroup currentParent = (ViewGroup)rootView.Parent;
                for (int i = 0; i < info.Columnas.Count; i++)
                {

                    var columna = info.Columnas[i];
                    switch (columna.Tipo)
                    {
                        case "PromedioParametro":

                            //Region Promedio

                            ViewGroup parentView = currentParent;
                            SpannableString title = new SpannableString(info.Encabezado[1].Celdas[i].Titulo);
                            title.SetSpan(new ForegroundColorSpan(Resources.GetColor(Resource.Color.colorPrimary)), 0, title.Length(), SpanTypes.ExclusiveExclusive);

                            parentView.FindViewById<TextView>(Resource.Id.nombreParametroTV).Append(title);

                            var parametro = parentView.FindViewById<TextView>(Resource.Id.notaParametroTV);
                            parametro.SetBackgroundResource(Resource.Drawable.layout_shape_evaluaciones_generado);
                            parametro.Tag = "indice" + i.ToString();
                            parametro.Text = info.Datos[indiceEstudiante][i].Valor != null ? string.Format($"{{0:{info.FormatoNotas.Replace("#", "0")}}}", info.Datos[indiceEstudiante][i].Valor) : "";

                            if (!string.IsNullOrEmpty(parametro.Text))
                            {
                                var Nota = double.Parse(parametro.Text);
                                if (Nota < info.NotaMinimaAprobacion)
                                {
                                    parametro.SetTextColor(Resources.GetColor(Resource.Color.alerta));

                                }
                                else
                                {
                                    parametro.SetTextColor(Resources.GetColor(Resource.Color.textColorTitle));

                                }

                            }
                            else
                            {
                                parametro.Text = "";
                            }

                            currentParent = (ViewGroup)rootView.Parent;


                            break;

                        case "InasistenciasAcumuladas":

                            var inasistenciaCol = info.Datos[indiceEstudiante][i];
                            //Region Inasistencias.
                            inasistencias.Text = info.Datos[indiceEstudiante][i].Valor.ToString();
                            if (inasistenciaCol.Editable && !info.Cerrado)
                            {

                                inasistencias.Tag = i;
                            }
                            else
                            {
                                if (info.InasistenciaDetallada)
                                {
                                    continue;
                                }
                                else
                                {
                                    inasistencias.Background = null;
                                }

                            }
                            break;


                        case "Observaciones":
                            var observacionesCol = info.Datos[indiceEstudiante][i];

                            //Region Observaciones
                            observaciones.Text = (string)observacionesCol.Valor;
                            if (observacionesCol.Editable && !info.Cerrado)
                            {

                                observaciones.Tag = i;
                            }
                            else
                            {
                                btnObservaciones.Visibility = ViewStates.Gone;
                            }
                            break;

                        case "Promedio":
                            var valorPromedio = info.Datos[indiceEstudiante][i].Valor;
                            var textoPromedio = string.Format($"{{0:{info.FormatoAcumulados.Replace("#", "0")}}}", valorPromedio);
                            promedio.Text = textoPromedio;
                            if (valorPromedio == null)
                            {
                                continue;
                            }

                            var notaPromedio = (double)valorPromedio;
                            if (notaPromedio < info.NotaMinimaAprobacion)
                            {
                                promedio.SetTextColor(Resources.GetColor(Resource.Color.alerta));
                            }
                            else
                            {
                                promedio.SetTextColor(Resources.GetColor(Resource.Color.textColorTitle));
                            }
                            break;

                        case "ParametroEvaluacion":

                            var hasParent = false;
                            if (columna.IdRelacion != null)
                            {

                                if (currentParent == rootView.Parent)
                                {
                                    var encabezadoSuperior = Activity.LayoutInflater.Inflate(Resource.Layout.layout_asignatura_nota, currentParent, false);
                                    encabezadoSuperior.FindViewById<TextView>(Resource.Id.nombreParametroTV).Text = info.Encabezado[0].Celdas[i].Titulo + " ";

                                    rootView.FindViewById<ViewGroup>(Resource.Id.tableLayout).AddView(encabezadoSuperior);
                                    currentParent = (ViewGroup)encabezadoSuperior;


                                }

                                hasParent = true;


                            }


                            View paramView = Activity.LayoutInflater.Inflate(Resource.Layout.layout_row_notas, currentParent, false);
                            TextView tipoTV = paramView.FindViewById<TextView>(Resource.Id.indicadorTV);
                            TextView displayNotaTV = paramView.FindViewById<TextView>(Resource.Id.indNotaTV);
                            TextView porcenTV = paramView.FindViewById<TextView>(Resource.Id.porcenTV);
                            paramView.Tag = info.Estudiantes[indiceEstudiante].per_codigoP;

                            var datoNota = info.Datos[indiceEstudiante][i];




                            if (!hasParent)
                            {
                                tipoTV.SetTypeface(null, TypefaceStyle.Bold);
                                displayNotaTV.SetTypeface(null, TypefaceStyle.Bold);
                            }

                            tipoTV.Text = info.Encabezado[hasParent ? 1 : 0].Celdas[i].Titulo + " ";

                            SpannableString porcentaje = new SpannableString(info.Encabezado.Last().Celdas[i].Titulo);
                            porcentaje.SetSpan(new ForegroundColorSpan(Resources.GetColor(Resource.Color.colorPrimary)), 0, porcentaje.Length(), SpanTypes.ExclusiveExclusive);

                            tipoTV.Append(porcentaje);

                            if (datoNota.Valor != null)
                            {

                                displayNotaTV.Text = string.Format($"{{0:{info.FormatoNotas.Replace("#", "0")}}}", datoNota.Valor);
                                var valorNumerico = (double)datoNota.Valor;
                                if (valorNumerico < info.NotaMinimaAprobacion)
                                {
                                    displayNotaTV.SetTextColor(Resources.GetColor(Resource.Color.alerta));

                                }
                                else
                                {
                                    displayNotaTV.SetTextColor(Resources.GetColor(Resource.Color.textColorTitle));

                                }


                            }
                            else
                            {
                                displayNotaTV.Text = "";
                            }

                            if (datoNota.Editable && !info.Cerrado && info.Estudiantes[indiceEstudiante].matpla_estado != '3')
                            {
                                displayNotaTV.SetBackgroundResource(Resource.Drawable.layout_shape_evaluaciones_notas);
                                displayNotaTV.Tag = i;
                                paramView.Click += (sender, e) =>
                                {
                                    return;
                                };



                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(datoNota.JustificacionEditable))
                                {
                                    paramView.Click += (sender, e) =>
                                    {

                                        Toast.MakeText(LayoutInflater.From(Activity).Context, datoNota.JustificacionEditable, ToastLength.Short).Show();
                                    };


                                }



                            }

                            Activity.RunOnUiThread(() =>
                            {

                                currentParent.FindViewById<ViewGroup>(Resource.Id.tableLayout).AddView(paramView);

                            });


                            break;

                        default:
                            break;
                    }
                }

                DetalleActivity.container.Visibility = ViewStates.Visible;
                DetalleActivity.progressBar.Visibility = ViewStates.Invisible;
                DetalleActivity.tabs.Visibility = ViewStates.Visible;
                DetalleActivity.separator.Visibility = ViewStates.Visible;

            });

        }


        public void CargarEstudianteNota(ConfiguracionEvaluacion info, int indiceEstudiante, int indiceColumna, View paramView, LinearLayout currentParent)
        {


            var per_codigo = info.Estudiantes[indiceEstudiante].per_codigoP;
            var columna = info.Columnas[indiceColumna];
            var tipoTV = paramView.FindViewById<TextView>(Resource.Id.indicadorTV);
            var displayNotaTV = paramView.FindViewById<TextView>(Resource.Id.indNotaTV);
            var porcenTV = paramView.FindViewById<TextView>(Resource.Id.porcenTV);

            paramView.Tag = info.Estudiantes[indiceEstudiante].per_codigoP;


            var datoNota = info.Datos[indiceEstudiante][indiceColumna];

            if (datoNota.Valor != null)
            {

                displayNotaTV.Text = string.Format($"{{0:{info.FormatoNotas.Replace("#", "0")}}}", datoNota.Valor);
                var valorNumerico = (double)datoNota.Valor;
                if (valorNumerico < info.NotaMinimaAprobacion)
                {
                    displayNotaTV.SetTextColor(Resources.GetColor(Resource.Color.alerta));


                }
                else
                {
                    displayNotaTV.SetTextColor(Resources.GetColor(Resource.Color.textColorTitle));


                }


            }
            else
            {
                displayNotaTV.Text = "";
            }


            if (columna.IdRelacion != null)
            {
                var columnaParametro = info.Columnas.FirstOrDefault(c => c.Id == columna.IdRelacion);
                var indiceParametro = info.Columnas.IndexOf(columnaParametro);

                var parentParametro = (TextView)currentParent.FindViewWithTag($"indice{indiceParametro}");

                parentParametro.Text = info.Datos[indiceEstudiante][indiceParametro].Valor != null ? string.Format($"{{0:{info.FormatoNotas.Replace("#", "0")}}}", info.Datos[indiceEstudiante][indiceParametro].Valor) : "";

                if (!string.IsNullOrEmpty(parentParametro.Text))
                {
                    var Nota = double.Parse(parentParametro.Text);
                    if (Nota < info.NotaMinimaAprobacion)
                    {
                        parentParametro.SetTextColor(Resources.GetColor(Resource.Color.alerta));

                    }
                    else
                    {
                        parentParametro.SetTextColor(Resources.GetColor(Resource.Color.textColorTitle));

                    }

                }
                else
                {
                    parentParametro.Text = "";
                }

            }
            var colPromedio = info.Columnas.FirstOrDefault(c => c.Tipo == "Promedio");
            var promedioValor = colPromedio == null ? (double?)null : (double?)info.Datos[indiceEstudiante][info.Columnas.IndexOf(colPromedio)].Valor;
            var textoPromedio = string.Format($"{{0:{info.FormatoAcumulados.Replace("#", "0")}}}", promedioValor);
            promedio.Text = textoPromedio;

            DetalleActivity.info[DetalleActivity.indiceEstudiante].Nota_asignatura = string.IsNullOrEmpty(textoPromedio) ? (float?)null : float.Parse(textoPromedio);
        }

        public void CargarEstudianteObservacion(ConfiguracionEvaluacion info, int indiceEstudiante, int indiceColumna, View parent)
        {

            var txtObservacionEnt = parent.FindViewById<TextView>(Resource.Id.tvEvaluacionGeneralObservaciones);
            var obs = info.Datos[indiceEstudiante][indiceColumna];
            txtObservacionEnt.Text = (string)obs.Valor;

            txtObservacionEnt.Tag = indiceColumna;
        }

        public void CargarEstudianteInasistencia(ConfiguracionEvaluacion info, int indiceEstudiante, int indiceColumna, View parent)
        {

            var txtInasistenciaEnt = parent.FindViewById<TextView>(Resource.Id.inaEntTV);
            var ina = info.Datos[indiceEstudiante][indiceColumna];
            txtInasistenciaEnt.Text = ina.Valor.ToString();

            txtInasistenciaEnt.Tag = indiceColumna;
        }
    }
}

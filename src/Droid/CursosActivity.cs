/*
 * Lists the signed-in teacher's groups and, on a tap, offers what to open for the chosen group.
 * The groups are fetched once when the screen is created and kept in grupos, whose positions match
 * the list rows that the item click indexes. The two grade choices start another screen with the
 * group's plan and name. The attendance choice first fetches the group's "Asistencia" table and
 * builds from it the list of sessions, which it passes on as JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;

namespace DRAROLIO.Jack.Mobile.Droid
{
    /// <summary>
    /// The signed-in teacher's groups (name, subject, schedule). A group opens its grades, one
    /// student's grades and attendance, or, when it takes attendance per class, its sessions.
    /// </summary>
    [Activity(Label = "Cursos", ScreenOrientation = ScreenOrientation.Portrait)]
    public class CursosActivity : BaseActivity
    {
        /// <summary>
        /// Filled by the fetch; until the fetch returns the list has no rows, so no click can index
        /// it.
        /// </summary>
        List<GrupoTrabajo> grupos;

        protected override int LayoutResource
        {
            get { return Resource.Layout.layout_cursos; }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var lista = FindViewById<ListView>(Resource.Id.listaCursos);
            var progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);
            lista.ItemClick += (sender, e) => MostrarOpciones(grupos[e.Position]);

            // An empty teacher asks the server for the signed-in one.
            new EvaluacionesService(JackApplication.AplentId).GetGruposTrabajoDocente("").ContinueWith(t =>
            {
                // The continuation runs off the UI thread, so all handling, whether of an error or
                // of a result, is posted to it.
                RunOnUiThread(() =>
                {
                    if (t.Exception != null)
                    {
                        ((JackApplication)Application).LogException(t.Exception);
                        // A connection message is shown as it is and anything else generically;
                        // the screen then closes because it has nothing to show.
                        if (t.Exception.InnerException.Message.Contains("conexión a internet"))
                            Toast.MakeText(this, t.Exception.InnerException.Message, ToastLength.Long).Show();
                        else
                            Toast.MakeText(this, "Ocurrió un error al consultar los cursos", ToastLength.Long).Show();
                        Finish();
                        return;
                    }

                    grupos = t.Result;
                    progressBar.Visibility = ViewStates.Gone;
                    // Each row shows the group name, subject and weekly schedule on three lines.
                    lista.Adapter = new ArrayAdapter<string>(this, Resource.Layout.list_item, grupos.Select(g => g.plaaca_nombre + "\n" + g.asi_nombre + "\n" + g.DescripcionHorarioSemana).ToArray());
                    // An empty result keeps the screen open and shows a message.
                    if (grupos.Count == 0)
                        Toast.MakeText(this, "No tiene cursos asignados", ToastLength.Long).Show();
                });
            });
        }

        void MostrarOpciones(GrupoTrabajo grupo)
        {
            // Positions matter: 0 and 1 are always present, and 2 exists only for groups that take
            // attendance per class.
            var opciones = new List<string> { "Notas del curso", "Notas e inasistencias por estudiante" };
            if (grupo.InasistenciaDetallada)
                opciones.Add("Asistencia por clase");

            new Android.Support.V7.App.AlertDialog.Builder(this)
                .SetTitle(grupo.plaaca_nombre)
                .SetItems(opciones.ToArray(), (sender, e) =>
                {
                    if (e.Which == 2)
                    {
                        AbrirAsistencia(grupo);
                        return;
                    }
                    // Position 0 opens the group's grades; position 1 opens the per-student grades
                    // and absences.
                    var intent = new Intent(this, e.Which == 0 ? typeof(EvaluacionesDetalleActivity) : typeof(EvaluacionesInasistenciaActivity));
                    intent.PutExtra("planAcademico", grupo.plaaca_consecutivoP);
                    intent.PutExtra("nombreGrupo", grupo.plaaca_nombre);
                    StartActivity(intent);
                })
                .Show();
        }

        /// <summary>
        /// The sessions are the session columns of the group's "Asistencia" table, titled by its
        /// first header row; the screen opens on the last one.
        /// </summary>
        void AbrirAsistencia(GrupoTrabajo grupo)
        {
            new EvaluacionesService(JackApplication.AplentId).GetTablaEvaluacion(grupo.plaaca_consecutivoP, "Asistencia", Settings.IdSesion).ContinueWith(t =>
            {
                RunOnUiThread(() =>
                {
                    if (t.Exception != null)
                    {
                        ((JackApplication)Application).LogException(t.Exception);
                        // Unlike a failure in the first load, a failure here leaves the list open.
                        Toast.MakeText(this, "Ocurrió un error al consultar las clases del curso", ToastLength.Long).Show();
                        return;
                    }

                    var tabla = t.Result;
                    // Each session column becomes a Horario keyed by the column's Id and titled by
                    // the header cell at the same index.
                    var horarios = tabla.Columnas
                        .Where(c => c.Tipo == "DetalleInasistencia" || c.Tipo == "AsistenciaJustificacion")
                        .Select(c => new Horario { hor_consecutivoP = c.Id.Value, hor_plaaca_consecutivo = grupo.plaaca_consecutivoP, hor_descripcion = tabla.Encabezado[0].Celdas[tabla.Columnas.IndexOf(c)].Titulo })
                        .ToList();
                    if (horarios.Count == 0)
                    {
                        Toast.MakeText(this, "El curso no tiene clases registradas", ToastLength.Long).Show();
                        return;
                    }

                    var intent = new Intent(this, typeof(InasistenciasDetalleActivity));
                    intent.PutExtra("nombreGrupo", grupo.plaaca_nombre);
                    intent.PutExtra("horarios", JsonConvert.SerializeObject(horarios));
                    // With three sessions, for example, the screen opens on index 2.
                    intent.PutExtra("indiceHorario", horarios.Count - 1);
                    // Today's date is passed as text, formatted in the device's culture.
                    intent.PutExtra("fechaHorario", DateTime.Today.ToString());
                    StartActivity(intent);
                });
            });
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The up button closes the screen.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}

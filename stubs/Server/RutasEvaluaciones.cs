// Replacement for the school's REST API: the signed-in teacher's groups, evaluation tables,
// saves, absence check and non-formalized students.
using DRAROLIO.Jack.Mobile;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DRAROLIO.Jack.Server
{
    /// <summary>
    /// Routes of src/Evaluaciones.cs for the token's teacher; a group of another teacher is a 404.
    /// Reads and saves run under one lock, since saves change the stored cells.
    /// </summary>
    public static class RutasEvaluaciones
    {
        public static void Mapear(WebApplication app, Almacen almacen)
        {
            var datos = almacen.Datos;

            app.MapGet("/api/evaluaciones/sedesjornadas", (HttpContext context) =>
                Respuesta.Json(GruposDocente(context, datos, null)
                    .GroupBy(g => g.sedjor_consecutivoP)
                    .Select(g => new SedeJornada { sedjor_consecutivoP = g.Key, Sede_Jornada = g.First().Informacion.sedjor_nombre })));

            app.MapGet("/api/evaluaciones/asignaturas", (HttpContext context) =>
            {
                var sedeJornada = Entero(context.Request, "sedeJornada");
                return Respuesta.Json(GruposDocente(context, datos, null)
                    .Where(g => g.sedjor_consecutivoP == sedeJornada)
                    .GroupBy(g => g.asi_codigoP)
                    .Select(g => new { asi_codigoP = g.Key, asi_nombre = g.First().Informacion.asi_nombre }));
            });

            app.MapGet("/api/evaluaciones/grupos", (HttpContext context) =>
            {
                var sedeJornada = Entero(context.Request, "sedeJornada");
                var asignatura = context.Request.Query["asignatura"].ToString();
                return Respuesta.Json(GruposDocente(context, datos, null)
                    .Where(g => g.sedjor_consecutivoP == sedeJornada && g.asi_codigoP == asignatura)
                    .Select(g => g.Informacion));
            });

            app.MapGet("/api/evaluaciones/gruposDocentes", (HttpContext context) =>
                Respuesta.Json(GruposDocente(context, datos, context.Request.Query["docente"]).Select(g => g.Informacion)));

            app.MapGet("/api/evaluaciones/ValidarPerdidaInasistencia", (HttpContext context) =>
            {
                var matricula = Entero(context.Request, "matriculaPlan");
                int? idClase = int.TryParse(context.Request.Query["idHorario"], out var id) ? id : null;
                var valor = bool.TryParse(context.Request.Query["valor"], out var v) && v;
                lock (almacen)
                {
                    var grupo = GruposDocente(context, datos, null).FirstOrDefault(g => g.Estudiantes.Any(e => e.Informacion.matpla_consecutivoP == matricula))
                        ?? throw new SolicitudInvalidaException(404, "La matrícula no pertenece a los grupos del docente.");
                    if (idClase.HasValue && grupo.Clases.All(c => c.Id != idClase))
                        throw new SolicitudInvalidaException(404, "La clase no pertenece al grupo.");
                    var estudiante = grupo.Estudiantes.First(e => e.Informacion.matpla_consecutivoP == matricula);
                    return Respuesta.Json(TablaEvaluacion.PierdePorInasistencia(grupo, estudiante, idClase, valor));
                }
            });

            app.MapPost("/api/evaluaciones/{plan:int}", (HttpContext context, int plan) =>
            {
                lock (almacen)
                {
                    var grupo = Grupo(context, datos, plan);
                    return Respuesta.Json(grupo.Estudiantes.Select(e => TablaEvaluacion.Resumen(grupo, e)).ToList());
                }
            });

            app.MapPost("/api/evaluaciones/{plan:int}/{vista}", (HttpContext context, int plan, string vista) =>
            {
                lock (almacen)
                {
                    var grupo = Grupo(context, datos, plan);
                    return Respuesta.Json(TablaEvaluacion.Tabla(grupo, TablaEvaluacion.Vista(vista), grupo.Estudiantes, IdSesion(context), Docente(context)));
                }
            });

            // The detail table holds only the given enrolment, as row 0.
            app.MapPost("/api/evaluaciones/{plan:int}/{vista}/{matriculaPlan}", (HttpContext context, int plan, string vista, string matriculaPlan) =>
            {
                lock (almacen)
                {
                    var grupo = Grupo(context, datos, plan);
                    var estudiante = grupo.Estudiantes.FirstOrDefault(e => e.Informacion.matpla_consecutivoP.ToString() == matriculaPlan)
                        ?? throw new SolicitudInvalidaException(404, "La matrícula no pertenece al grupo.");
                    return Respuesta.Json(TablaEvaluacion.Tabla(grupo, TablaEvaluacion.Vista(vista), new List<EstudianteGrupo> { estudiante }, IdSesion(context), Docente(context)));
                }
            });

            app.MapPost("/api/evaluaciones/{plan:int}/{vista}/Guardar", async (HttpContext context, int plan, string vista) =>
            {
                JArray cambios;
                try
                {
                    cambios = JArray.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync());
                }
                catch (JsonReaderException)
                {
                    throw new SolicitudInvalidaException(400, "Los cambios deben enviarse como una lista JSON de filas.");
                }
                lock (almacen)
                {
                    var grupo = Grupo(context, datos, plan);
                    return Respuesta.Json(TablaEvaluacion.Guardar(grupo, TablaEvaluacion.Vista(vista), cambios, Docente(context)));
                }
            });

            app.MapGet("/api/evaluaciones/estudiantes/no-formalizados/{plan:int}", (HttpContext context, int plan) =>
            {
                var grupo = Grupo(context, datos, plan);
                foreach (var estudiante in grupo.NoFormalizados)
                    estudiante.Identificacion = estudiante.tipdoc_abreviatura + " " + estudiante.per_numero_identificacion;
                return Respuesta.Json(grupo.NoFormalizados);
            });
        }

        static Usuario Docente(HttpContext context)
        {
            var usuario = (Usuario)context.Items["usuario"];
            if (!usuario.TieneRol("2"))
                throw new SolicitudInvalidaException(403, "El usuario no es docente de la institución.");
            return usuario;
        }

        /// <summary>
        /// The groups of the given teacher's login, or of the token's teacher when it is empty.
        /// </summary>
        static IEnumerable<Grupo> GruposDocente(HttpContext context, DatosInstitucion datos, string docente)
        {
            var login = Docente(context).Login;
            if (!string.IsNullOrEmpty(docente))
                login = docente;
            return datos.Grupos.Where(g => string.Equals(g.Docente, login, StringComparison.OrdinalIgnoreCase));
        }

        static Grupo Grupo(HttpContext context, DatosInstitucion datos, int plan)
        {
            return GruposDocente(context, datos, null).FirstOrDefault(g => g.Informacion.plaaca_consecutivoP == plan)
                ?? throw new SolicitudInvalidaException(404, "El grupo no existe o no está asignado al docente.");
        }

        static Guid? IdSesion(HttpContext context)
        {
            return Guid.TryParse(context.Request.Query["idSesion"], out var id) ? id : null;
        }

        static int Entero(HttpRequest request, string nombre)
        {
            return int.TryParse(request.Query[nombre], out var valor)
                ? valor
                : throw new SolicitudInvalidaException(400, "El parámetro " + nombre + " debe ser un número entero.");
        }
    }
}

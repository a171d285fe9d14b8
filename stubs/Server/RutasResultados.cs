// Replacement for the school's REST API: the signed-in student's programmes, terms and results.
using System.Globalization;
using DRAROLIO.Jack.Mobile;

namespace DRAROLIO.Jack.Server
{
    /// <summary>
    /// Results of the token's student. Averages are plain averages of the values present; a
    /// subject with graded components gets the weighted average of those components.
    /// </summary>
    public static class RutasResultados
    {
        public static void Mapear(WebApplication app, Almacen almacen)
        {
            var escala = almacen.Datos.Escala;

            app.MapGet("/api/resultados/disponibilidad", (HttpContext context) =>
                Respuesta.Json(Estudiante(context).Estado ?? new EstadoEstudiante()));

            app.MapGet("/api/resultados/programas", (HttpContext context) =>
                Respuesta.Json(Estudiante(context).Programas.Select(p => p.Programa)));

            app.MapGet("/api/resultados/programas/{programa:int}/periodos", (HttpContext context, int programa) =>
                Respuesta.Json(ProgramaDe(context, programa).Periodos));

            app.MapGet("/api/resultados/programas/{programa:int}/cuantitativo", (HttpContext context, int programa) =>
            {
                var prog = ProgramaDe(context, programa);
                var periodo = PeriodoDe(context, prog);
                var notas = (prog.Notas ?? new List<NotaAsignatura>()).Where(n => periodo == null || n.Periodo == periodo.per_nombre).ToList();
                foreach (var nota in notas)
                {
                    var calificadas = (nota.Notas ?? new List<NotaParcial>()).Where(n => n.Valor.HasValue).ToList();
                    if (calificadas.Count > 0)
                        nota.Valor = (float)Math.Round(calificadas.Sum(n => n.Valor.Value * Peso(n)) / calificadas.Sum(Peso), 2);
                    nota.EstiloAprobacion = Estilo(nota.Valor, escala.NotaAprobacion, escala.NotaAlta);
                }
                var promedio = Promedio(notas.Select(n => n.Valor), escala.DecimalesPromedioPromedios);
                return Respuesta.Json(new Resultado
                {
                    Notas = notas,
                    PromedioPeriodo = periodo != null ? promedio : null,
                    PromedioAcumulado = periodo == null ? promedio : null,
                    DecimalesNota = escala.DecimalesNota,
                    DecimalesPromedioNotas = escala.DecimalesPromedioNotas,
                    DecimalesPromedioPromedios = escala.DecimalesPromedioPromedios
                });
            });

            app.MapGet("/api/resultados/programas/{programa:int}/competencias", (HttpContext context, int programa) =>
            {
                var prog = ProgramaDe(context, programa);
                var periodo = PeriodoDe(context, prog);
                var modulos = (prog.Modulos ?? new List<Modulo>()).Where(m => periodo == null || m.per_nombre == periodo.per_nombre).ToList();
                foreach (var modulo in modulos)
                {
                    var evidencias = modulo.Unidades.SelectMany(u => u.Actividades).SelectMany(a => a.Evidencias).ToList();
                    foreach (var evidencia in evidencias)
                        evidencia.EstiloAprobacion = Estilo(evidencia.evi_porcentaje, escala.PorcentajeAprobacion, escala.PorcentajeAlto);
                    if (evidencias.Any(e => e.evi_porcentaje.HasValue))
                        modulo.mod_porcentaje = Promedio(evidencias.Select(e => e.evi_porcentaje), 2);
                    modulo.PorcentajeFormat = modulo.mod_porcentaje.HasValue ? modulo.mod_porcentaje.Value.ToString("0.##", CultureInfo.InvariantCulture) + "%" : "-";
                    modulo.EstiloAprobacion = Estilo(modulo.mod_porcentaje, escala.PorcentajeAprobacion, escala.PorcentajeAlto);
                    modulo.Inasistencia = modulo.matpla_total_inasistencias + " (" + (modulo.matpla_porcentaje_inasistencia ?? 0).ToString("0.##", CultureInfo.InvariantCulture) + "%)";
                }
                var promedio = Promedio(modulos.Select(m => m.mod_porcentaje), escala.DecimalesPromedioPromedios);
                return Respuesta.Json(new ResultadoCompetencias
                {
                    Modulos = modulos,
                    NotaAprobacion = escala.PorcentajeAprobacion,
                    PromedioPeriodo = periodo != null ? promedio : null,
                    PromedioAcumulado = periodo == null ? promedio : null,
                    Periodo = periodo?.per_consecutivoP,
                    TipoPromedio = periodo != null ? 'P' : 'A',
                    DecimalesNota = escala.DecimalesNota,
                    DecimalesPromedioNotas = escala.DecimalesPromedioNotas,
                    DecimalesPromedioPromedios = escala.DecimalesPromedioPromedios
                });
            });
        }

        static Usuario Estudiante(HttpContext context)
        {
            var usuario = (Usuario)context.Items["usuario"];
            if (!usuario.TieneRol("1") || usuario.Programas == null)
                throw new SolicitudInvalidaException(403, "El usuario no tiene programas matriculados como estudiante.");
            return usuario;
        }

        static ProgramaEstudiante ProgramaDe(HttpContext context, int programa)
        {
            return Estudiante(context).Programas.FirstOrDefault(p => p.Programa.matpro_consecutivoP == programa)
                ?? throw new SolicitudInvalidaException(404, "El programa no existe o no pertenece al estudiante.");
        }

        /// <summary>
        /// The term of the query's periodo, or null (every term) when it is absent.
        /// </summary>
        static Periodo PeriodoDe(HttpContext context, ProgramaEstudiante programa)
        {
            var texto = context.Request.Query["periodo"].ToString();
            if (string.IsNullOrEmpty(texto))
                return null;
            return programa.Periodos.FirstOrDefault(p => p.per_consecutivoP.ToString() == texto)
                ?? throw new SolicitudInvalidaException(404, "El período no existe en el programa.");
        }

        /// <summary>
        /// A component's weight read from its PorcentajeFormat, e.g. "30%" gives 30.
        /// </summary>
        static float Peso(NotaParcial nota)
        {
            return float.Parse(nota.PorcentajeFormat.TrimEnd('%', ' '), CultureInfo.InvariantCulture);
        }

        static float? Promedio(IEnumerable<float?> valores, int decimales)
        {
            var presentes = valores.Where(v => v.HasValue).Select(v => v.Value).ToList();
            return presentes.Count > 0 ? (float)Math.Round(presentes.Average(), decimales) : null;
        }

        static string Estilo(float? valor, float aprobacion, float alto)
        {
            if (!valor.HasValue)
                return null;
            return valor >= alto ? "Aprobado-Alto" : valor >= aprobacion ? "Aprobado-Bajo" : "Reprobado";
        }
    }
}

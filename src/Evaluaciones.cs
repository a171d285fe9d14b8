/*
 * Wraps a set of evaluation endpoints behind one service and defines the types their JSON replies
 * map into. Each method follows the same path: build a RestSharp request, fill path placeholders
 * or add query parameters, and run it through the RestRequestHandler created from the
 * constructor's aplentId. It then returns the reply's Data without looking at anything else in the
 * response. The table, detail and save calls share a Guid idSesion query parameter, the same type
 * as the IdSesion that ConfiguracionEvaluacion carries back. The other classes are plain property
 * bags for grade grids, their headers and columns, and students.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RestSharp;

namespace DRAROLIO.Jack.Mobile
{
    public class EvaluacionesService
    {
        /// <summary>
        /// One handler per service instance, built once and reused by every request this service
        /// sends.
        /// </summary>
        private readonly RestRequestHandler restHandler;

        public EvaluacionesService(string aplentId)
        {
            restHandler = new RestRequestHandler(aplentId);
        }

        /// <summary>
        /// Sends a GET with no parameters and returns the deserialized list as it comes.
        /// </summary>
        public async Task<List<SedeJornada>> GetSedesJornadas()
        {
            var request = new RestRequest("/api/evaluaciones/sedesjornadas", Method.GET);

            var response = await restHandler.Execute<List<SedeJornada>>(request);

            return response.Data;
        }

        public async Task<List<Asignatura>> GetAsignaturas(int sedeJornada)
        {
            var request = new RestRequest("/api/evaluaciones/asignaturas", Method.GET);
            // On a GET, RestSharp sends a parameter added this way in the query string, for
            // example ?sedeJornada=4.
            request.AddParameter("sedeJornada", sedeJornada);

            var response = await restHandler.Execute<List<Asignatura>>(request);

            return response.Data;
        }

        /// <summary>
        /// Both filters go as query parameters, pairing the sede-jornada id with a subject code
        /// given as a string.
        /// </summary>
        public async Task<List<GrupoTrabajo>> GetGruposTrabajo(int sedeJornada, string asignatura)
        {
            var request = new RestRequest("/api/evaluaciones/grupos", Method.GET);
            request.AddParameter("sedeJornada", sedeJornada);
            request.AddParameter("asignatura", asignatura);

            var response = await restHandler.Execute<List<GrupoTrabajo>>(request);

            return response.Data;
        }

        /// <summary>
        /// Filters only by the docente string, with no sede-jornada.
        /// </summary>
        public async Task<List<GrupoTrabajo>> GetGruposTrabajoDocente(string docente)
        {
            var request = new RestRequest("/api/evaluaciones/gruposDocentes", Method.GET);
            request.AddParameter("docente", docente);

            var response = await restHandler.Execute<List<GrupoTrabajo>>(request);

            return response.Data;
        }

        /// <summary>
        /// Sends all four inputs as query parameters, so the char estado and the bool valor travel
        /// as text. Returns the boolean the server answers.
        /// </summary>
        public async Task<bool> ValidarPerdidaInasistencia(int matriculaPlan, int? idHorario, char estado, bool valor)
        {
            var request = new RestRequest("api/evaluaciones/ValidarPerdidaInasistencia", Method.GET);
            request.AddParameter("matriculaPlan", matriculaPlan);
            request.AddParameter("idHorario", idHorario);
            request.AddParameter("estado", estado);
            request.AddParameter("valor", valor);

            var response = await restHandler.Execute<bool>(request);

            return response.Data;
        }

        public async Task<ConfiguracionEvaluacion> GetTablaEvaluacion(int planAcademico, string vista, Guid? idSesion)
        {
            // The braces are placeholders that the UrlSegment parameters below replace. For
            // example, planAcademico 25 and vista "notas" give the path
            // /api/evaluaciones/25/notas, while idSesion goes into the query string instead.
            var request = new RestRequest("/api/evaluaciones/{codigoPlanAcademico}/{vista}", Method.POST);
            request.AddParameter("codigoPlanAcademico", planAcademico, ParameterType.UrlSegment);
            request.AddParameter("idSesion", idSesion, ParameterType.QueryString);
            request.AddParameter("vista", vista, ParameterType.UrlSegment);

            var response = await restHandler.Execute<ConfiguracionEvaluacion>(request);

            return response.Data;
        }

        public async Task<List<InfoEstudiante>> GetInfoEstudiante(int planAcademico)
        {
            // Posts with no body; the plan code is the only input, and it travels in the path.
            var request = new RestRequest("/api/evaluaciones/{codigoPlanAcademico}", Method.POST);
            request.AddParameter("codigoPlanAcademico", planAcademico, ParameterType.UrlSegment);

            var response = await restHandler.Execute<List<InfoEstudiante>>(request);

            return response.Data;
        }

        /// <summary>
        /// Same request as GetTablaEvaluacion, with matriculaPlan, passed as a string, added as a
        /// third path segment.
        /// </summary>
        public async Task<ConfiguracionEvaluacion> GetDetalleTablaEvaluacion(int planAcademico, string vista, string matriculaPlan, Guid? idSesion)
        {
            var request = new RestRequest("/api/evaluaciones/{codigoPlanAcademico}/{vista}/{matriculaPlan}", Method.POST);
            request.AddParameter("codigoPlanAcademico", planAcademico, ParameterType.UrlSegment);
            request.AddParameter("idSesion", idSesion, ParameterType.QueryString);
            request.AddParameter("vista", vista, ParameterType.UrlSegment);
            request.AddParameter("matriculaPlan", matriculaPlan, ParameterType.UrlSegment);

            var response = await restHandler.Execute<ConfiguracionEvaluacion>(request);

            return response.Data;
        }

		public async Task<ActualizacionesEvaluacion> Guardar(object[][] cambios, int planAcademico, string vista, Guid? idSesion)
		{
			var request = new RestRequest("/api/evaluaciones/{codigoPlanAcademico}/{vista}/Guardar", Method.POST);
			request.AddParameter("codigoPlanAcademico", planAcademico, ParameterType.UrlSegment);
			request.AddParameter("vista", vista, ParameterType.UrlSegment);
			request.AddParameter("idSesion", idSesion, ParameterType.QueryString);
			// The jagged array of changes is serialized as the JSON request body. The path and
			// query carry the plan, view and session just as in the read calls.
			request.AddJsonBody(cambios);
			var response = await restHandler.Execute<ActualizacionesEvaluacion>(request);

			return response.Data;
		}

        public async Task<List<EstudianteNoFormalizado>> GetEstudiantesNoFormalizados(int planAcademico)
        {
            // Unlike the other plan-based calls, this one is a GET, with the plan code in the
            // path.
            var request = new RestRequest("/api/evaluaciones/estudiantes/no-formalizados/{codigoPlanAcademico}", Method.GET);
            request.AddParameter("codigoPlanAcademico", planAcademico, ParameterType.UrlSegment);

            var response = await restHandler.Execute<List<EstudianteNoFormalizado>>(request);

            return response.Data;
        }
    }

    public class SedeJornada
    {
        public int sedjor_consecutivoP { get; set; }
        public string Sede_Jornada { get; set; }
    }

    public class GrupoTrabajo
    {
        public int plaaca_consecutivoP { get; set; }
        public string plaaca_nombre { get; set; }
        public string CursoPeriodo { get; set; }
        public string plaaca_codigo { get; set; }
        public string per_nombre { get; set; }
        public string asi_nombre { get; set; }
        public string mod_nombre { get; set; }
        public string sedjor_nombre { get; set; }
        public string DescripcionHorarioSemana { get; set; }
        public bool InasistenciaDetallada { get; set; }
    }

    /// <summary>
    /// Describes one evaluation grid as returned by the table calls. It holds header rows, column
    /// definitions, rows of cells and the students, plus settings such as grade bounds, decimals
    /// and format strings.
    /// </summary>
    public class ConfiguracionEvaluacion
    {
        public bool Cerrado { get; set; }
        public bool ConEstudiantesNoFormalizados { get; set; }
        public bool RequiereEvaluacion { get; set; }
        public VistaEvaluacion VistaActual { get; set; }
        public float? NotaMaxima { get; set; }
        public float? NotaMinima { get; set; }
        public float? NotaMinimaAprobacion { get; set; }
        public bool AplicanRecuperaciones { get; set; }
        public bool ModificacionRestringida { get; set; }
        public bool InasistenciaDetallada { get; set; }
        public bool RestringirModificaciones { get; set; }
        public bool SoloLectura { get; set; }
        public int NumeroDecimalesNota { get; set; }
        public int NumeroDecimalesAcumulados { get; set; }
        public string FormatoNotas { get; set; }
        public string FormatoAcumulados { get; set; }
        public string Usuario { get; set; }
        public List<FilaEncabezado> Encabezado { get; set; }
        public List<ColumnaEvaluacion> Columnas { get; set; }
        /// <summary>
        /// Each inner list is one row of cells.
        /// </summary>
        public List<List<DatoEvaluacion>> Datos { get; set; }
        public List<InformacionEstudiante> Estudiantes { get; set; }
        public string Tipo { get; set; }
        public Guid IdSesion { get; set; }
        public int plaaca_consecutivoP { get; set; }
    }

    public class VistaEvaluacion
    {
        public int? Codigo { get; set; }
        public String Nombre { get; set; }
    }

    public class FilaEncabezado
    {
        public List<CeldaEncabezado> Celdas { get; set; }
    }

    public class CeldaEncabezado
    {
        public string Titulo { get; set; }
        public string Descripcion { get; set; }
        public string Clase { get; set; }
        /// <summary>
        /// Colspan and Rowspan say how many columns and rows a header cell covers, so header rows
        /// can group several columns under one title.
        /// </summary>
        public int Colspan { get; set; }
        public int Rowspan { get; set; }
        public VistaEvaluacion Vista { get; set; }
        public string LinkEditar { get; set; }
        public string LinkEliminar { get; set; }
        public string Icono { get; set; }
    }

    public class ColumnaEvaluacion
    {
        /// <summary>
        /// Children start as an empty list, so a column with no sub-columns has an empty hijos
        /// rather than null. Nesting through hijos lets one column group others.
        /// </summary>
        public ColumnaEvaluacion()
        {
            hijos = new List<ColumnaEvaluacion>();
        }

        public int? Id { get; set; }

        public string Tipo { get; set; }

        public string Formato { get; set; }

        public bool Editable { get; set; }

        public string Estilo { get; set; }

        public int? IdRelacion { get; set; }

        public List<ColumnaEvaluacion> hijos { get; set; }

        public string JustificacionEditable { get; set; }

        /// <summary>
        /// Per-column bounds that sit alongside the grid-wide NotaMinima, NotaMaxima and
        /// NotaMinimaAprobacion in ConfiguracionEvaluacion; all of them are nullable.
        /// </summary>
        public float? NotaMinima { get; set; }

        public float? NotaMaxima { get; set; }

        public float? NotaMinimaAprobacion { get; set; }
    }

    public class DatoEvaluacion
    {
        public bool Editable { get; set; }

        /// <summary>
        /// Typed as object, so the cell holds whatever value the JSON reply carries, and a reader
        /// has to check its runtime type before using it.
        /// </summary>
        public Object Valor { get; set; }

        public char? Tipo { get; set; }
        public DateTime? FechaActualizacion { get; set; }
        public string ActualizadoPor { get; set; }
        public string JustificacionEditable { get; set; }
        public bool EditarJustificacion { get; set; }
    }

    public class InformacionEstudiante
    {
        public int matpla_consecutivoP { get; set; }
        public string per_nombre_completo { get; set; }
        public string mat_codigoP { get; set; }
        public string per_codigoP { get; set; }
        public char? per_genero { get; set; }
        public string per_url_foto { get; set; }
        public float matpla_porcentaje_inasistencia { get; set; }
        public int asipro_intensidad_horaria { get; set; }
        public float propen_porcentaje_inasistencia { get; set; }
        public int propen_consecutivoP { get; set; }
        public char matpla_estado { get; set; }
        public string prerrequisito { get; set; }
        public string UrlFoto { get; set; }
    }

    /// <summary>
    /// Reply to Guardar: two lists of rows of loosely typed values, named only Item1 and Item2.
    /// </summary>
    public class ActualizacionesEvaluacion
    {
        public List<List<Object>> Item1 { get; set; }
        public List<List<Object>> Item2 { get; set; }
    }

    public class EstudianteNoFormalizado
    {
        public string mat_codigoP { get; set; }
        public string per_nombre_completo { get; set; }
        public string mat_per_codigo { get; set; }
        public string tipdoc_abreviatura { get; set; }
        public string per_numero_identificacion { get; set; }
        public string Identificacion { get; set; }
    }
}

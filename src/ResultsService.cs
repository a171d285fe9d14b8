using System.Collections.Generic;
using System.Threading.Tasks;
using RestSharp;

namespace DRAROLIO.Jack.Mobile
{
    /// <summary>
    /// A signed-in student's programmes, terms and grades.
    /// </summary>
    public class ResultsService
    {
        private readonly RestRequestHandler restHandler;

        public ResultsService(string aplentId)
        {
            restHandler = new RestRequestHandler(aplentId);
        }

        /// <summary>
        /// Whether a pending survey, arrears or a pending data update keep the grades from the
        /// student.
        /// </summary>
        public async Task<EstadoEstudiante> GetDisponibilidadNotas()
        {
            var request = new RestRequest("/api/resultados/disponibilidad", Method.GET);

            var response = await restHandler.Execute<EstadoEstudiante>(request);

            return response.Data;
        }

        public async Task<List<Program>> GetPrograms()
        {
            var request = new RestRequest("/api/resultados/programas", Method.GET);

            var response = await restHandler.Execute<List<Program>>(request);

            return response.Data;
        }

        public async Task<List<Periodo>> GetPeriodos(Program programa)
        {
            var request = new RestRequest("/api/resultados/programas/{programa}/periodos", Method.GET);
            request.AddParameter("programa", programa.matpro_consecutivoP, ParameterType.UrlSegment);

            var response = await restHandler.Execute<List<Periodo>>(request);

            return response.Data;
        }

        /// <summary>
        /// Numeric grades per subject; a null term gives every term with the cumulative average.
        /// </summary>
        public async Task<Resultado> GetResultadosCuantitativo(Program programa, Periodo periodo)
        {
            var response = await restHandler.Execute<Resultado>(ResultadosRequest("cuantitativo", programa, periodo));

            return response.Data;
        }

        /// <summary>
        /// Competencies per module; a null term gives every term with the cumulative average.
        /// </summary>
        public async Task<ResultadoCompetencias> GetResultadosCompetencias(Program programa, Periodo periodo)
        {
            var response = await restHandler.Execute<ResultadoCompetencias>(ResultadosRequest("competencias", programa, periodo));

            return response.Data;
        }

        RestRequest ResultadosRequest(string tipo, Program programa, Periodo periodo)
        {
            var request = new RestRequest("/api/resultados/programas/{programa}/" + tipo, Method.GET);
            request.AddParameter("programa", programa.matpro_consecutivoP, ParameterType.UrlSegment);
            if (periodo != null)
                request.AddParameter("periodo", periodo.per_consecutivoP);
            return request;
        }
    }

    /// <summary>
    /// A programme the student is enrolled in; matpro_tipo_evaluacion is '2' for numeric grades
    /// and '4' for competencies.
    /// </summary>
    public class Program
    {
        public int matpro_consecutivoP { get; set; }
        public string pro_nombre { get; set; }
        public char matpro_tipo_evaluacion { get; set; }
    }

    public class Periodo
    {
        public int per_consecutivoP { get; set; }
        public string per_nombre { get; set; }
    }

    /// <summary>
    /// Numeric result: the subjects' grades, the term and cumulative averages, and the decimals
    /// for each kind of figure.
    /// </summary>
    public class Resultado
    {
        public List<NotaAsignatura> Notas { get; set; }
        public float? PromedioPeriodo { get; set; }
        public float? PromedioAcumulado { get; set; }
        public int DecimalesNota { get; set; }
        public int DecimalesPromedioNotas { get; set; }
        public int DecimalesPromedioPromedios { get; set; }
    }

    /// <summary>
    /// A subject's grade with its breakdown; Id "-2" marks an ad placeholder.
    /// </summary>
    public class NotaAsignatura
    {
        public string Id { get; set; }
        public string Nombre { get; set; }
        public string Estado { get; set; }
        public string Docente { get; set; }
        public string Periodo { get; set; }
        public int? Inasistencias { get; set; }
        public float? Valor { get; set; }
        public string EstiloAprobacion { get; set; }
        public List<NotaParcial> Notas { get; set; }
    }

    public class NotaParcial
    {
        public string Nombre { get; set; }
        public string PorcentajeFormat { get; set; }
        public float? Valor { get; set; }
    }
}

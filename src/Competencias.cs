/*
 * Defines a tree of plain data objects for competency results. A result holds modules; each module
 * holds subjects and units. Subjects break down into capacities and then criteria, and units into
 * activities and then evidences. The classes hold no logic beyond constructors that start each
 * child list empty and a few read-only properties that turn nullable grades into display text,
 * with "-" where a grade is missing.
 */
using System;
using System.Collections.Generic;

namespace DRAROLIO.Jack.Mobile
{
    public class ResultadoCompetencias
    {
        /// <summary>
        /// Starting Modulos as an empty list lets code that builds or reads a result add and loop
        /// without a null check, until something assigns the property.
        /// </summary>
        public ResultadoCompetencias()
        {
            Modulos = new List<Modulo>();
        }

        public List<Modulo> Modulos { get; set; }

        public float NotaAprobacion { get; set; }
        public float? PromedioPeriodo { get; set; }
        public float? PromedioAcumulado { get; set; }
        public int? Periodo { get; set; }
        public char TipoPromedio { get; set; }
        public int DecimalesNota { get; set; }
        public int DecimalesPromedioNotas { get; set; }
        public int DecimalesPromedioPromedios { get; set; }
    }

    public class Modulo
    {
        /// <summary>
        /// Both child lists start empty, so a module with no subjects or units reads as empty
        /// rather than null.
        /// </summary>
        public Modulo()
        {
            Asignaturas = new List<Asignatura>();
            Unidades = new List<Unidad>();
        }

        public List<Asignatura> Asignaturas { get; set; }

        public List<Unidad> Unidades { get; set; }

        public float? matpla_porcentaje_inasistencia { get; set; }
        public int matpla_total_inasistencias { get; set; }
        public string per_nombre { get; set; }
        public int? matpla_consecutivoP { get; set; }
        public string mod_codigoP { get; set; }
        public string mod_nombre { get; set; }
        public int mod_creditos { get; set; }
        public float mod_nota { get; set; }
        public float? mod_porcentaje { get; set; }
        public string mod_estado { get; set; }
        public string per_nombre_completo_docente { get; set; }
        public bool? mod_aprobado { get; set; }
        public string PorcentajeFormat { get; set; }
        public string ESTADO { get; set; }
        public string Inasistencia { get; set; }
        public string EstiloAprobacion { get; set; }
        public string EstadoActual { get; set; }
    }

    public class Asignatura
    {
        public Asignatura()
        {
            Capacidades = new List<Capacidad>();
        }

        public List<Capacidad> Capacidades { get; set; }
        public string asi_codigoP { get; set; }
        public string asi_nombre { get; set; }
        public int? asipro_numero_creditos { get; set; }
        public float? Habilitacion_Nota { get; set; }
        public float? Homologacion_Nota { get; set; }
        public float? nota_asignaturas { get; set; }
        public int? plaaca_consecutivoP { get; set; }
        public string plaaca_nombre { get; set; }
        public float propen_nota_aprobacion { get; set; }
        public int? matpla_consecutivoP { get; set; }
        public string ESTADO { get; set; }
        public string per_nombre_completo_docente { get; set; }
        public float? NotaDefinitiva { get; set; }
        /// <summary>
        /// Formats the final grade with the invariant culture, so the decimal separator is a dot
        /// whatever the device language: 3.5 becomes "3.5", and a missing grade becomes "-".
        /// </summary>
        public string nota => NotaDefinitiva.HasValue ? NotaDefinitiva.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) : "-";
        /// <summary>
        /// Yields null when there is no final grade, so "not graded" stays distinct from "failed".
        /// Otherwise it passes through the stored aprueba flag, which this class does not compute.
        /// </summary>
        public bool? NotaAprobada => NotaDefinitiva.HasValue ? aprueba : default(bool?);
        public int? per_consecutivoP { get; set; }
        public string per_nombre { get; set; }
        public int matpla_total_inasistencias { get; set; }
        public float? matpla_porcentaje_inasistencia { get; set; }
        /// <summary>
        /// Builds text such as "3 (12.5)%" from 3 absences and 12.5 percent. The percentage is
        /// rounded to two decimals and formatted with the current culture, a missing percentage
        /// shows as 0, and the percent sign falls after the closing parenthesis.
        /// </summary>
        public string Inasistencia => $"{matpla_total_inasistencias} ({Math.Round(matpla_porcentaje_inasistencia ?? 0, 2)})%";
        public bool aprueba { get; set; }
    }

    public class Capacidad
    {
        public Capacidad()
        {
            Criterios = new List<Criterio>();
        }

        public List<Criterio> Criterios { get; set; }
        public int? capter_consecutivoP { get; set; }
        public string capter_nombre { get; set; }
        public string capter_abreviacion { get; set; }
        public float? nota_capacidad { get; set; }
        public float? capter_porcentaje { get; set; }
        public string Nombre { get; set; }
        /// <summary>
        /// Same display rule as the subject grade: invariant-culture text for a present value, "-"
        /// for none.
        /// </summary>
        public string nota => nota_capacidad.HasValue ? nota_capacidad.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) : "-";
    }

    public class Criterio
    {
        public int? crieva_consecutivoP { get; set; }
        public string crieva_nombre { get; set; }
        public string crieva_abreviacion { get; set; }
        public float? nota_criterio { get; set; }
        public float? recuperacion { get; set; }
        public string nota => nota_criterio.HasValue ? nota_criterio.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) : "-";
        /// <summary>
        /// The recovery grade gets its own text, independent of nota, with the same
        /// invariant-culture and "-" rule.
        /// </summary>
        public string nota_recuperacion => recuperacion.HasValue ? recuperacion.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) : "-";
    }

    public class Unidad
    {
        public Unidad()
        {
            Actividades = new List<Actividad>();
        }

        public int? uni_consecutivoP { get; set; }
        public string uni_nombre { get; set; }

        public List<Actividad> Actividades { get; set; }
    }

    public class Actividad
    {
        public Actividad()
        {
            Evidencias = new List<Evidencia>();
        }

        public int? act_consecutivoP { get; set; }
        public string act_nombre { get; set; }

        public List<Evidencia> Evidencias { get; set; }
    }

    public class Evidencia
    {
        public int? hevacom_consecutivoP { get; set; }
        public float? hevi_puntaje_evaluacion { get; set; }
        public int evi_consecutivoP { get; set; }
        public string evi_nombre { get; set; }
        public string evi_tipo { get; set; }
        public string evi_estado { get; set; }
        public float? evi_porcentaje { get; set; }
        public float? evi_nota { get; set; }
        /// <summary>
        /// Uses the current culture and the pattern "0.##", which keeps at most two decimals and
        /// drops trailing zeros: 50 gives "50%", 33.333 gives "33.33%", and a missing value gives
        /// "-".
        /// </summary>
        public string PorcentajeFormat => evi_porcentaje.HasValue ? $"{evi_porcentaje:0.##}%" : "-";
        public string EstiloAprobacion { get; set; }
    }
}

/*
 * Holds three independent boolean flags about a student's status; it has no behaviour.
 */
namespace DRAROLIO.Jack.Mobile
{
    public class EstadoEstudiante
    {
        public bool EncuestasPendientes { get; set; }
        public bool EnMora { get; set; }
        public bool ActualizacionInformacionPendiente { get; set; }
    }
}

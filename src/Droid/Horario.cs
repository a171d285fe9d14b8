namespace DRAROLIO.Jack.Mobile.Droid
{
    /// <summary>
    /// One class session of a group, taken from a session column of the group's "Asistencia"
    /// table: the column Id is the session and its header title is what the session picker shows.
    /// </summary>
    public class Horario
    {
        public int hor_consecutivoP { get; set; }
        public int hor_plaaca_consecutivo { get; set; }
        public string hor_descripcion { get; set; }
    }
}

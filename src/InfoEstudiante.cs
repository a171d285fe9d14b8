namespace DRAROLIO.Jack.Mobile
{
    /// <summary>
    /// One student of a group as the grade screens read it: the enrolment, its state ('3' =
    /// cancelled), the subject grade, and the name, gender and photo for the student picker.
    /// </summary>
    public class InfoEstudiante
    {
        public int matpla_consecutivoP { get; set; }
        public string per_nombre_completo { get; set; }
        public char? per_genero { get; set; }
        public string UrlFoto { get; set; }
        public char matpla_estado { get; set; }
        public float? Nota_asignatura { get; set; }
    }
}

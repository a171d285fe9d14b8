/*
 * Holds one student entry for display: a number, a text and an image string, with an optional
 * resource id and an optional gender char. The constructor stores nombre in texto and imagen in
 * icono.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Newtonsoft.Json;

namespace DRAROLIO.Jack.Mobile.Droid
{
    public class DataEstudiantes
    {
        public char? genero { get; set; }
        public int numero { get; set; }
        public string icono { get; set; }
        public int? resource { get; set; }
        public string texto { get; set; }
        public DataEstudiantes(int numero, string nombre, string imagen, int? resource = null, char? genero = null)
        {
            this.numero = numero;
            this.texto = nombre;
            this.icono = imagen;
            this.resource = resource;
            this.genero = genero;
        }
    }
}

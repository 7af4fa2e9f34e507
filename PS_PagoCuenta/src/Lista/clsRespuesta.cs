/*
 * Internal reply that holds a code and a message as strings, built empty or copied from a JSON
 * string when that string is not empty.
 */
namespace PS_PagoCuenta.Lista
{
    class clsRespuesta
    {
        public clsRespuesta()
        {

        }
        public clsRespuesta(string json)
        {
            if (json != "")
            {
                var Datos = Newtonsoft.Json.JsonConvert.DeserializeObject<clsRespuesta>(json);
                codigo = Datos.codigo;
                mensaje = Datos.mensaje;
            }
        }
        public string codigo { get; set; }

        public string mensaje { get; set; }
    }
}

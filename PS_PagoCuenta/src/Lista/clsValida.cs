/*
 * Pairs an internal password request with its reply, which carries an integer code, a user code
 * and a message. Both fill themselves from a non-empty JSON string by copying a parsed temporary
 * instance.
 */
namespace PS_PagoCuenta.Lista
{
    class clsValida
    {
        public clsValida()
        {

        }
        public clsValida(string json)
        {
            if (json != "")
            {
                var Datos = Newtonsoft.Json.JsonConvert.DeserializeObject<clsValida>(json);
                Password = Datos.Password;
            }
        }
        public string Password { get; set; }
    }
    class clsValidaRespuesta
    {
        public clsValidaRespuesta()
        {

        }
        public clsValidaRespuesta(string json)
        {
            if (json != "")
            {
                var Datos = Newtonsoft.Json.JsonConvert.DeserializeObject<clsValidaRespuesta>(json);
                codigo = Datos.codigo;
                cod_usu = Datos.cod_usu;
                mensaje = Datos.mensaje;
            }
        }
        /// <summary>
        /// codigo is an int here, whereas clsRespuesta keeps codigo as a string.
        /// </summary>
        public int codigo { get; set; }
        public string cod_usu { get; set; }
        public string mensaje { get; set; }
    }
}

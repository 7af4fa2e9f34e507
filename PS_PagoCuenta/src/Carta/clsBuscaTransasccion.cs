/*
 * Holds a terminal number and a transaction number, set directly or copied from a JSON string by
 * the second constructor.
 */
namespace PS_PagoCuenta.Carta
{
    public class clsBuscaTransasccion
    {
        public clsBuscaTransasccion()
        {

        }
        public clsBuscaTransasccion(string json)
        {
            if (json != "")
            {
                // Newtonsoft builds the temporary instance through the public parameterless
                // constructor, so this constructor is not re-entered; the two values are then
                // copied onto this object.
                var Datos = Newtonsoft.Json.JsonConvert.DeserializeObject<clsBuscaTransasccion>(json);
                NUM_TERMINAL = Datos.NUM_TERMINAL;
                NUM_TRANSAC = Datos.NUM_TRANSAC;
            }
        }
        public string NUM_TERMINAL { get; set; }
        public string NUM_TRANSAC { get; set; }
    }
}

/*
 * Holds a table id and a list of article lines, each identified by article code, line number and
 * order number as strings. Both internal classes can parse a non-empty JSON string into a
 * temporary instance and copy its members.
 */
using System.Collections.Generic;
using PS_PagoCuenta.Comandas;

namespace PS_PagoCuenta.Lista
{
    class clsSeparaCuenta
    {
        public clsSeparaCuenta()
        {

        }
        public clsSeparaCuenta(string json)
        {
            if (json != "")
            {
                var Datos = Newtonsoft.Json.JsonConvert.DeserializeObject<clsSeparaCuenta>(json);
                idMesa = Datos.idMesa;
                // The nested ListasArt items are created in the same deserialization pass through
                // their parameterless constructor, so their JSON constructor is not used here.
                ListasArt = Datos.ListasArt;

            }
        }
        public string idMesa { get; set; }
        public List<clsSeparaCuentaListasArt> ListasArt { get; set; }
    }
    class clsSeparaCuentaListasArt
    {
        public clsSeparaCuentaListasArt()
        {

        }
        public clsSeparaCuentaListasArt(string json)
        {
            if (json != "")
            {
                var Datos = Newtonsoft.Json.JsonConvert.DeserializeObject<clsSeparaCuentaListasArt>(json);
                cod_art = Datos.cod_art;
                num_ren = Datos.num_ren;
                num_com = Datos.num_com;
            }
        }
        public string cod_art { get; set; }
        public string num_ren { get; set; }
        public string num_com { get; set; }
    }
}

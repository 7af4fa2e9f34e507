/*
 * Defines JSON shapes that carry the codes numCaj, venCaj, almacen, materiaPrima and mesa, a
 * decimal total, a list of clsLista accounts and the payment entries. clsEnvioNV also carries
 * sFolConVta, sFolGrlVta and the article lists. clsEnvio is an internal variant without them. Each
 * class can be built empty or from a JSON string, which is parsed into a temporary instance and
 * then copied member by member.
 */
using System.Collections.Generic;

namespace PS_PagoCuenta
{
    public class clsEnvioNV
    {
        public clsEnvioNV()
        {

        }
        public clsEnvioNV(string json)
        {
            // Only the exact empty string skips parsing. In that case every member keeps its
            // default: null for strings and lists and 0 for total.
            if (json != "")
            {
                // The lists are assigned by reference from the temporary instance, not copied
                // element by element.
                var Datos = Newtonsoft.Json.JsonConvert.DeserializeObject<clsEnvioNV>(json);
                mesa = Datos.mesa;
                almacen = Datos.almacen;
                materiaPrima = Datos.materiaPrima;
                numCaj = Datos.numCaj;
                venCaj = Datos.venCaj;
                cuentas = Datos.cuentas;
                formasPago = Datos.formasPago;
                total = Datos.total;
                sFolConVta = Datos.sFolConVta;
                sFolGrlVta = Datos.sFolGrlVta;
                Listas = Datos.Listas;
            }
        }
        public string numCaj { get; set; }
        public string venCaj { get; set; }
        public string almacen { get; set; }
        public string materiaPrima { get; set; }
        public string sFolConVta { get; set; }
        public string sFolGrlVta { get; set; }
        public string mesa { get; set; }
        public decimal total { get; set; }
        public List<clsLista> cuentas { get; set; }
        public List<Comandas.clsFormas> formasPago { get; set; }
        public List<Comandas.ListaComandaArticulos> Listas { get; set; }
    }
    /// <summary>
    /// It has no access modifier, so it is internal to the assembly, unlike clsEnvioNV and
    /// clsLista.
    /// </summary>
    class clsEnvio
    {
        public clsEnvio()
        {

        }
        public clsEnvio(string json)
        {
            if (json != "")
            {
                var Datos = Newtonsoft.Json.JsonConvert.DeserializeObject<clsEnvio>(json);
                mesa = Datos.mesa;
                almacen = Datos.almacen;
                materiaPrima = Datos.materiaPrima;
                numCaj = Datos.numCaj;
                venCaj = Datos.venCaj;
                cuentas = Datos.cuentas;
                total = Datos.total;
                formasPago = Datos.formasPago;
            }
        }
        public string numCaj { get; set; }
        public string venCaj { get; set; }
        public string almacen { get; set; }
        public string materiaPrima { get; set; }
        public string mesa { get; set; }
        public decimal total { get; set; }
        public List<clsLista> cuentas { get; set; }
        public List<Comandas.clsFormas> formasPago { get; set; }
    }
    /// <summary>
    /// Wraps one account number. For example, the JSON {"cuenta":2} gives cuenta 2, while an empty
    /// string leaves it at 0.
    /// </summary>
    public class clsLista
    {
        public clsLista()
        {

        }
        public clsLista(string json)
        {
            if (json != "")
            {
                var Datos = Newtonsoft.Json.JsonConvert.DeserializeObject<clsLista>(json);
                cuenta = Datos.cuenta;
            }
        }
        public int cuenta { get; set; }
    }
}

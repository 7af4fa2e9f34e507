/*
 * Models a JSON reply carrying a code, a message, company data and several settings. Each class
 * can be built empty or from a JSON string. The string constructor deserializes a temporary
 * instance with Newtonsoft.Json and copies its properties onto itself, while an empty string
 * leaves every property at its default. clsEmpresa sits inside the reply as DatosEmpresa and is
 * filled by the same deserialization.
 */
using Newtonsoft.Json;

namespace PS_PagoCuenta.Lista
{
    /// <summary>
    /// Validation reply from the server; the string constructor copies the deserialized fields.
    /// </summary>
    class clsRespuestaValida
    {
        /// <summary>
        /// Newtonsoft.Json uses this public parameterless constructor when deserializing, so the
        /// temporary instance is created without re-entering the string constructor.
        /// </summary>
        public clsRespuestaValida() { }
        public clsRespuestaValida(string json)
        {
            if (json != "")
            {
                // JSON keys match property names case-insensitively by default. Keys missing from
                // the JSON leave the matching property null, or 0 for Existencia and
                // MostrarPrecio.
                var objRespuesta = JsonConvert.DeserializeObject<clsRespuestaValida>(json);
                this.Mensaje = objRespuesta.Mensaje;
                this.Codigo = objRespuesta.Codigo;
                // Takes over the reference to the nested company object the deserializer already
                // built; clsEmpresa's own string constructor is not involved.
                this.DatosEmpresa = objRespuesta.DatosEmpresa;
                this.Existencia = objRespuesta.Existencia;
                this.MostrarPrecio = objRespuesta.MostrarPrecio;
                this.Terminal = objRespuesta.Terminal;
                this.CargoXEntrega = objRespuesta.CargoXEntrega;
                this.almacenExistencia = objRespuesta.almacenExistencia;
                this.almacenGeneral = objRespuesta.almacenGeneral;
                this.pagoParaEntrega = objRespuesta.pagoParaEntrega;
                this.pagoParaRecoger = objRespuesta.pagoParaRecoger;
                this.pagoEnMesa = objRespuesta.pagoEnMesa;
            }
        }

        public string Codigo { get; set; }
        public string Mensaje { get; set; }
        public clsEmpresa DatosEmpresa { get; set; }
        public int Existencia { get; set; }
        public int MostrarPrecio { get; set; }
        public string Terminal { get; set; }
        public string CargoXEntrega { get; set; }
        public string almacenExistencia { get; set; }
        public string almacenGeneral { get; set; }
        public string pagoParaEntrega { get; set; }
        public string pagoParaRecoger { get; set; }
        public string pagoEnMesa { get; set; }


    }

    class clsEmpresa
    {
        public clsEmpresa() { }
        public clsEmpresa(string json)
        {
            if (json != "")
            {
                var objRespuesta = JsonConvert.DeserializeObject<clsEmpresa>(json);
                this.Nombre = objRespuesta.Nombre;
                this.Domicilio = objRespuesta.Domicilio;
                this.Colonia = objRespuesta.Colonia;
                this.Numero = objRespuesta.Numero;
                this.NumeroInt = objRespuesta.NumeroInt;
                this.CP = objRespuesta.CP;
                this.RFC = objRespuesta.RFC;
            }
        }

        public string Nombre { get; set; }
        public string Domicilio { get; set; }
        public string Colonia { get; set; }
        public string Numero { get; set; }
        public string NumeroInt { get; set; }
        public string CP { get; set; }
        public string RFC { get; set; }
    }
}

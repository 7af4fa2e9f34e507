// Stand-in for the client of the maker's central service (licence check and card transactions),
// which can't be had here. The licence check always refuses, and no terminal has transactions.
namespace PS_PagoCuenta.PSServicio
{
    public class PSServiciosClient
    {
        /// <summary>Always answers that the application has no valid licence.</summary>
        public string ValidaAppTest(string xmlSolicitud)
        {
            return "<DATOS><Valida Id=\"1\" Estatus=\"0\" Vigencia=\"\" /></DATOS>";
        }

        /// <summary>Answers that the terminal has no such transaction.</summary>
        public string BuscaPeticion(string terminal, string transaccion)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(new
            {
                Codigo = "1",
                Mensaje = "La terminal " + terminal + " no tiene la transacción " + transaccion + "."
            });
        }
    }
}

/*
 * Declares the WCF service contract exposed to clients, with every member marked
 * OperationContract. Apart from the accion argument of mandaImprimir, parameters are plain strings
 * and ints, and every other operation returns a string. Structured data therefore travels as
 * serialized text, as in the operations taking json or jsonSolicitud.
 */
using PS_ControlPrecios;
using System.ServiceModel;

namespace PS_PagoCuenta
{
    [ServiceContract]
    public interface IPago
    {
        [OperationContract]
        string Validar();

        /// <summary>
        /// This is the only operation that returns nothing. Its accion parameter uses the type
        /// Service1.funcionImprime, so that type must be serializable by WCF for clients to call
        /// it.
        /// </summary>
        [OperationContract]
        void mandaImprimir(string mensaje, Service1.funcionImprime accion);
        [OperationContract]
        string OrdenComanda(string jsonSolicitud);
        [OperationContract]
        string PrecioArt(string idArticulo);
        [OperationContract]
        string TomarMesa(string idMesa, int Cuentas);
        [OperationContract]
        string Almacenes(int TipoAlmacen);
        [OperationContract]
        string Cajas(string COD_CAJ);
        [OperationContract]
        string Notas(string codigo);
        [OperationContract]
        string CajasCerrar(string idCaja);
        [OperationContract]
        string ListaCuentas(string idMesa);
        [OperationContract]
        string CajasEntrar(string idCaja);
        /// <summary>
        /// LoginComandera and LoginComanderaCaja each take a single JSON request string. Login
        /// takes the user and password as separate parameters.
        /// </summary>
        [OperationContract]
        string LoginComandera(string jsonSolicitud);
        [OperationContract]
        string LoginComanderaCaja(string jsonSolicitud);
        [OperationContract]
        string Login(string usuario, string password);
        [OperationContract]
        string AreasYMesas();
        [OperationContract]
        string Total(string idMesa);
        [OperationContract]
        string TotalCuenta(string idMesa);
        [OperationContract]
        string ListaCartas();
        [OperationContract]
        string ObtenerCartas();
        [OperationContract]
        string ObtenerGrupos(string idCarta);
        [OperationContract]
        string EstructuraModificadores(string idReceta);
        [OperationContract]
        string BuscaTransaccion(string json);
        [OperationContract]
        string FormasPago();
        [OperationContract]
        string SeparaCuenta(string Json);
        [OperationContract]
        string GuardaNotaDeVenta(string json);
        [OperationContract]
        string OrdenComandaNV(string jsonSolicitud);
        [OperationContract]
        string ValidaAutoriz(string json);

        [OperationContract]
        string ConsultaMesa(string idMesa);

        [OperationContract]
        string MesaEnUso(string idMesa, int uso);

    }
}

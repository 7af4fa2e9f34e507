/*
 * Declares the WCF service contract. Every member is an OperationContract, every one except
 * mandaImprimir returns a string, and several take their request as a single JSON string. The
 * operations cover validation, printing, tables and accounts, warehouses, registers, logins, menus
 * and modifiers, plus a region of order and customer operations.
 */
namespace PS_PagoCuenta
{
    using System.ServiceModel;

    [ServiceContract]
    public interface IPedidosRestPS
    {
       

        [OperationContract]
        string Validar();

        /// <summary>
        /// This is the only operation with no result. IsOneWay is not set, so the call is still
        /// request-reply and a client call returns only after the service finishes.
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
        string Cajas();


        [OperationContract]
        string Notas(string codigo);

        [OperationContract]
        string CajasCerrar(string idCaja);

        [OperationContract]
        string ListaCuentas(string idMesa);

        [OperationContract]
        string CajasEntrar(string idCaja);

        /// <summary>
        /// LoginComandera takes a JSON request, while Login takes the user and password as separate
        /// strings.
        /// </summary>
        [OperationContract]
        string LoginComandera(string jsonSolicitud);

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

        #region ***************Pedidos By**************


        /// <summary>
        /// Operations in this region take a single json string, except BuscaMesa and
        /// ConsultaReferencia, which take a plain idMesa or FOL_PED string.
        /// </summary>
        [OperationContract]
        string BuscaCliente(string json);

        [OperationContract]
        string GuardaCliente(string json);

        [OperationContract]
        string ConsultaPedidos(string json);

        [OperationContract]
        string BuscaTransaccion(string json);

        [OperationContract]
        string GeneraPedido(string json);

        [OperationContract]
        string BuscaMesa(string idMesa);

        [OperationContract]
        string ActualizaReferencia(string json);

        [OperationContract]
        string CancelaPedido(string json);

        [OperationContract]
        string ConsultaPedidosRepartidor(string json);

        [OperationContract]
        string LoginRepartidor(string json);

        [OperationContract]
        string ConsultaReferencia(string FOL_PED);

        [OperationContract]
        string ActualizaEstatus(string json);

        #endregion
    }
}

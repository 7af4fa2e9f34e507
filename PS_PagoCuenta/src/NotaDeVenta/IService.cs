using System.Data;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace PS_PagoCuenta.NotaDeVenta
{
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(ConfigurationName = "NotaDeVenta.IService")]
    public interface IService
    {
        [OperationContract(Action = "http://tempuri.org/IService/GenerarCodigoQR", ReplyAction = "http://tempuri.org/IService/GenerarCodigoQRResponse")]
        byte[] GenerarCodigoQR(string strQRCodeInfo);

        [OperationContract(Action = "http://tempuri.org/IService/GenerarCodigoQR", ReplyAction = "http://tempuri.org/IService/GenerarCodigoQRResponse")]
        System.Threading.Tasks.Task<byte[]> GenerarCodigoQRAsync(string strQRCodeInfo);

        [OperationContract(Action = "http://tempuri.org/IService/ValidaConexion", ReplyAction = "http://tempuri.org/IService/ValidaConexionResponse")]
        int ValidaConexion();

        [OperationContract(Action = "http://tempuri.org/IService/ValidaConexion", ReplyAction = "http://tempuri.org/IService/ValidaConexionResponse")]
        System.Threading.Tasks.Task<int> ValidaConexionAsync();

        [OperationContract(Action = "http://tempuri.org/IService/GeneraNotaVenta", ReplyAction = "http://tempuri.org/IService/GeneraNotaVentaResponse")]
        string GeneraNotaVenta(string xml, string tipoBD, string conexionBD);

        [OperationContract(Action = "http://tempuri.org/IService/GeneraNotaVenta", ReplyAction = "http://tempuri.org/IService/GeneraNotaVentaResponse")]
        System.Threading.Tasks.Task<string> GeneraNotaVentaAsync(string xml, string tipoBD, string conexionBD);

        [OperationContract(Action = "http://tempuri.org/IService/GeneraNotaVentaFF", ReplyAction = "http://tempuri.org/IService/GeneraNotaVentaFFResponse")]
        string GeneraNotaVentaFF(string xml, DataTable dtArt, string tipoBD, string conexionBD);

        [OperationContract(Action = "http://tempuri.org/IService/GeneraNotaVentaFF", ReplyAction = "http://tempuri.org/IService/GeneraNotaVentaFFResponse")]
        System.Threading.Tasks.Task<string> GeneraNotaVentaFFAsync(string xml, DataTable dtArt, string tipoBD, string conexionBD);

        [OperationContract(Action = "http://tempuri.org/IService/GeneraPagoNotaDeVenta", ReplyAction = "http://tempuri.org/IService/GeneraPagoNotaDeVentaResponse")]
        string GeneraPagoNotaDeVenta(string xml, string tipoBD, string conexionBD, string folio);

        [OperationContract(Action = "http://tempuri.org/IService/GeneraPagoNotaDeVenta", ReplyAction = "http://tempuri.org/IService/GeneraPagoNotaDeVentaResponse")]
        System.Threading.Tasks.Task<string> GeneraPagoNotaDeVentaAsync(string xml, string tipoBD, string conexionBD, string folio);

        [OperationContract(Action = "http://tempuri.org/IService/FolioReferencia", ReplyAction = "http://tempuri.org/IService/FolioReferenciaResponse")]
        string FolioReferencia(string tipoBD, string conexionBD);

        [OperationContract(Action = "http://tempuri.org/IService/FolioReferencia", ReplyAction = "http://tempuri.org/IService/FolioReferenciaResponse")]
        System.Threading.Tasks.Task<string> FolioReferenciaAsync(string tipoBD, string conexionBD);

        [OperationContract(Action = "http://tempuri.org/IService/GeneraNotaVentaFFNV", ReplyAction = "http://tempuri.org/IService/GeneraNotaVentaFFNVResponse")]
        string GeneraNotaVentaFFNV(string xml, DataTable dtArt, string tipoBD, string conexionBD);

        [OperationContract(Action = "http://tempuri.org/IService/GeneraNotaVentaFFNV", ReplyAction = "http://tempuri.org/IService/GeneraNotaVentaFFNVResponse")]
        System.Threading.Tasks.Task<string> GeneraNotaVentaFFNVAsync(string xml, DataTable dtArt, string tipoBD, string conexionBD);
    }
}

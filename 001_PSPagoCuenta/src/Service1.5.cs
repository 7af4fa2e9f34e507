using System.Windows.Forms;


using PSConexion;

using System.Net.Sockets;

using System.ServiceModel.Activation;
using System.ServiceModel;
using MySql.Data.MySqlClient;


using PS_PagoCuenta.Class;
using Objetos;

namespace PS_PagoCuenta
{
    public partial class Service1 : IPedidosRestPS
    {
        /// <summary>
        /// Receipt-printing operations; the explicit values 0 to 8 are fixed, so renumbering or
        /// reordering changes any stored or transmitted operation code.
        /// </summary>
        public enum funcionImprime
        {
            LineasGuion = 0,
            LineasAsterisco = 1,
            LineasIgual = 2,
            /// <summary>
            /// Separator line drawn around the totals.
            /// </summary>
            LineasTotales = 3,
            TextoIzquierda = 4,
            TextoDerecha = 5,
            TextoCentro = 6,
            /// <summary>
            /// Text aligned to both edges of the line.
            /// </summary>
            TextoExtremos = 7,
            CortaTicket = 8
        }
    }      
}

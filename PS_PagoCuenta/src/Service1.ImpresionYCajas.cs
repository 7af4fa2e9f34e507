/*
 * Handles thermal ticket printing, article price lookup, register occupancy and per-area kitchen
 * order printing. mandaImprimir builds a single ticket across several calls in the shared static
 * ticketEnCurso: the first call opens it, and CortaTicket prints and discards it, so each ticket
 * must end with that action. PrecioArt and UsoCaja return JSON where a status of "0" means success
 * and "1" means failure with a message. tablaParaImprimir takes the rows in listaComanda, groups
 * them by print area and prints one separate ticket for each area that has a printer row.
 */
using System.Windows.Forms;


using PS_Conexiones;

using System.Net.Sockets;

using System.ServiceModel.Activation;
using System.ServiceModel;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Drawing;
using DaldaDor;
using Newtonsoft.Json;
using PS_ControlPrecios;
using PS_PagoCuenta.Caja;
using PS_PagoCuenta.Comandas;



namespace PS_PagoCuenta
{
    public partial class Service1 : IPedidosRestPS
    {
        /// <summary>
        /// Each value selects one TicketPrinter call in mandaImprimir; the message is used only by
        /// the Texto values (4 to 7) and ignored by the rest.
        /// </summary>
        public enum funcionImprime
        {
            LineasGuion = 0,
            LineasAsterisco = 1,
            LineasIgual = 2,
            LineasTotales = 3,
            TextoIzquierda = 4,
            TextoDerecha = 5,
            TextoCentro = 6,
            TextoExtremos = 7,
            CortaTicket = 8
        }

        /// <summary>
        /// Imagen predeterminada en Base64; imagenArt la llena desde el archivo del ajuste "ruta".
        /// </summary>
        private string imgPredeterminada = "";

        /// <summary>
        /// Ticket que se arma en la impresora de la caja (ajuste "impresora") hasta CortaTicket. WCF crea
        /// un Service1 por llamada, por eso el ticket en curso es estático.
        /// </summary>
        private static TicketPrinter ticketEnCurso;

        public void mandaImprimir(string mensaje, funcionImprime accion)
        {
            // The printer from the "impresora" setting is opened only when no ticket is in
            // progress, so the first piece of each ticket starts it.
            if (ticketEnCurso == null)
            {
                ticketEnCurso = new TicketPrinter();
                ticketEnCurso.Inicia(ConfigurationSettings.AppSettings["impresora"].ToString(), 0);
            }
            switch (accion)
            {
                case funcionImprime.LineasGuion:
                    ticketEnCurso.LineasGuion();
                    break;
                case funcionImprime.LineasAsterisco:
                    ticketEnCurso.LineasAsterisco();
                    break;
                case funcionImprime.LineasIgual:
                    ticketEnCurso.LineasIgual();
                    break;
                case funcionImprime.LineasTotales:
                    ticketEnCurso.LineasTotales();
                    break;
                case funcionImprime.TextoIzquierda:
                    ticketEnCurso.TextoIzquierda(mensaje);
                    break;
                case funcionImprime.TextoDerecha:
                    ticketEnCurso.TextoDerecha(mensaje);
                    break;
                case funcionImprime.TextoCentro:
                    ticketEnCurso.TextoCentro(mensaje);
                    break;
                case funcionImprime.TextoExtremos:
                    // For example, "Total|125.00" prints "Total" on the left and "125.00" on the
                    // right; without a pipe the right side is empty, and anything after a second
                    // pipe is dropped.
                    string[] textos = mensaje.Split('|');
                    ticketEnCurso.TextoExtremos(textos[0], textos.Length > 1 ? textos[1] : "");
                    break;
                case funcionImprime.CortaTicket:
                    ticketEnCurso.CortaTicket();
                    ticketEnCurso.PrintToThermal();
                    // Clearing the field makes the next call open a fresh ticket instead of
                    // appending to the printed one.
                    ticketEnCurso = null;
                    break;
            }
        }

        public string PrecioArt(string idArticulo)
        {
            clsBaseDatos objBD = new clsBaseDatos();
            string mensaje = "";
            DevuelvePrecios objPrecios = new DevuelvePrecios();
            total objRespuesta = new total();
            // On success the reply carries the tax-inclusive price as text; on failure it sends
            // code "1", totals "0.00" and the message the price library filled in.
            if (objPrecios.DevuelvePrecio(clsBaseDatos.cxnBD, ref mensaje, idArticulo, 1, "", 1, 0, false, true))
            {
                objRespuesta.codigo = "0";
                objRespuesta.totales = objPrecios.PrecioConImpuestos.ToString();
                objRespuesta.mensaje = "";
            }
            else
            {
                objRespuesta.codigo = "1";
                objRespuesta.totales = "0.00";
                objRespuesta.mensaje = mensaje;
            }
            return JsonConvert.SerializeObject(objRespuesta);
        }

        public string CajasEntrar(string idCaja)
        {
            return UsoCaja(idCaja, 1);
        }

        public string CajasCerrar(string idCaja)
        {
            return UsoCaja(idCaja, 0);
        }

        /// <summary>
        /// Ocupa (1) o libera (0) una caja de venta (VEN_CAJ = 4); una caja en uso no se puede ocupar.
        /// </summary>
        private string UsoCaja(string idCaja, int uso)
        {
            clsBaseDatos objBD = new clsBaseDatos();
            clsCajaES clsCajaES = new clsCajaES();
            // Only registers with VEN_CAJ = 4 are looked up, so a code from any other register
            // kind is answered as not existing.
            DataTable dtCaja = Conexiones.DevuelveDataTable(clsBaseDatos.cxnBD, "SELECT USO_CAJ FROM tblCajas WHERE VEN_CAJ = 4 AND COD_CAJ = @caja;", new MySqlParameter("@caja", idCaja));
            // Only entering (uso 1) requires USO_CAJ to be "0"; closing skips that check and
            // writes 0 even when the register is already free.
            if (dtCaja.Rows.Count == 0)
            {
                clsCajaES.Estatus = "1";
                clsCajaES.Mensaje = "No existe la caja.";
            }
            else if (uso == 1 && dtCaja.Rows[0]["USO_CAJ"].ToString() != "0")
            {
                clsCajaES.Estatus = "1";
                clsCajaES.Mensaje = "Caja en uso.";
            }
            else
            {
                objBD.ejecuta("UPDATE tblCajas SET USO_CAJ = @uso WHERE VEN_CAJ = 4 AND COD_CAJ = @caja;", new Dictionary<string, object> { { "@uso", uso }, { "@caja", idCaja } });
                clsCajaES.Estatus = "0";
                clsCajaES.Mensaje = "";
            }
            return JsonConvert.SerializeObject(clsCajaES);
        }

        /// <summary>
        /// Las contraseñas de tblUsuarios.PASS1_USU se guardan en Base64.
        /// </summary>
        public string Base64Decode(string base64EncodedData)
        {
            // Convert.FromBase64String throws FormatException on text that is not valid Base64,
            // and that exception is not caught here.
            return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(base64EncodedData));
        }

        private byte[] ConvierteImagenABytes(Image imagen)
        {
            // ImageConverter turns the Image into a byte array holding the encoded image data.
            return (byte[])new ImageConverter().ConvertTo(imagen, typeof(byte[]));
        }

        /// <summary>
        /// Imprime la comanda recién guardada (listaComanda) una vez por área de impresión, en la
        /// impresora del área (tblAreasImpresion).
        /// </summary>
        private void tablaParaImprimir(string jsonSolicitud, string comanda, string vendedor)
        {
            // The request is read only to take the table number (COD_MESA) for the ticket header.
            clsComandas cmd = JsonConvert.DeserializeObject<clsComandas>(jsonSolicitud);
            // dtImprimir, dtAreaImprimir and rstArregloTemporal are class fields that are rebuilt
            // on every call.
            dtImprimir = new DataTable();
            dtImprimir.Columns.Add("COD_AIMP");
            dtImprimir.Columns.Add("CANT_ART");
            dtImprimir.Columns.Add("DES_ART");
            dtImprimir.Columns.Add("NOTAS");
            foreach (rstArregloTicket renglon in listaComanda)
            {
                dtImprimir.Rows.Add(renglon.COD_AIMP, renglon.CANT_ART, renglon.DES_ART, renglon.NOTAS);
            }
            // ToTable(true, ...) keeps distinct area codes, so rows with areas 1, 2, 1 give two
            // tickets, one for area 1 and one for area 2.
            dtAreaImprimir = dtImprimir.DefaultView.ToTable(true, "COD_AIMP");
            foreach (DataRow drArea in dtAreaImprimir.Rows)
            {
                string area = drArea["COD_AIMP"].ToString();
                DataTable dtImpresora = Conexiones.DevuelveDataTable(clsBaseDatos.cxnBD, "SELECT IMPRESORA FROM tblAreasImpresion WHERE COD_AIM = @area;", new MySqlParameter("@area", area));
                // Areas with no row in tblAreasImpresion are skipped, so their items are not
                // printed anywhere.
                if (dtImpresora.Rows.Count == 0)
                {
                    continue;
                }
                // The filter is rebuilt for each area, so rstArregloTemporal holds only that
                // area's rows, kept in listaComanda order.
                dtImprimir.DefaultView.RowFilter = "COD_AIMP = '" + area + "'";
                rstArregloTemporal = dtImprimir.DefaultView.ToTable();

                TicketPrinter ticket = new TicketPrinter();
                ticket.Inicia(dtImpresora.Rows[0]["IMPRESORA"].ToString(), 0);
                ticket.TextoCentro("COMANDA " + comanda);
                // The time printed is the moment of printing, not a time stored with the order.
                ticket.TextoExtremos("Mesa: " + cmd.COD_MESA, DateTime.Now.ToString("HH:mm"));
                ticket.TextoIzquierda("Mesero: " + vendedor);
                ticket.LineasGuion();
                foreach (DataRow drRenglon in rstArregloTemporal.Rows)
                {
                    ticket.TextoIzquierda(drRenglon["CANT_ART"] + " " + drRenglon["DES_ART"]);
                    // Notes go on their own indented line, and only when the row has some.
                    if (drRenglon["NOTAS"].ToString().Length > 0)
                    {
                        ticket.TextoIzquierda("  " + drRenglon["NOTAS"]);
                    }
                }
                ticket.CortaTicket();
                ticket.PrintToThermal();
            }
        }
    }      
}

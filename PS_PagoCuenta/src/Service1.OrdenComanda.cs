/*
 * Records the articles of a JSON order against a restaurant table and prepares them for printing.
 * For each listed article it loads price and tax data, writes a line to tblRenMesas plus either a
 * tblComandas row or a set of tblModifComanda ingredient rows, and runs that batch right away.
 * Each item whose batch succeeds also adds a ticket line to the shared listaComanda field. If
 * every batch succeeds, the table's comanda counter is advanced and tablaParaImprimir is called
 * while listaComanda still holds this request's lines. The reply is JSON with IdRespuesta "0" for
 * success or "1" for failure.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using PS_ControlPrecios;
using System.Data;
using System.Runtime.Serialization.Json;
using System.Text.RegularExpressions;
using PS_PagoCuenta.Comandas;

namespace PS_PagoCuenta
{
    public partial class Service1 : IPedidosRestPS
    {
        /// <summary>
        /// bRes starts false and is only set by running a batch, so an empty Listas returns
        /// IdRespuesta "1", leaves NUM_COM unchanged and prints nothing.
        /// </summary>
        public string OrdenComanda(string jsonSolicitud)
        {
            // Reset on each call, so the print step only sees lines from this request, and only
            // for items whose batch succeeded.
            listaComanda = new List<rstArregloTicket>();
            clsComandas cmd = new clsComandas();
            cmd = JsonConvert.DeserializeObject<clsComandas>(jsonSolicitud);

            DevuelvePrecios dp = new DevuelvePrecios();
            clsBaseDatos oBd = new clsBaseDatos();
            bool bRes = false;
            string sMsg = "";
            string mensajePrecio = "";
            string sSql;
            string SComandas = "";
            string qry;
            string COD_AIM = "0";
            string cantidad;
            string NumCta;
            // Looked up once per request and stored in every row and ticket line as the seller.
            string VENDEDOR = oBd.stringValor(" SELECT COD_VEN FROM tblvendedores WHERE COD_USU='" + EscaparSql(cmd.COD_USU) + "'");
            // Increases only after a successful item, so the items get consecutive line numbers 1,
            // 2, 3 in both the tables and the ticket lines.
            int renglon = 1;
            // All items in the request share this comanda number. It is put into the SQL without
            // quotes and later passed to Convert.ToInt32, so it must be numeric.
            string comanda = oBd.stringValor("SELECT NUM_COM FROM tblMesas WHERE COD_MESA='" + EscaparSql(cmd.COD_MESA) + "'");

            int prod = 1;
            int orden = 0;
            string ord;
            string nota;
            decimal precio;
            precio = 0;


            foreach (var item in cmd.Listas)
            {

                // Fills dp's properties (unit, prices with and without tax, tax percentages,
                // discount, tax amount) for the current article. dp is reused, so each read below
                // reflects this item only.
                dp.DevuelvePrecio(clsBaseDatos.cxnBD, ref mensajePrecio, item.COD_ART, 1, "", 1, 0, false, true);
                // A quantity of 0 is stored as 1; for example, CAN_PRO 3 gives "3".
                cantidad = item.CAN_PRO == 0 ? "1" : item.CAN_PRO.ToString();
                // The stored line price comes from the request, not from dp, so IMPORTE is request
                // price times quantity: 2 × 45.50 = 91.00.
                precio = Convert.ToDecimal(item.PRE_ART.ToString());
                // An account number of "0" is moved to account "1".
                NumCta = item.NUM_CTA == "0" ? "1" : item.NUM_CTA;
                COD_AIM = oBd.stringValor("SELECT COD_AIM FROM tblCatArticulos WHERE COD1_ART = '" + EscaparSql(item.COD_ART) + "'");
                oBd.stringValor("SELECT ORD_COM + 1 FROM tblComandas WHERE COD_AIM = " + COD_AIM + ";");
                // The next kitchen order for this preparation area is the current maximum plus
                // one. A maximum of 7 gives prod 8; an empty result becomes "1" and gives prod 2.
                ord = oBd.stringValor("SELECT MAX(ORD_COM) AS MAXORDEN FROM tblComandas WHERE COD_AIM=" + COD_AIM + ";");
                if (ord.Length == 0) ord = "1";
                orden = Convert.ToInt32(ord);
                prod = 1 + orden;
                // Bare LF line breaks become CRLF and existing CRLF pairs stay as they are, so
                // "a\nb\r\n" becomes "a\r\nb\r\n".
                nota = Regex.Replace(item.NOTA, @"(?<!\r)\n", "\r\n");
                sSql = "INSERT INTO tblRenMesas (COD_MESA, DES_PRO, CAN_PRO, PRE_IVA, COD_UND, IMPORTE, PRE_PRO, TOT_IMP1, TOT_IMP2, VENDEDOR, COD_ALM, DESC_PRO, CANCELADO, COD1_ART, DES_ADI, NUM_REN, NUM_COM, COD_AIM, NOTA_COM, CLI_COM, IMPTO_IMP, MES_ADJ, NUM_CTA, ALM_MP, FECHA_COM, HORA_COM, PROMO_CANT1, PROMO_CANT2, TOT_IMP0) values ('"
                    + EscaparSql(cmd.COD_MESA) + "', '" + EscaparSql(item.DES_PRO) + "', " + cantidad + ", " + precio + ", '" + dp.UnidadActual + "',  " + Convert.ToDecimal(cantidad) * precio + ", " + dp.PrecioSinImpuestos + ", " + dp.PorcentajeImpuesto1 + ", " + dp.PorcentajeImpuesto2 + ", '" + VENDEDOR + "', '" + EscaparSql(cmd.COD_ALM) + "', " + dp.DescuentoAplicadoAlPrecio + ", 0, '" + EscaparSql(item.COD_ART) + "', 0, " + renglon + ",  " + comanda + ", " + COD_AIM + ", '" + EscaparSql(nota) + "', 'PUBLIC', " + dp.ImpuestoEnImporte + ", '" + EscaparSql(cmd.MES_ADJUNTA) + "', '" + EscaparSql(NumCta) + "', '" + EscaparSql(cmd.ALM_MP) + "', '" + DateTime.Now.ToString("yyyyMMdd") + "', '" + DateTime.Now.ToString("HH:mm:ss") + "', 0, 0, 0); ";

                qry = sSql;
                // An article without modifiers gets a tblComandas row carrying ORD_COM = prod. An
                // article with modifiers gets tblModifComanda rows and no tblComandas row.
                if (item.Modificadores.Count == 0)
                {
                    SComandas = qry
                + " INSERT INTO tblComandas (COD_MESA, FOLIO, CAN_ART, COD1_ART, MOD_ART, NUM_COM, COD_AIM, NOTA_COM, NUM_CTA, PREP_ART, ORD_COM, ORIGEN, NUM_REN, MESA_ADJ, HORA_REG) values ('"
                    + EscaparSql(cmd.COD_MESA) + "', '', " + cantidad + ", '" + EscaparSql(item.COD_ART) + "', 0, " + comanda + ", " + COD_AIM + ", '" + EscaparSql(nota) + "', '" + EscaparSql(NumCta) + "',0, " + prod + ", 1, " + renglon + ", '" + EscaparSql(cmd.MES_ADJUNTA) + "','" + DateTime.Now.ToString("HH:mm") + "'); ";
                }
                else
                {
                    SComandas = qry;

                    // The first ingredient row lists the article as its own ingredient, with
                    // MODIFICABLE 1 and the line quantity.
                    SComandas = SComandas
                        + "INSERT INTO tblModifComanda (COD_MESA, NUM_COM, NUM_CTA, COD1_ART, INGREDIENTE, MODIFICABLE, CANT_ING, MESA_ADJ, NUM_REN, FOLIO, UND_ING) values ('"
                        + EscaparSql(cmd.COD_MESA) + "', " + comanda + ", '" + EscaparSql(NumCta) + "', '" + EscaparSql(item.COD_ART) + "', '" + EscaparSql(item.COD_ART) + "', 1, " + cantidad + ", '" + EscaparSql(cmd.MES_ADJUNTA) + "', " + renglon + ", '', '" + dp.UnidadActual + "'); ";

                    decimal CantidadActualIng;
                    CantidadActualIng = 0;
                    string sUndIngrediente = "";

                    foreach (var dato in item.Modificadores)
                    {
                        // A nonzero codlista means the modifier was picked from a selectable list.
                        // Its per-unit quantity and unit come from the first matching
                        // tblListasSeleccionables row, so at least one row must exist.
                        if (dato.codlista != 0)
                        {
                            //Consulta  para los items de una lista de intercambiables
                            qry = "SELECT * FROM tblListasSeleccionables WHERE COD_ART = '" + EscaparSql(dato.id) + "'" +
                                "  AND COD_LISTA=" + dato.codlista + ";";
                            DataTable dat = oBd.datatableBD(qry);
                            // Prefixing "0" turns an empty value into 0 and leaves a number
                            // unchanged: "0" + "2.5" = "02.5", which converts to 2.5.
                            CantidadActualIng = dato.cantidad * Convert.ToDecimal("0" + dat.Rows[0]["CANT_ING"].ToString());
                            qry = "SELECT CAN_ART FROM tblRenPaquetes WHERE COD1_PAQ = '" + EscaparSql(item.COD_ART) + "' AND COD1_ART = '" + EscaparSql(dato.id) + "'; ";
                            sUndIngrediente = dat.Rows[0]["UND_ING"].ToString();
                        }
                        else
                        {
                            qry = "SELECT * FROM tblRenPaquetes WHERE COD1_PAQ = '" + EscaparSql(item.COD_ART) + "' AND COD1_ART = '" + EscaparSql(dato.id) + "'";
                            DataTable ing = oBd.datatableBD(qry);

                            string IngredienteExistente = "";
                            // The modifier is not a direct package component. It is treated as a
                            // substitute, and tblIntercambiables gives the component it replaces,
                            // whose CAN_ART and COD_UND are then used.
                            if (ing.Rows.Count == 0)
                            {
                                IngredienteExistente = oBd.stringValor("SELECT COD_ART FROM tblIntercambiables WHERE " + " COD_PAQ = '" + EscaparSql(item.COD_ART) + "' AND COD_INT = '" + EscaparSql(dato.id) + "'");


                                qry = "SELECT CAN_ART FROM tblRenPaquetes WHERE COD1_PAQ = '" + EscaparSql(item.COD_ART) + "' AND COD1_ART = '" + EscaparSql(IngredienteExistente) + "'; ";

                                CantidadActualIng = dato.cantidad * Convert.ToDecimal("0" + oBd.stringValor(qry));

                                qry = "SELECT COD_UND FROM tblRenPaquetes " +
                                    " WHERE COD1_PAQ = '" + EscaparSql(item.COD_ART) +
                                    "' AND COD1_ART = '" + EscaparSql(IngredienteExistente) + "';";
                                sUndIngrediente = oBd.stringValor(qry);
                            }
                            else
                            {
                                // The modifier is a direct package component, so its own package
                                // quantity and unit apply.
                                CantidadActualIng = dato.cantidad * Convert.ToDecimal("0" + ing.Rows[0]["CAN_ART"].ToString());
                                sUndIngrediente = ing.Rows[0]["COD_UND"].ToString();
                            }

                        }

                        // Scales the ingredient to the line quantity: modifier quantity 2 ×
                        // package quantity 0.5 × 3 articles = 3.
                        CantidadActualIng = CantidadActualIng * Convert.ToDecimal(cantidad);
                        SComandas = SComandas
                            + "INSERT INTO tblModifComanda (COD_MESA, NUM_COM, NUM_CTA, COD1_ART, INGREDIENTE, MODIFICABLE, CANT_ING, MESA_ADJ, NUM_REN, FOLIO, UND_ING) values ('"
                            + EscaparSql(cmd.COD_MESA) + "', " + comanda + ", '" + EscaparSql(NumCta) + "', '" + EscaparSql(item.COD_ART) + "', '" + EscaparSql(dato.id) + "', 0, " + CantidadActualIng + ", '" + EscaparSql(cmd.MES_ADJUNTA) + "', " + renglon + ", '', '" + sUndIngrediente + "'); ";
                    }
                }
                // Each item runs as its own batch. A failure stops the loop, later items are not
                // processed, and the counter update and printing below are skipped.
                bRes = oBd.ejecuta(SComandas);
                if (bRes == false)
                {
                    break;
                }
                else
                {
                    string codImpuesto1 = "0";
                    string codImpuesto2 = "0";
                    bool recModif = false;
                    // Both tax codes stay "0" when the article has no catalog row.
                    DataTable DatosImp = oBd.datatableBD("SELECT COD_IMP,IMP2_ART FROM tblCatArticulos WHERE COD1_ART='" + EscaparSql(item.COD_ART) + "';");
                    if (DatosImp.Rows.Count > 0)
                    {
                        codImpuesto1 = DatosImp.Rows[0]["COD_IMP"].ToString();
                        codImpuesto2 = DatosImp.Rows[0]["IMP2_ART"].ToString();
                    }
                    // A package whose REC_MODIF is anything but "0" puts the article code in
                    // COD1_PAQ of its ticket line. A missing package row leaves it empty.
                    DataTable DatosRecModif = oBd.datatableBD("SELECT REC_MODIF FROM tblEncPaquetes WHERE COD1_PAQ = '" + EscaparSql(item.COD_ART) + "';");
                    if(DatosRecModif.Rows.Count > 0)
                    {
                        if(DatosRecModif.Rows[0]["REC_MODIF"].ToString() == "0")
                        {
                            recModif = false;
                        }
                        else
                        {
                            recModif = true;
                        }
                    }

                        // The ticket amount uses dp's price with tax, not the request price used
                        // for IMPORTE. For example, 2 × 116 gives 232.
                        listaComanda.Add(new rstArregloTicket
                    {
                        COD1_PAQ = recModif ? item.COD_ART.ToString() : "",
                        CANT_ART = cantidad,
                        COD1_ART = item.COD_ART,
                        DES_ART = item.DES_PRO,
                        COD_UNI = dp.UnidadActual,
                        PREC_UNI = dp.PrecioSinImpuestos.ToString(),
                        PCIO_VEN = dp.PrecioConImpuestos.ToString(),
                        POR_DES = dp.DescuentoAplicadoAlPrecio.ToString(),
                        IMPO_REN = (Convert.ToDecimal(cantidad) * dp.PrecioConImpuestos).ToString(),
                        RENGLON = renglon.ToString(),
                        IMPTO_IMP = dp.ImpuestoEnImporte.ToString(),
                        COD_AIMP = COD_AIM,
                        COMANDA = comanda,
                        NOTAS = item.NOTA,
                        VENDEDOR = VENDEDOR,
                        COD_AGR = "0",
                        COD1_IMP = codImpuesto1,
                        COD2_IMP = codImpuesto2
                    });
                    renglon++;
                }
            }

            // Reached with true only when the loop ran and no batch failed, because the first
            // failure breaks out with bRes false.
            if (bRes == true)
            {
                // Advances the table's comanda counter, for example from 15 to 16. Printing still
                // receives the number used for these rows.
                qry = "UPDATE tblMesas SET NUM_COM = " + (Convert.ToInt32(comanda) + 1) + " WHERE COD_MESA = '" + EscaparSql(cmd.COD_MESA) + "'";

                oBd.ejecuta(qry);
                tablaParaImprimir(jsonSolicitud, comanda, VENDEDOR);
            }

            // IdRespuesta is "0" on success and "1" otherwise.
            clsMensaje clsMensaje = new clsMensaje();
            if (bRes)
            {
                clsMensaje.IdRespuesta = "0";
            }
            else
            {
                clsMensaje.IdRespuesta = "1";
            }
            clsMensaje.Mensaje = sMsg;
            return JsonConvert.SerializeObject(clsMensaje, Formatting.Indented);
        }

        /// <summary>
        /// Converts any value to a string and escapes it for use inside single-quoted MySQL
        /// literals in the statements built above.
        /// </summary>
        private static string EscaparSql(object valor)
        {
            return MySqlHelper.EscapeString(Convert.ToString(valor));
        }
    }
}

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
        public string OrdenComanda(string jsonSolicitud)
        {
            listaComanda = new List<rstArregloTicket>();
            clsComandas cmd = new clsComandas();
            cmd = JsonConvert.DeserializeObject<clsComandas>(jsonSolicitud);

            PS_ControlPrecios.DevuelvePrecios dp = new PS_ControlPrecios.DevuelvePrecios();
            clsBaseDatos oBd = new clsBaseDatos();
            bool bRes = false;
            string sMsg = "";
            string sid__ = "";
            string sSql__;
            string SComandas = "";
            string qry;
            string COD_AIM = "0";
            string cantidad__;
            string NumCta;
            string u = Convert.ToString(cmd.COD_USU);
            string VENDEDOR = oBd.stringValor(" SELECT COD_VEN FROM tblvendedores WHERE COD_USU='" + EscaparSql(u) + "'");
            int renglon = 1;
            string comanda = oBd.stringValor("SELECT NUM_COM FROM tblMesas WHERE COD_MESA='" + EscaparSql(cmd.COD_MESA) + "'");

            int prod = 1;
            int orden = 0;
            string ord;
            string not;
            decimal cant2Vender;
            cant2Vender = 0;


            foreach (var item in cmd.Listas)
            {

                dp.DevuelvePrecio(clsBaseDatos.cxnBD, ref sid__, item.COD_ART, 1, "", 1, 0, false, true);
                cantidad__ = item.CAN_PRO == 0 ? "1" : item.CAN_PRO.ToString();
                cant2Vender = Convert.ToDecimal(item.PRE_ART.ToString());
                NumCta = item.NUM_CTA == "0" ? "1" : item.NUM_CTA;
                COD_AIM = oBd.stringValor("SELECT COD_AIM FROM tblCatArticulos WHERE COD1_ART = '" + EscaparSql(item.COD_ART) + "'");
                string prueba = oBd.stringValor("SELECT ORD_COM + 1 FROM tblComandas WHERE COD_AIM = " + COD_AIM + ";");
                ord = oBd.stringValor("SELECT MAX(ORD_COM) AS MAXORDEN FROM tblComandas WHERE COD_AIM=" + COD_AIM + ";");
                if (ord.Length == 0) ord = "1";
                orden = Convert.ToInt32(ord);
                prod = 1 + orden;
                not = System.Text.RegularExpressions.Regex.Replace(item.NOTA, @"(?<!\r)\n", "\r\n");
                sSql__ = "INSERT INTO tblRenMesas (COD_MESA, DES_PRO, CAN_PRO, PRE_IVA, COD_UND, IMPORTE, PRE_PRO, TOT_IMP1, TOT_IMP2, VENDEDOR, COD_ALM, DESC_PRO, CANCELADO, COD1_ART, DES_ADI, NUM_REN, NUM_COM, COD_AIM, NOTA_COM, CLI_COM, IMPTO_IMP, MES_ADJ, NUM_CTA, ALM_MP, FECHA_COM, HORA_COM, PROMO_CANT1, PROMO_CANT2, TOT_IMP0) values ('"
                    + EscaparSql(cmd.COD_MESA) + "', '" + EscaparSql(item.DES_PRO) + "', " + cantidad__ + ", " + cant2Vender + ", '" + dp.UnidadActual + "',  " + Convert.ToDecimal(cantidad__) * cant2Vender + ", " + dp.PrecioSinImpuestos + ", " + dp.PorcentajeImpuesto1 + ", " + dp.PorcentajeImpuesto2 + ", '" + VENDEDOR + "', '" + EscaparSql(cmd.COD_ALM) + "', " + dp.DescuentoAplicadoAlPrecio + ", 0, '" + EscaparSql(item.COD_ART) + "', 0, " + renglon + ",  " + comanda + ", " + COD_AIM + ", '" + EscaparSql(not) + "', 'PUBLIC', " + dp.ImpuestoEnImporte + ", '" + EscaparSql(cmd.MES_ADJUNTA) + "', '" + EscaparSql(NumCta) + "', '" + EscaparSql(cmd.ALM_MP) + "', '" + DateTime.Now.ToString("yyyyMMdd") + "', '" + DateTime.Now.ToString("HH:mm:ss") + "', 0, 0, 0); ";

                qry = sSql__;
                if (item.Modificadores.Count == 0)
                {
                    SComandas = qry
                + " INSERT INTO tblComandas (COD_MESA, FOLIO, CAN_ART, COD1_ART, MOD_ART, NUM_COM, COD_AIM, NOTA_COM, NUM_CTA, PREP_ART, ORD_COM, ORIGEN, NUM_REN, MESA_ADJ, HORA_REG) values ('"
                    + EscaparSql(cmd.COD_MESA) + "', '', " + cantidad__ + ", '" + EscaparSql(item.COD_ART) + "', 0, " + comanda + ", " + COD_AIM + ", '" + EscaparSql(not) + "', '" + EscaparSql(NumCta) + "',0, " + prod + ", 1, " + renglon + ", '" + EscaparSql(cmd.MES_ADJUNTA) + "','" + DateTime.Now.ToString("HH:mm") + "'); ";
                }
                else
                {
                    SComandas = qry;

                    SComandas = SComandas
                        + "INSERT INTO tblModifComanda (COD_MESA, NUM_COM, NUM_CTA, COD1_ART, INGREDIENTE, MODIFICABLE, CANT_ING, MESA_ADJ, NUM_REN, FOLIO, UND_ING) values ('"
                        + EscaparSql(cmd.COD_MESA) + "', " + comanda + ", '" + EscaparSql(NumCta) + "', '" + EscaparSql(item.COD_ART) + "', '" + EscaparSql(item.COD_ART) + "', 1, " + cantidad__ + ", '" + EscaparSql(cmd.MES_ADJUNTA) + "', " + renglon + ", '', '" + dp.UnidadActual + "'); ";

                    decimal CantidadActualIng;
                    CantidadActualIng = 0;
                    string sUndIngrediente = "";

                    foreach (var dato in item.Modificadores)
                    {
                        if (dato.codlista != 0)
                        {
                            //Consulta  para los items de una lista de intercambiables
                            qry = "SELECT * FROM tblListasSeleccionables WHERE COD_ART = '" + EscaparSql(dato.id) + "'" +
                                "  AND COD_LISTA=" + dato.codlista + ";";
                            DataTable dat = oBd.datatableBD(qry);
                            CantidadActualIng = dato.cantidad * Convert.ToDecimal("0" + dat.Rows[0]["CANT_ING"].ToString());
                            qry = "SELECT CAN_ART FROM tblRenPaquetes WHERE COD1_PAQ = '" + EscaparSql(item.COD_ART) + "' AND COD1_ART = '" + EscaparSql(dato.id) + "'; ";
                            sUndIngrediente = dat.Rows[0]["UND_ING"].ToString();
                        }
                        else
                        {
                            qry = "SELECT * FROM tblRenPaquetes WHERE COD1_PAQ = '" + EscaparSql(item.COD_ART) + "' AND COD1_ART = '" + EscaparSql(dato.id) + "'";
                            DataTable ing = oBd.datatableBD(qry);

                            string IngredienteExistente = "";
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
                                CantidadActualIng = dato.cantidad * Convert.ToDecimal("0" + ing.Rows[0]["CAN_ART"].ToString());
                                sUndIngrediente = ing.Rows[0]["COD_UND"].ToString();
                            }

                        }

                        CantidadActualIng = CantidadActualIng * Convert.ToDecimal(cantidad__);
                        SComandas = SComandas
                            + "INSERT INTO tblModifComanda (COD_MESA, NUM_COM, NUM_CTA, COD1_ART, INGREDIENTE, MODIFICABLE, CANT_ING, MESA_ADJ, NUM_REN, FOLIO, UND_ING) values ('"
                            + EscaparSql(cmd.COD_MESA) + "', " + comanda + ", '" + EscaparSql(NumCta) + "', '" + EscaparSql(item.COD_ART) + "', '" + EscaparSql(dato.id) + "', 0, " + CantidadActualIng + ", '" + EscaparSql(cmd.MES_ADJUNTA) + "', " + renglon + ", '', '" + sUndIngrediente + "'); ";
                    }
                }
                bRes = oBd.ejecuta(SComandas);
                if (bRes == false)
                {
                    bRes = false;
                    break;
                }
                else
                {
                    string id_impresa = "0";
                    string origenimpresora = "0";
                    bool BIMP = false;
                    DataTable DatosImp = oBd.datatableBD("SELECT COD_IMP,IMP2_ART FROM tblCatArticulos WHERE COD1_ART='" + EscaparSql(item.COD_ART) + "';");
                    if (DatosImp.Rows.Count > 0)
                    {
                        id_impresa = DatosImp.Rows[0]["COD_IMP"].ToString();
                        origenimpresora = DatosImp.Rows[0]["IMP2_ART"].ToString();
                    }
                    DataTable DatosModGarantia = oBd.datatableBD("SELECT REC_MODIF FROM tblEncPaquetes WHERE COD1_PAQ = '" + EscaparSql(item.COD_ART) + "';");
                    if(DatosModGarantia.Rows.Count > 0)
                    {
                        if(DatosModGarantia.Rows[0]["REC_MODIF"].ToString() == "0")
                        {
                            BIMP = false;
                        }
                        else
                        {
                            BIMP = true;
                        }
                    }

                        listaComanda.Add(new rstArregloTicket
                    {
                        COD1_PAQ = BIMP ? item.COD_ART.ToString() : "",
                        CANT_ART = cantidad__,
                        COD1_ART = item.COD_ART,
                        DES_ART = item.DES_PRO,
                        COD_UNI = dp.UnidadActual,
                        PREC_UNI = dp.PrecioSinImpuestos.ToString(),
                        PCIO_VEN = dp.PrecioConImpuestos.ToString(),
                        POR_DES = dp.DescuentoAplicadoAlPrecio.ToString(),
                        IMPO_REN = (Convert.ToDecimal(cantidad__) * dp.PrecioConImpuestos).ToString(),
                        RENGLON = renglon.ToString(),
                        IMPTO_IMP = dp.ImpuestoEnImporte.ToString(),
                        COD_AIMP = COD_AIM,
                        COMANDA = comanda,
                        NOTAS = item.NOTA,
                        VENDEDOR = VENDEDOR,
                        COD_AGR = "0",
                        COD1_IMP = id_impresa,
                        COD2_IMP = origenimpresora
                    });
                    renglon++;
                }
            }

            if (bRes == true)
            {
                qry = "UPDATE tblMesas SET NUM_COM = " + (Convert.ToInt32(comanda) + 1) + " WHERE COD_MESA = '" + EscaparSql(cmd.COD_MESA) + "'";

                oBd.ejecuta(qry);
                tablaParaImprimir(jsonSolicitud, comanda, VENDEDOR);
            }

            clsMensaje cls = new clsMensaje();
            if (bRes)
            {
                cls.IdRespuesta = "0";
            }
            else
            {
                cls.IdRespuesta = "1";
            }
            cls.Mensaje = sMsg;
            return JsonConvert.SerializeObject(cls, Formatting.Indented);
        }

        private static string EscaparSql(object valor)
        {
            return MySqlHelper.EscapeString(Convert.ToString(valor));
        }
    }
}

/*
 * Turns an order received as JSON into restaurant order records, and cancels such orders.
 * GeneraPedido first checks the app licence through valida. It then registers or reuses the
 * customer and works out the net subtotal and tax. Next it reserves a folio through
 * RegresaFolioGrl and writes the order header, its lines and the ingredient and modifier rows for
 * the kitchen, recursing into nested packages with recetasPaquete. Folios are built from the
 * branch code, the concept code and a numeric counter in tblTipoConcepto that SumaFolio,
 * ParteNumericaDelFolio and RevisaFolioyConcepto advance. Both public methods return a serialized
 * response with a code and message and write a text log.
 */
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using PS_ControlPrecios;
using PS_PagoCuenta.Comandas;
using PS_PagoCuenta.PSServicio;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;

namespace PS_PagoCuenta
{
    public partial class Service1 : IPedidosRestPS
    {
        /// <summary>
        /// Returns Codigo "0" with the new folio on success, "2" when the licence check fails and
        /// "1" when any exception is thrown. On "2" and "1" the folio is blanked. Each database
        /// call goes through its own clsBaseDatos call. Rows already written stay in place if a
        /// later step throws.
        /// </summary>
        public string GeneraPedido(string json)
        {
            // Logs the raw request before any validation, so even rejected orders are recorded.
            GuardaBitacora(@"C:\temp\GeneraPedido.txt", json);
            string codigo = "0";
            string Mensaje = "";
            string folio = "";
            DevuelvePrecios DPrecios = new DevuelvePrecios();
            clsRespuestaPedido Res = new clsRespuestaPedido();
            try
            {
                // valida returns the literal "0" when the licence is valid, otherwise a message
                // that becomes the error text.
                Mensaje = valida();
                if (Mensaje == "0")
                {
                    // The culture governs how the decimal values below are turned into text when
                    // concatenated into SQL. es-MX uses a dot as decimal separator, so a value
                    // such as 86.21 keeps the form the SQL literals need.
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("es-MX");
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("es-MX");

                    //Creamos la instancia de nustra clase global de acceso a datos y convertimos nuestro Objeto JSON a un Objeto de pedido
                    clsBaseDatos ObjDB = new clsBaseDatos();
                    clsSolicitaPedidos ObjPedido = new clsSolicitaPedidos(json);
                    string sql = "";
                    string ssql = "";

                    // The yyyyMMdd date is reused for the header date and for all four date
                    // columns of a new customer.
                    string sFechaDoc = DateTime.Now.ToString("yyyyMMdd");
                    string sHoraDoc = DateTime.Now.ToString("HH:mm:ss");
                    // Every header gets order type 4 and status 6. CancelaPedido only accepts
                    // orders still in status 6.
                    string iTipoPedido = "4";
                    string sFolioRef = "";
                    string sRef = "";
                    string sCliente = "";
                    string sRUTA_CTE = "";
                    string sVend = "APP";
                    string sAlmacen = ConfigurationSettings.AppSettings["almacenMercancia"].ToString();
                    string sTotal = "";
                    string sIVA = "";
                    string sImpuestoImpTot = "";
                    string sTotalPedido = "";
                    string sImpInt = "";
                    string iSTS = "6";
                    string sNota = "";
                    // The branch stored in the header comes from the warehouse configured for this
                    // service, not from the request.
                    string sSucursal = ObjDB.stringValor("SELECT COD_SUCU FROM tblCatAlmacenes WHERE COD_ALM='" + sAlmacen + "'");
                    // Defaults to the amount received. It is replaced by the change due further
                    // down whenever CAM_PED is positive.
                    string dMedio = ObjPedido.CAM_PED.ToString();
                    string sComentario = "INDICACIONES: " + ObjPedido.Notas + "/ " + ObjPedido.FormaPago;
                    string sMensajero = "";
                    string sFolioFactura = "";
                    string sFecVen = DateTime.Now.ToString("yyyyMMdd");

                    decimal dTotal, dSub, dTotImp;
                    dTotal = 0;
                    dSub = 0;
                    dTotImp = 0;

                    string sTextoAnterior, sMesa, sCargoxEntrega;
                    sTextoAnterior = "";
                    sCargoxEntrega = "";
                    sMesa = "";

                    int iTipo;
                    iTipo = -1;

                    #region Insertar el Cliente, si es que son nuevos
                    clsCliente Client = ObjPedido.Cliente;
                    bool ClienteNuevo = false;
                    // With no customer code, the phone number becomes the code. If a customer with
                    // that code already exists it is reused, otherwise the customer is created
                    // below.
                    if (Client.COD_CLI.Length == 0)
                    {
                        Client.COD_CLI = Client.TEL1_CLI;
                        DataTable dtC;
                        dtC = ObjDB.datatableBD("SELECT * FROM  tblCatClientes WHERE COD_CLI = '" + EscapaTexto(Client.COD_CLI) + "'");
                        if (dtC.Rows.Count == 0)
                        {
                            ClienteNuevo = true;
                        }
                        else
                        {
                            Client.COD_CLI = dtC.Rows[0]["COD_CLI"].ToString();
                        }
                    }
                    // A new customer takes city, state and country from company row 1 and is put
                    // into the group configured under the agrupacion setting.
                    if (ClienteNuevo)
                    {
                        sCliente = Client.COD_CLI;
                        sql = "SELECT * FROM tblEmpresa WHERE COD_EMPRESA = 1;";
                        DataTable dt = ObjDB.datatableBD(sql);

                        string sAgrupacion = ConfigurationSettings.AppSettings["agrupacion"].ToString();
                        string sGPo_CTE = ObjDB.stringValor("SELECT COD_GPO FROM  tblCatAgrupacionCte WHERE COD_AGR =" + sAgrupacion);
                        // Two statements are sent in one ejecuta call: the customer row and its
                        // group membership. The agrupacion and group values are written unquoted
                        // as numbers.
                        sql = @"INSERT INTO tblCatClientes(COD_CLI, NOM_CLI, CALL_NUM, COL_CLI, COP_CLI, COD_CID, COD_EST, COD_PAIS, TEL1_CLI, TEL2_CLI, FAX_CLI, MAIL_CLI, RFC_CLI, CURP_CLI, GPO_CLI, LIM_CRE, PLA_CRE, POR_DES, COD_STS, ARCHIVO, COD_RUTA, COD_LISTA, CONTACTO1, PUESTO1, CONTACTO2, PUESTO2, CONTACTO3, PUESTO3, CONTACTO4, PUESTO4, FEC_ING, FEC_UVEN, FEC_UPAG, FEC_LCRE, SAL_CLI, METODO_PAGO, CUENTA_PAGO, NUM_EXT, NUM_INT, MAIL_CFD, NOM_COM, DP_CLI, RIF_CFDI, ID_CTAPAGO, SUBCUENTA) " +
                        "VALUES('" + EscapaTexto(Client.COD_CLI) + "', '" + EscapaTexto(Client.NOM_CLI) + "', '" + EscapaTexto(Client.CALL_NUM) + "', '" + EscapaTexto(Client.COL_CLI) + "', '" + EscapaTexto(Client.COP_CLI) + "', "
                            + "'" + dt.Rows[0]["COD_CD"].ToString() + "', '" + dt.Rows[0]["COD_EDO"].ToString() + "', '" + dt.Rows[0]["COD_PAIS"].ToString() + "', "
                            + "'" + EscapaTexto(Client.TEL1_CLI) + "', '', '', '', '" + EscapaTexto(Client.RFC_CLI) + "', '', "
                            + "'0', 0, 0, 0, 1, '', '' , 1, '', '', '', '', '', '', '', '', '" + sFechaDoc + "', '" + sFechaDoc + "', '" + sFechaDoc + "', '" + sFechaDoc + "', "
                            + "0, 1, '', '" + EscapaTexto(Client.NUM_EXT) + "', '" + EscapaTexto(Client.NUM_INT) + "', '', '', '', '',0, '');" +
                            "  INSERT INTO tblGpoClientes (COD_CLI, COD_GPO, COD_AGR) values ('" + EscapaTexto(Client.COD_CLI) + "'," + sGPo_CTE + "," + sAgrupacion + ");";
                        ObjDB.ejecuta(sql);
                        sRUTA_CTE = "";
                    }
                    else
                    {
                        // An existing customer must have a row here. If a given COD_CLI is not
                        // found, Rows[0] throws and the order ends with code "1".
                        DataTable dtC;
                        dtC = ObjDB.datatableBD("SELECT * FROM  tblCatClientes WHERE COD_CLI = '" + EscapaTexto(Client.COD_CLI) + "'");

                        sCliente = Client.COD_CLI;
                        sRUTA_CTE = dtC.Rows[0]["COD_RUTA"].ToString();
                    }

                    // The e-mail is updated for both new and existing customers whenever the
                    // request carries one.
                    if(Client.MAIL_CLI.Length > 0)
                    {
                        sql = "UPDATE tblCatClientes SET MAIL_CLI='" + EscapaTexto(Client.MAIL_CLI) + "' WHERE COD_CLI = '" + EscapaTexto(sCliente) + "';";
                        ObjDB.ejecuta(sql);
                    }

                    #endregion

                    #region Calcular impuestos
                    List<clsArticulos> Articulos = ObjPedido.Articulos;
                    // PrecioConImpuesto only reads its ref argument, so dImpuestoEnImporte stays
                    // equal to item.Precio. dSub therefore sums the net unit price times the
                    // quantity, and dTotal sums the gross price times the quantity.
                    foreach (var item in Articulos)
                    {
                        decimal dImpuestoEnImporte = item.Precio;
                        dSub += PrecioConImpuesto(item.Codigo, ref dImpuestoEnImporte) * item.Cantidad;
                        dTotal += dImpuestoEnImporte * item.Cantidad;
                    }
                    // Tax is whatever the client total exceeds the computed net subtotal by.
                    // Example: one item at 116 with 16% tax gives dSub 100, and a Total of 116
                    // gives IVA 16.
                    dTotImp = ObjPedido.Total - dSub;

                    decimal dTotalPedido = ObjPedido.Total;
                    sTotal = dSub.ToString();
                    sIVA = dTotImp.ToString();
                    sImpuestoImpTot = "0";
                    sTotalPedido = dTotalPedido.ToString();
                    sImpInt = "0";
                    // When an amount received is sent, the stored value is the change. Example:
                    // CAM_PED 200 and Total 116 store 84.
                    if (ObjPedido.CAM_PED > 0.00m)
                    {
                        decimal dCambio = ObjPedido.CAM_PED - ObjPedido.Total;
                        dMedio = dCambio.ToString();
                    }
                    #endregion

                    // Reads the candidate folio without advancing the counter. The counter is
                    // advanced only once an insert with that folio succeeds.
                    ssql = RegresaFolioGrl(false, "PEDI", ref sTextoAnterior);

                    iTipo = ObjPedido.TipoEnvio.TipoEnvio;
                    // Type 1 takes the delivery charge from configuration, and types 0 and 2 carry
                    // no charge. Any other value leaves sCargoxEntrega empty in the VALUES list.
                    switch (iTipo)
                    {
                        case 1:// Va a entrega a domicilio
                            sCargoxEntrega = ConfigurationSettings.AppSettings["CargoXEntrega"].ToString();
                            break;
                        case 2:// Va a recoger el pedido empacado
                        case 0:// Se come en el restaurante
                            sCargoxEntrega = "0";
                            break;
                    }

                    sMesa = ObjPedido.Mesa;

                    // Retries until the header is inserted. A folio is used only if neither
                    // tblEncPedidosRest nor tblEncPedidos already holds it, otherwise the counter
                    // is re-read. After 40 misses in a row the counter is advanced here to step
                    // past a folio that is already taken, and the count starts again.
                    int iVueltas = 0;
                    int iVueltasSecu = 0;
                    do
                    {
                        if (ObjDB.stringValor("SELECT FOL_PED FROM tblEncPedidosRest WHERE FOL_PED='" + ssql + "';") == "" &&
                            ObjDB.stringValor("SELECT FOL_PED FROM tblEncPedidos WHERE FOL_PED='" + ssql + "';") == "")
                        {
                            sql = "INSERT INTO tblEncPedidosRest(" +
                                "FOL_PED, FEC_PED, HORA_DOC, TIPO_PED, FOL_REF, REF_PED, COD_CLI, COD_RUTA, COD_VEN, COD_ALM, SUB_PED, IVA_PED, IMPTO_IMPTOT, TOT_PED, " +
                                "IMPTO_INT, STS_PED, NUM_CAM, NOTA, COD_SUCU, CAM_PED, ENVIADO, FOL_FACTURA, VEN_ENT, CARGO_PED, TIPO_ENTREGA, STS_ENTREGA, COD_MESA) " +
                                "VALUES ('" + ssql + "', '" + sFechaDoc + "', '" + sHoraDoc + "', " + iTipoPedido + ", '" + sFolioRef + "', '" + sRef + "', '" + EscapaTexto(sCliente) + "', '" + sRUTA_CTE + "', '" + sVend + "', '" + sAlmacen + "', " + sTotal + ", "
                                + sIVA + ", " + sImpuestoImpTot + ", " + sTotalPedido + ", " + sImpInt + ", " + iSTS + ", '" + sNota + "', '" + EscapaTexto(sComentario) + "', '" + sSucursal + "', " + dMedio + ", 0, '"
                                + sMensajero + "', '" + sFolioFactura + "', " + sCargoxEntrega + ", " + iTipo + ",0,'" + EscapaTexto(sMesa) + "')";
                            // A failed insert throws with the database message, and the outer
                            // catch turns it into code "1".
                            if (ObjDB.ejecuta(sql))
                            {
                                // Advancing after the insert moves the shared counter on for the
                                // next order. The returned value is not needed because ssql
                                // already holds this order's folio.
                                RegresaFolioGrl(true, "PEDI", ref sTextoAnterior);
                                iVueltasSecu = 1;
                            }
                            else
                            {
                                throw new Exception(ObjDB.mensaje);
                            }
                        }
                        else
                        {
                            if ((iVueltas >= 40) && iVueltasSecu == 0)
                            {
                                ssql = RegresaFolioGrl(true, "PEDI", ref sTextoAnterior);
                                iVueltas = 0;
                            }
                            else
                            {
                                ssql = RegresaFolioGrl(false, "PEDI", ref sTextoAnterior);
                            }
                        }
                        iVueltas += 1;
                    } while (iVueltasSecu == 0);
                    // Orders tied to a table call TomarMesa with that table and 1.
                    if (ObjPedido.Mesa.Length > 0)
                    {
                        TomarMesa(ObjPedido.Mesa, 1);
                    }

                    // Writes one line per article. PRE_ART holds the net price, PCIO_UNI the gross
                    // price sent by the client, IMP1_ART and IMP2_ART the two tax rates, and
                    // IMPTO_IMP the per-unit amount for the line's unit. Line status is 5.
                    foreach (var item in Articulos)
                    {
                        decimal dPorImp, dTipoImp;
                        dPorImp = PorImp(item.Codigo, 1);
                        dTipoImp = PorImp(item.Codigo, 2);
                        string mensajePrecio = "";
                        string sImp = ObjDB.stringValor("SELECT IMPTO_IMP FROM tblUndCosPreArt WHERE COD1_ART = '" + EscapaTexto(item.Codigo) + "' AND COD_UND = '" + EscapaTexto(item.Unidad) + "'");
                        // DevuelvePrecio is used here only to load the tax setup for this article
                        // and unit into DPrecios. The computation below reads that setup.
                        DPrecios.DevuelvePrecio(clsBaseDatos.cxnBD, ref mensajePrecio, item.Codigo, 1, item.Unidad, 1, 0, false, true);

                        // The fixed per-unit tax is subtracted first, then the percentage taxes
                        // are removed. Example with 16% only: 116 gives 100. With tax 1 gravable,
                        // 16% and 8% are removed in sequence: 125.28 / 1.08 = 116, then / 1.16 =
                        // 100.
                        decimal dImporteFinal = item.Precio - DPrecios.ImpuestoEnImporte;
                        if (DPrecios.PorcentajeImpuesto1 + DPrecios.PorcentajeImpuesto2 > 0)
                        {
                            if (!DPrecios.Impuesto1Gravable || DPrecios.PorcentajeImpuesto2 == 0)
                            {
                                dImporteFinal = dImporteFinal / (1 + (DPrecios.PorcentajeImpuesto1 + DPrecios.PorcentajeImpuesto2) / 100);
                            }
                            else
                            {
                                dImporteFinal = dImporteFinal / (1 + (DPrecios.PorcentajeImpuesto2 / 100));
                                dImporteFinal = dImporteFinal / (1 + (DPrecios.PorcentajeImpuesto1 / 100));
                            }
                        }

                        sql = "INSERT INTO tblRenPedidosRest(FOL_PED, COD1_ART, COD_UND, CAN_PRE, PRE_ART, POR_DES, PCIO_UNI, IMP1_ART, IMP2_ART, IMPTO_IMP, STS_PED," +
                            "COD_RUTA, NUM_REN, NOTAS, IMP0_ART) " +
                            "VALUES('" + ssql + "', '" + EscapaTexto(item.Codigo) + "', '" + EscapaTexto(item.Unidad) + "', " + item.Cantidad + ", " + dImporteFinal + ", 0, " + item.Precio + ", " +
                            "" + dPorImp + ", " + dTipoImp + ", " + sImp + ", 5, '" + sRUTA_CTE + "', " + item.NumPartida + ",'" + EscapaTexto(item.Notas) + "',0)";
                        if (!ObjDB.ejecuta(sql))
                        {
                            throw new Exception(ObjDB.mensaje);
                        }
                    }
                    // The folio is recorded for the response only after every line has been
                    // inserted.
                    folio = ssql;


                    //Tabla de modificadores por comanda
                    string ingredientesAll = "";
                    PS_ControlPrecios.DevuelvePrecios DPreciosModif = new DevuelvePrecios();

                    // Builds the kitchen ingredient rows in tblModifComanda, only for articles
                    // flagged Modificable. NUM_CTA is 1 when the order has a table and 0
                    // otherwise.
                    foreach (var item in Articulos)
                    {
                        ingredientesAll = "";
                        if (item.Modificable == 1)
                        {
                            // sCliente is no longer needed after the header insert, so it is
                            // reused as the message variable for DevuelvePrecio.
                            sCliente = "";
                            DPreciosModif.DevuelvePrecio(clsBaseDatos.cxnBD, ref sCliente, item.Codigo, 1, "", 1, 0, false, true);
                            // The article is first written as its own ingredient with MODIFICABLE
                            // 1, using the unit DevuelvePrecio reports as current.
                            ingredientesAll += "INSERT INTO tblModifComanda (COD_MESA, NUM_COM, NUM_CTA, COD1_ART, INGREDIENTE, MODIFICABLE, CANT_ING, MESA_ADJ, NUM_REN, FOLIO, UND_ING) values ('" + EscapaTexto(ObjPedido.Mesa) + "', 1, " + (ObjPedido.Mesa.Length > 0 ? 1 : 0) + ", '" + EscapaTexto(item.Codigo) + "', '" + EscapaTexto(item.Codigo) + "', 1, " + item.Cantidad + ", '', " + item.NumPartida + ", '" + folio + "', '" + DPreciosModif.UnidadActual + "'); ";
                            decimal iCant = 0;
                            string unidad = "";

                            foreach (var modif in item.Modificadores)
                            {
                                // A modifier coming from a selectable list takes its base quantity
                                // and unit from that list's row. If no such row exists, Rows[0]
                                // throws.
                                if (modif.codlista != 0)
                                {
                                    ssql = "SELECT * FROM tblListasSeleccionables WHERE COD_ART = '" + EscapaTexto(modif.id) + "'  AND COD_LISTA=" + modif.codlista + ";";
                                    DataTable _Tabla = ObjDB.datatableBD(ssql);
                                    // Prefixing "0" makes an empty CANT_ING count as zero, while
                                    // "2.5" becomes "02.5", which is still 2.5.
                                    iCant = modif.cantidad * Convert.ToDecimal("0" + _Tabla.Rows[0]["CANT_ING"].ToString());
                                    ssql = "SELECT CAN_ART FROM tblRenPaquetes WHERE COD1_PAQ = '" + EscapaTexto(item.Codigo) + "' AND COD1_ART = '" + EscapaTexto(modif.id) + "'; ";
                                    unidad = _Tabla.Rows[0]["UND_ING"].ToString();
                                }
                                else
                                {
                                    ssql = "SELECT * FROM tblRenPaquetes WHERE COD1_PAQ = '" + EscapaTexto(item.Codigo) + "' AND COD1_ART = '" + EscapaTexto(modif.id) + "'";
                                    DataTable _Tabla = ObjDB.datatableBD(ssql);
                                    string sArtsICambio = "";
                                    // When the modifier is not a direct component of the package,
                                    // tblIntercambiables maps it to the component it replaces.
                                    // That original component supplies the quantity and unit.
                                    if (_Tabla.Rows.Count == 0)
                                    {
                                        sArtsICambio = ObjDB.stringValor("SELECT COD_ART FROM tblIntercambiables WHERE  COD_PAQ = '" + EscapaTexto(item.Codigo) + "' AND COD_INT = '" + EscapaTexto(modif.id) + "'");
                                        ssql = "SELECT CAN_ART FROM tblRenPaquetes WHERE COD1_PAQ = '" + EscapaTexto(item.Codigo) + "' AND COD1_ART = '" + sArtsICambio + "'; ";
                                        iCant = modif.cantidad * Convert.ToDecimal("0" + ObjDB.stringValor(ssql));
                                        ssql = "SELECT COD_UND FROM tblRenPaquetes  WHERE COD1_PAQ = '" + EscapaTexto(item.Codigo) + "' AND COD1_ART = '" + sArtsICambio + "';";
                                        unidad = ObjDB.stringValor(ssql);
                                    }
                                    else
                                    {
                                        iCant = modif.cantidad * Convert.ToDecimal("0" + _Tabla.Rows[0]["CAN_ART"].ToString());
                                        unidad = _Tabla.Rows[0]["COD_UND"].ToString();
                                    }
                                }
                                // Scales by the order line quantity. Example: modifier quantity 2,
                                // component CAN_ART 0.5 and line quantity 3 give 3.
                                iCant *= Convert.ToDecimal(item.Cantidad);
                                ingredientesAll += "INSERT INTO tblModifComanda (COD_MESA, NUM_COM, NUM_CTA, COD1_ART, INGREDIENTE, MODIFICABLE, CANT_ING, MESA_ADJ, NUM_REN, FOLIO, UND_ING) values ('" + EscapaTexto(ObjPedido.Mesa) + "', " + 1 + ", " + (ObjPedido.Mesa.Length > 0 ? 1 : 0) + ", '" + EscapaTexto(item.Codigo) + "', '" + EscapaTexto(modif.id) + "', 0, " + iCant + ", '', " + item.NumPartida + ", '" + folio + "', '" + unidad + "'); ";
                            }
                            // All rows built for this article are sent in one call. Fixed
                            // ingredients and nested recipes are added only if that call succeeds.
                            if (ObjDB.ejecuta(ingredientesAll))
                            {
                                // Components with no interchange, list or option flag are fixed
                                // ingredients. Each one is inserted separately with CAN_ART times
                                // the line quantity.
                                ssql = "SELECT * FROM tblRenPaquetes WHERE COD1_PAQ = '" + EscapaTexto(item.Codigo) + "' AND MODIF_INT = 0 AND MODIF_LISTA = 0 AND MODIF_OPC = 0";
                                foreach (DataRow dr in ObjDB.datatableBD(ssql).Rows)
                                {
                                    ingredientesAll = "INSERT INTO tblModifComanda (COD_MESA, NUM_COM, NUM_CTA, COD1_ART, INGREDIENTE, MODIFICABLE, CANT_ING, MESA_ADJ, NUM_REN, FOLIO, UND_ING) values ('" + EscapaTexto(ObjPedido.Mesa) + "', 1, " + (ObjPedido.Mesa.Length > 0 ? 1 : 0) + ", '" + EscapaTexto(item.Codigo) + "', '" + dr["COD1_ART"].ToString() + "', 0, " + Convert.ToDecimal(dr["CAN_ART"].ToString()) * item.Cantidad + ", '', " + item.NumPartida + ", '" + folio + "', '" + dr["COD_UND"].ToString() + "'); ";
                                    ObjDB.ejecuta(ingredientesAll);
                                }

                                //Comienza el FLUJO De recetas y modificadores en recetas
                                ssql = "SELECT * FROM tblRenPaquetes as a INNER JOIN tblEncPaquetes as b ON a.COD1_ART = b.COD1_PAQ " +
                                    "WHERE a.COD1_PAQ = '" + EscapaTexto(item.Codigo) + "' AND a.COD_UND = 'PAQ' AND b.REC_BASE = 0 ";
                                DataTable dtRecetas = ObjDB.datatableBD(ssql);
                                if (dtRecetas.Rows.Count > 0)
                                {
                                    recetasPaquete(dtRecetas, ObjPedido.Mesa, item.Cantidad, item.NumPartida.ToString(),folio);
                                }
                                //Termina el FLUJO De recetas y modificadores en recetas
                            }
                        }
                    }
                }
                else
                {
                    codigo = "2";
                    Mensaje = "Error: " + Mensaje;
                    folio = "";
                }
            }
            catch (Exception ex)
            {
                // The folio is cleared even when the header and lines were already written before
                // the exception.
                codigo = "1";
                Mensaje = "Error: " + ex.Message + " - " + ex.Source;
                folio = "";
            }
            finally
            {
                Res.Codigo = codigo;
                Res.Mensaje = Mensaje;
                Res.Folio = folio;
            }
            // The same serialized response that is returned is also logged.
            GuardaBitacora(@"C:\temp\JsonPedidoREspuesta.txt", JsonConvert.SerializeObject(Res));
            return JsonConvert.SerializeObject(Res);
        }

        /// <summary>
        /// Returns an empty string for null. Otherwise it applies MySQL string escaping to the text
        /// form, for use inside single-quoted SQL literals.
        /// </summary>
        private static string EscapaTexto(object valor)
        {
            return valor == null ? "" : MySqlHelper.EscapeString(valor.ToString());
        }

        /// <summary>
        /// The licence user is taken from the first row of tblservicioselec. A request
        /// &lt;DATOS&gt;&lt;Valida id=app usuario=user/&gt;&lt;/DATOS&gt; is sent to ValidaAppTest,
        /// and the reply's Valida attributes Id, Vigencia and Estatus decide the result. Only "0"
        /// means the service may proceed.
        /// </summary>
        private string valida()
        {
            clsBaseDatos clBase = new clsBaseDatos();
            // Creamos el documento XML
            XmlDocument DOM = new XmlDocument();
            DataTable misDatos = new DataTable();
            PSServiciosClient Ser = new PSServiciosClient();

            string sMensaje = "";
            string sPSE_USUARIO = "";
            string sAPP = ConfigurationSettings.AppSettings["app"].ToString();
            string id = "";
            string estatus = "";
            string vigencia = "";

            // Creamos el nodo raíz y lo agregamos acreado nuestro documento DOM            
            DOM.LoadXml("<DATOS></DATOS>");

            // Armamos la estructura del XML.            
            misDatos = clBase.datatableBD("SELECT PSE_USUARIO FROM tblservicioselec;");
            if (misDatos.Rows.Count > 0)
            {
                sPSE_USUARIO = misDatos.Rows[0]["PSE_USUARIO"].ToString();
            }
            // An empty settings table or a blank user rejects the request without calling the
            // remote service.
            if (sPSE_USUARIO.Length > 0)
            {
                XmlElement sValida = DOM.CreateElement("Valida");
                sValida.SetAttribute("id", sAPP);
                sValida.SetAttribute("usuario", sPSE_USUARIO);
                DOM.DocumentElement.AppendChild(sValida);

                //XML de solicitud de validar la licencia del la APP
                string psXml = Ser.ValidaAppTest(DOM.InnerXml);
                #region Código que analiza el XML recibido del PSServicios
                // An empty reply leaves id empty, which falls through to "Servicio no
                // disponible.".
                if (psXml.Length > 0)
                {
                    XmlDocument docu = new XmlDocument();
                    // With no resolver, neither the document nor the reader fetches external
                    // resources referenced by the reply.
                    docu.XmlResolver = null;
                    // Se le asigna al XML la solicitud del servicio
                    docu.LoadXml(psXml);
                    XmlTextReader lector = new XmlTextReader(new StringReader(docu.OuterXml));
                    lector.XmlResolver = null;
                    // Every Valida element overwrites the three values, so the last one in the
                    // reply wins.
                    while (lector.Read())
                    {
                        //Si encuentra un elemento entonces se ve que tipo de elemento es por medio del NodeType 
                        //al comparar obtenemos si es un elemento, atributo, Valor(texto entre los elementos),etc.,......                
                        if (lector.Name == "Valida")
                        {
                            if (lector.NodeType == XmlNodeType.Element)
                            {
                                id = lector.GetAttribute("Id");
                                vigencia = lector.GetAttribute("Vigencia");
                                estatus = lector.GetAttribute("Estatus");
                            }
                        }
                    }
                }
                #endregion

                // Id "0" with no Vigencia is accepted. With a Vigencia, Estatus must be "1" and
                // the date, taken up to 23:59:59, must not have passed, so the whole expiry day
                // still counts.
                if (id == "0")
                {
                    if (vigencia.Length > 0)
                    {
                        if (estatus == "1")
                        {
                            if (Convert.ToDateTime(vigencia + " 23:59:59") >= DateTime.Now)
                                sMensaje = "0";
                            else
                                sMensaje = "Servicio no disponible.";
                        }
                        else
                            sMensaje = " Servicio no disponible.";
                    }
                    else
                        sMensaje = "0";
                }
                else
                    sMensaje = "Servicio no disponible.";
            }
            else
                sMensaje = "Servicio no disponible.";
            return sMensaje;
        }

        /// <summary>
        /// For each package row, the fixed ingredients of the nested package (dr's COD1_ART) are
        /// inserted under that package's code. Their quantity is multiplied only by the order line
        /// quantity. The method then recurses into that package's own nested PAQ components with
        /// REC_BASE 0. Recursion stops when a package has no such components.
        /// </summary>
        private void recetasPaquete(DataTable dtPaq, string _Mesa, decimal _Cantidad, string _NumPartida, string _folio)
        {
            string ssql = "";
            clsBaseDatos _DB = new clsBaseDatos();
            foreach (DataRow dr in dtPaq.Rows)
            {
                ssql = "SELECT * FROM tblRenPaquetes WHERE COD1_PAQ = '" + dr["COD1_ART"].ToString() + "' AND MODIF_INT = 0 AND MODIF_LISTA = 0 AND MODIF_OPC = 0";
                foreach (DataRow drIngrediente in _DB.datatableBD(ssql).Rows)
                {
                    ssql = "INSERT INTO tblModifComanda (COD_MESA, NUM_COM, NUM_CTA, COD1_ART, INGREDIENTE, MODIFICABLE, CANT_ING, MESA_ADJ, NUM_REN, FOLIO, UND_ING) values ('" + EscapaTexto(_Mesa) + "', 1, " + (_Mesa.Length > 0 ? 1 : 0) + ", '" + dr["COD1_ART"].ToString() + "', '" + drIngrediente["COD1_ART"].ToString() + "', 0, " + Convert.ToDecimal(drIngrediente["CAN_ART"].ToString()) * _Cantidad + ", '', " + _NumPartida + ", '" + _folio + "', '" + drIngrediente["COD_UND"].ToString() + "'); ";
                    _DB.ejecuta(ssql);
                }
                //Se consultan los paquetes contenidos en el paquete actual
                ssql = "SELECT * FROM tblRenPaquetes as a INNER JOIN tblEncPaquetes as b ON a.COD1_ART = b.COD1_PAQ " +
                    "WHERE a.COD1_PAQ = '" + dr["COD1_ART"].ToString() + "' AND a.COD_UND = 'PAQ' AND b.REC_BASE = 0 ";
                DataTable dtSubPaq = _DB.datatableBD(ssql);
                if (dtSubPaq.Rows.Count > 0)
                {
                    recetasPaquete(dtSubPaq,_Mesa,_Cantidad,_NumPartida,_folio);
                }
            }
        }

        /// <summary>
        /// imp 1 reads the article's first tax code and imp 2 its second. A code of "0" yields 0,
        /// and any other code is resolved to its POR_IMP percentage in tblImpuestos.
        /// </summary>
        private decimal PorImp(string codigo, int imp)
        {
            clsBaseDatos ObjDB = new clsBaseDatos();
            string sql = "";
            switch (imp)
            {
                case 1:
                    sql = "COD_IMP";
                    break;
                case 2:
                    sql = "IMP2_ART";
                    break;
            }
            sql = "SELECT " + sql + " FROM tblCatArticulos WHERE COD1_ART = '" + EscapaTexto(codigo) + "';";
            decimal retorna = 0;
            string _val = ObjDB.stringValor(sql);
            if (_val != "0")
            {
                _val = ObjDB.stringValor("SELECT POR_IMP FROM tblImpuestos WHERE COD_IMP = " + _val);
                retorna = Convert.ToDecimal(_val);
            }
            return retorna;
        }

        /// <summary>
        /// Returns the price without taxes. The fixed per-unit tax of the base unit (EQV_UND=1) is
        /// subtracted from the given price, and then the percentage taxes are divided out. The ref
        /// argument is only read. Example: 116 with no fixed tax and 16% returns 100.
        /// </summary>
        private decimal PrecioConImpuesto(string CodigoDelArticulo, ref decimal PrecioNuevoConImpuesto)
        {
            bool Impuesto1Gravable = false;
            decimal PorcentajeImpuesto1 = 0;
            decimal PorcentajeImpuesto2 = 0;
            decimal CodigoMoneda = 1;
            decimal ImporteFinal = 0;
            decimal ImpuestoEnImporte = 0;
            string SQL;

            clsBaseDatos Datos = new clsBaseDatos();

            SQL = "SELECT COD1_ART,DES1_ART,DES2_ART,COD_IMP,IMP2_ART,COD_MON,FEC_UCO,FEC_UCP," +
                        "FEC_ING,PTO_MAR,REST_PTOS,ART_CAD FROM tblCatArticulos WHERE COD1_ART='" + EscapaTexto(CodigoDelArticulo) + "';";

            // An article code with no row leaves both rates at 0 and Impuesto1Gravable false, so
            // only the fixed per-unit tax is removed.
            foreach (DataRow _rW in Datos.datatableBD(SQL).Rows)
            {
                DataTable dtImp = new DataTable();
                dtImp = Datos.datatableBD("SELECT GRAVA_IMP, POR_IMP FROM tblImpuestos WHERE COD_IMP=" + _rW["COD_IMP"].ToString() + ";");

                if (dtImp.Rows.Count > 0)
                {
                    // Any GRAVA_IMP other than "0" counts as gravable.
                    Impuesto1Gravable = (dtImp.Rows[0]["GRAVA_IMP"].ToString() == "0" ? false : true);
                    PorcentajeImpuesto1 = Convert.ToDecimal(dtImp.Rows[0]["POR_IMP"].ToString());
                }
                else
                {
                    Impuesto1Gravable = false;
                    PorcentajeImpuesto1 = 0;
                }
                dtImp = Datos.datatableBD("SELECT POR_IMP FROM tblImpuestos WHERE COD_IMP=" + _rW["IMP2_ART"].ToString() + ";");
                if (dtImp.Rows.Count > 0)
                {
                    PorcentajeImpuesto2 = Convert.ToDecimal(dtImp.Rows[0]["POR_IMP"].ToString());
                }
                else
                {
                    PorcentajeImpuesto2 = 0;
                }

                // An empty currency code falls back to currency 1.
                if (_rW["COD_MON"].ToString().Length > 0)
                {
                    CodigoMoneda = Convert.ToInt32(_rW["COD_MON"].ToString());
                }
                else
                {
                    CodigoMoneda = 1;
                }
                dtImp = Datos.datatableBD("SELECT TIP_CAM FROM tblMonedas WHERE COD_MON=" + CodigoMoneda + ";");
            }
            ImpuestoEnImporte = Convert.ToDecimal(Datos.stringValor("SELECT IMPTO_IMP FROM tblUndCosPreArt WHERE COD1_ART='" + EscapaTexto(CodigoDelArticulo) + "' AND EQV_UND=1"));
            ImporteFinal = PrecioNuevoConImpuesto - ImpuestoEnImporte;
            // Both rates are removed together unless tax 1 is gravable and a second tax exists. In
            // that case they are removed one after the other, the second rate first, matching the
            // line calculation in GeneraPedido.
            if (!(Impuesto1Gravable && PorcentajeImpuesto2 != 0))
            {
                ImporteFinal = ImporteFinal / (1 + (PorcentajeImpuesto1 + PorcentajeImpuesto2) / 100);
            }
            else
            {
                ImporteFinal = ImporteFinal / (1 + (PorcentajeImpuesto2 / 100));
                ImporteFinal = ImporteFinal / (1 + (PorcentajeImpuesto1 / 100));
            }
            return ImporteFinal;
        }

        /// <summary>
        /// Returns the branch code, then the concept code, then the concept's folio text. Example:
        /// branch "01" and FOL_TIP "00045" give "01PEDI00045". With bIncrementa, the stored folio
        /// is advanced and the advanced value is returned. If the numeric part would gain a digit,
        /// FOL_EXTRA is used instead, and with no FOL_EXTRA the concept is marked AGOTADO=1.
        /// </summary>
        private string RegresaFolioGrl(bool bIncrementa, string CodConcepto, ref string mensaje)
        {
            clsBaseDatos ObjDB = new clsBaseDatos();
            string sTxt = "";
            string sSuc = "";
            string sFolio = "";
            DataTable _TblCampo = new DataTable();

            sSuc = ObjDB.stringValor("SELECT COD_SUCU FROM tblParametrosGenerales;");

            _TblCampo = ObjDB.datatableBD("SELECT * FROM tblTipoConcepto WHERE COD_TIP='" + CodConcepto + "';");
            if (_TblCampo.Rows.Count > 0)
            {
                if (_TblCampo.Rows[0]["FOL_TIP"].ToString().Length > 0)
                {
                    sTxt = _TblCampo.Rows[0]["FOL_TIP"].ToString();
                    if (bIncrementa)
                    {
                        if (RevisaFolioyConcepto(CodConcepto, "COD_TIP", "FOL_TIP", "tblTipoConcepto"))
                        {
                            sTxt = SumaFolio(sTxt, 1);
                        }
                        else
                        {
                            if (_TblCampo.Rows[0]["FOL_EXTRA"].ToString().Length > 0)
                            {
                                sTxt = _TblCampo.Rows[0]["FOL_EXTRA"].ToString();
                            }
                            else
                            {
                                sTxt = "";
                            }
                        }
                        if (sTxt.Length > 0)
                        {
                            ObjDB.ejecuta("UPDATE tblTipoConcepto SET FOL_TIP='" + sTxt + "' WHERE COD_TIP='" + CodConcepto + "';");
                        }
                        else
                        {
                            ObjDB.ejecuta("UPDATE tblTipoConcepto SET AGOTADO=1 WHERE COD_TIP='" + CodConcepto + "';");
                        }
                    }
                    sFolio = sTxt;
                }
                // sTxt is reused to hold the concept description for the error message.
                sTxt = _TblCampo.Rows[0]["DES_TIP"].ToString();
            }
            sFolio = sSuc + CodConcepto + sFolio;
            // With a non-empty CodConcepto such as "PEDI" the result is never empty, so this
            // branch is not reached from GeneraPedido.
            if (sFolio.Length == 0)
            {
                ObjDB.ejecuta("UPDATE tblTipoConcepto SET AGOTADO=0 WHERE COD_TIP='" + CodConcepto + "';");
                mensaje = "El folio para el concepto " + sTxt + Environment.NewLine + "no es válido. Favor de avisar al supervisor";
            }
            return sFolio;
        }

        /// <summary>
        /// Adds one to the trailing digits and keeps their width by working on a number prefixed
        /// with 1. Example: "EFC00045" gives 100045 + 1 = 100046, which drops the 1 to "00046", so
        /// the result is "EFC00046".
        /// </summary>
        private string SumaFolio(string Folio, int AddValue)
        {
            //aplica a folio ALFANUMERICO EJEMPLO EFC00045
            int NumPos = 0;
            string strNumeros;
            string retorno = "";
            strNumeros = ParteNumericaDelFolio(Folio, ref NumPos);
            //--si la cadena no tiene números o viene vacía
            if (strNumeros.Length == 0)
            {
                NumPos = 1;
            }
            long longNumeros = (Convert.ToInt64("1" + strNumeros) + 1);

            // A leading 2 means the digits were all nines. Example: "EFC99999" gives 200000, and
            // the code returns "EFC" + "100000", one digit longer instead of wrapping to zeros.
            if (longNumeros.ToString().Substring(0, 1) == "2")
            {
                //no subir de vuelta
                retorno = "1" + longNumeros.ToString().Substring(1);
            }
            else
            {
                retorno = longNumeros.ToString().Substring(1);
            }

            retorno = Folio.Substring(0, NumPos) + retorno;

            return retorno;
        }

        /// <summary>
        /// Scans suffixes from the end and stops at the first one that does not parse as a long.
        /// PosicionNumeros is the index where the digits begin. Example: "EFC00045" fails at
        /// "C00045", giving position 3 and "00045". A string that parses entirely gives position 0
        /// and is returned whole.
        /// </summary>
        private string ParteNumericaDelFolio(string Folio, ref int PosicionNumeros)
        {
            string tmpReturn = "";
            PosicionNumeros = 0;
            long LongReturn;
            for (int J = Folio.Length; J > 0; J--)
            {
                if (!long.TryParse(Folio.Substring(J - 1), out LongReturn))
                {
                    PosicionNumeros = J;
                    break;
                }
            }
            if (PosicionNumeros == 0)
            {
                tmpReturn = Folio;
            }
            else
            {
                tmpReturn = Folio.Substring(PosicionNumeros);
            }
            return tmpReturn;
        }

        /// <summary>
        /// Returns true when adding one to the stored folio's numeric part keeps its width.
        /// Example: "00045" gives true and "99999" gives false. A concept with no row gives false,
        /// which sends RegresaFolioGrl to FOL_EXTRA.
        /// </summary>
        private bool RevisaFolioyConcepto(string CodConcepto, string sCampo1, string sCampo2, string sTabla)
        {
            string sCod = "";
            bool bReturn = false;
            DataTable _TblCampos = new DataTable();
            int numero = 0;
            clsBaseDatos Base = new clsBaseDatos();

            _TblCampos = Base.datatableBD("SELECT (" + sCampo1 + ") AS COD_FOL,(" + sCampo2 + ") AS FOL_FOL FROM " + sTabla + " WHERE " + sCampo1 + "='" +
                CodConcepto + "';");
            if (_TblCampos.Rows.Count > 0)
            {
                sCod = _TblCampos.Rows[0]["FOL_FOL"].ToString();
                string strNums = ParteNumericaDelFolio(sCod, ref numero);
                long longNumeros = (Convert.ToInt64("1" + strNums) + 1);

                if (longNumeros.ToString().Substring(0, 1) == "2")
                {
                    bReturn = false;
                }
                else
                {
                    bReturn = true;
                }
            }
            return bReturn;
        }

        /// <summary>
        /// Only an order still in status 6, the status GeneraPedido writes, is cancelled. Its
        /// tblcomandas and tblModifComanda rows are deleted and the header is set to STS_PED 4 and
        /// STS_ENTREGA 1. Each step runs only if the previous one succeeded. Codes: "0" done, "1" a
        /// statement failed, "3" wrong status (with its description), "2" exception.
        /// </summary>
        public string CancelaPedido(string json)
        {
            string sql = "";
            string Mensaje = "";
            string codigo = "0";
            Thread.CurrentThread.CurrentCulture = new CultureInfo("es-MX");
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("es-MX");
            clsBaseDatos Datos = new clsBaseDatos();
            DataTable _TblCampo = new DataTable();
            string sTextoSQL = "";
            clsRespuestaNormal Res = new clsRespuestaNormal();
            try
            {
                clsActualizaReferencia ObjPedido = new clsActualizaReferencia(json);
                sql = "SELECT STS_PED FROM tblEncPedidosRest WHERE FOL_PED='" + EscapaTexto(ObjPedido.folio) + "';";
                // Every statement attempted is collected here and written to the log at the end,
                // whatever the outcome.
                sTextoSQL = sql + Environment.NewLine;
                string sSTSLevantar = Datos.stringValor(sql);

                if (sSTSLevantar == "6")
                {
                    sql = "DELETE FROM tblcomandas WHERE FOLIO = '" + EscapaTexto(ObjPedido.folio) + "';";
                    sTextoSQL += sql + Environment.NewLine;
                    if (Datos.ejecuta(sql))
                    {
                        sql = " DELETE FROM tblModifComanda WHERE FOLIO = '" + EscapaTexto(ObjPedido.folio) + "';";
                        sTextoSQL += sql + Environment.NewLine;
                        if (Datos.ejecuta(sql))
                        {
                            sql = "UPDATE  tblEncPedidosRest SET STS_PED = 4, STS_ENTREGA = 1 WHERE FOL_PED='" + EscapaTexto(ObjPedido.folio) + "';";
                            sTextoSQL += sql + Environment.NewLine;
                            if (Datos.ejecuta(sql))
                            {
                                codigo = "0";
                                Mensaje = "Estatus Actualizado";
                            }
                            else
                            {
                                codigo = "1";
                                Mensaje = Datos.mensaje;
                            }
                        }
                        else
                        {
                            codigo = "1";
                            Mensaje = Datos.mensaje;
                        }
                    }
                    else
                    {
                        codigo = "1";
                        Mensaje = Datos.mensaje;
                    }
                }
                else
                {
                    // Any status value other than "6" is reported with its description looked up
                    // in tblstatusdoc.
                    codigo = "3";
                    Mensaje = "No es posible la cancelación porque el pedido está: "
                        + Datos.stringValor("SELECT DES_STS FROM tblstatusdoc WHERE COD_STS="
                        + sSTSLevantar);
                }
            }
            catch (Exception ex)
            {
                codigo = "2";
                Mensaje = ex.Message;
            }
            finally
            {
                Res.Codigo = codigo;
                Res.Mensaje = Mensaje;
            }
            GuardaBitacora(@"C:\temp\CAncelarR.txt", sTextoSQL);
            return JsonConvert.SerializeObject(Res);
        }
    }
}

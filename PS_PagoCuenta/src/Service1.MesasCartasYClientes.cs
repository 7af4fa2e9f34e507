/*
 * Serves the REST operations for tables, menus, customers and orders, and returns each result as a
 * JSON string built with Newtonsoft. Each public method creates its own clsBaseDatos and builds
 * SQL text, passing most caller-supplied values through Escapa and concatenating values read from
 * earlier result rows as they are. It then copies DataTable rows into response objects and
 * serializes them. Table operations write tblmesas and tblPersxMesa, the totals read tblRenMesas
 * per NUM_CTA, and the menu walks carta, then groups, then dishes. Dish and order images go
 * through imagenArt, which on each call can also reload the shared imgPredeterminada fallback. The
 * JSON-input methods log the request text under C:\temp with GuardaBitacora, all but GuardaCliente
 * also log the response, and four of them switch the thread culture to es-MX first.
 */
using System.Collections.Generic;
using System.IO;
using System.ServiceModel.Activation;
using System.ServiceModel;

using Newtonsoft.Json;

using System.Data;
using PS_PagoCuenta.Carta;
using PS_PagoCuenta.Lista;
using System;
using System.Drawing;
using System.ServiceModel.Channels;

namespace PS_PagoCuenta
{
    /// <summary>
    /// Api Que implementa los metodos Rest del servidor en Producción
    /// </summary>
    public partial class Service1 : IPedidosRestPS
    {
        /// <summary>
        ///         Metodo Rest para poder crear una cuenta y tomar una mesa
        /// </summary>
        /// <param name="idMesa">Codigo de la mesa</param>
        /// <param name="Cuentas">Numero de cuentas de la mesa</param>
        /// <returns></returns>
        public string TomarMesa(string idMesa, int Cuentas)
        {
            // Two statements run through separate ejecuta calls. The insert runs only after the
            // update reports true, and a false from either one returns IdRespuesta "1" with
            // objBD.mensaje.
            clsBaseDatos objBD = new clsBaseDatos();
            clsMensaje objMensaje = new clsMensaje();
            // Now is read twice, once for an eight-digit year-month-day string and once for a
            // 24-hour time string. Both go into the tblPersxMesa row as text.
            string fecha = System.DateTime.Now.ToString("yyyyMMdd");
            string hora = System.DateTime.Now.ToString("HH:mm:ss");

            // Cuentas is an int, so it is concatenated without quotes. idMesa is quoted and
            // escaped. ESTADO is set to -1 for the matched COD_MESA.
            string sqlSentencia = "UPDATE tblmesas sET ESTADO= -1, CUENTAS=" + Cuentas + " WHERE COD_MESA='" + Escapa(idMesa) + "'";
            if (objBD.ejecuta(sqlSentencia) == true)
            {
                // HORA_LL and HORA_SAL both receive the same time, with NUM_PERS 1, CONSUMO 0 and
                // an empty REF_DOC.
                sqlSentencia = "INSERT INTO tblPersxMesa (FEC_APE, MESA, HORA_LL, HORA_SAL, NUM_PERS, CONSUMO, REF_DOC) VALUES ('" + fecha + "', '" + Escapa(idMesa) + "', '" + hora + "', '" + hora + "', 1, 0, '')";
                if (objBD.ejecuta(sqlSentencia) == true)
                {
                    // IdRespuesta "0" with an empty message is returned only when both the update
                    // and the insert succeeded.
                    objMensaje.IdRespuesta = "0";
                    objMensaje.Mensaje = "";
                }
                else
                {
                    objMensaje.IdRespuesta = "1";
                    objMensaje.Mensaje = objBD.mensaje;
                }
            }
            else
            {
                objMensaje.IdRespuesta = "1";
                objMensaje.Mensaje = objBD.mensaje;
            }
            // This is the only method here that serializes with indented formatting. The others
            // return compact JSON.
            string JSONresult = JsonConvert.SerializeObject(objMensaje, Newtonsoft.Json.Formatting.Indented);
            return JSONresult;
        }

        /// <summary>
        /// Metodo Rest en el cual nos permite optener las areas y mesas de nuestro restaurante
        /// </summary>
        /// <returns></returns>
        public string AreasYMesas()
        {
            clsBaseDatos objBD = new clsBaseDatos();
            DataTable dtArea = new DataTable();
            string mensaje = "", idrespuesta = "0", sqlSentencia = "SELECT * FROM tblareasmesas ORDER BY COD_AREA;", JSONresult;
            List<Area> AreaList = new List<Area>();
            DataTable dtMesas = new DataTable();

            // Runs one query for the areas, then one more query per area for its tables. An area
            // with no tables still appears, with an empty Mesas list.
            dtArea = objBD.datatableBD(sqlSentencia);
            foreach (DataRow drArea in dtArea.Rows)
            {
                // COD_AREA is taken from the area row and concatenated without quotes, so the
                // statement relies on it being numeric text.
                sqlSentencia = "SELECT * FROM tblmesas WHERE  COD_AREA = " + drArea["COD_AREA"].ToString() + " ORDER BY ORDEN_MES;";

                dtMesas = objBD.datatableBD(sqlSentencia);
                List<Mesa> MesaList = new List<Mesa>();
                foreach (DataRow drMesa in dtMesas.Rows)
                {
                    // Convert.ToInt32 on ESTADO and CUENTAS throws when a column is null or
                    // non-numeric, because DBNull gives an empty string. Nothing here catches that
                    // exception, so it reaches the caller.
                    MesaList.Add(new Mesa
                    {
                        codigo = drMesa["COD_MESA"].ToString(),
                        descripcion = drMesa["DES_MES"].ToString(),
                        estado = Convert.ToInt32(drMesa["ESTADO"].ToString()),
                        numeroCuentas = Convert.ToInt32(drMesa["CUENTAS"].ToString())
                    });
                }

                AreaList.Add(new Area
                {
                    area = drArea["DES_AREA"].ToString(),
                    codigo = drArea["COD_AREA"].ToString(),
                    Mesas = MesaList
                });
            }

            JSONresult = JsonConvert.SerializeObject(AreaList);
            return JSONresult;
        }

        /// <summary>
        /// Permite optener el total de todas las cuentas activas de  la mesa
        /// </summary>
        /// <param name="idMesa">Codigo de la mesa</param>
        /// <returns></returns>
        public string Total(string idMesa)
        {
            clsBaseDatos objBD = new clsBaseDatos();
            string sqlSentencia, mensaje = "", idrespuesta = "", total = "";
            DataTable dtCuenta = new DataTable();
            DataRow dr;
            List<cuentas> CuentasList = new List<cuentas>();
            total objrespuesta = new total();

            // An aggregate with no GROUP BY returns one row even when no lines match. SUM over no
            // rows is NULL there, and its ToString is "". That is why the check at 134 tests for
            // an empty string rather than for zero rows.
            sqlSentencia = "SELECT SUM(PRE_IVA * CAN_PRO) as total FROM tblRenMesas WHERE COD_MESA='" + Escapa(idMesa) + "';";

            dtCuenta = objBD.datatableBD(sqlSentencia);

            // Gives one row per account number. Example: account 1 has 2 units at 50 and account 2
            // has 1 unit at 30. The result is two cuentas entries with totals 100 and 30, while
            // the query at 116 gives 130.
            sqlSentencia = "SELECT NUM_CTA, SUM(PRE_IVA * CAN_PRO) as total FROM tblRenMesas WHERE COD_MESA='" + Escapa(idMesa) + "' group by NUM_CTA;";
            DataTable dtTotalCuenta = new DataTable();
            dtTotalCuenta = objBD.datatableBD(sqlSentencia);
            foreach (DataRow drTotalCuenta in dtTotalCuenta.Rows)
            {
                CuentasList.Add(new cuentas
                {
                    cuenta = drTotalCuenta["NUM_CTA"].ToString(),
                    total = drTotalCuenta["total"].ToString()
                });
            }

            // Response codes: "0" when a total exists, "2" when the aggregate row came back with
            // an empty total (no lines for the table), "1" when no row came back at all. Both
            // non-zero cases report totales "0.00".
            if (dtCuenta.Rows.Count > 0)
            {
                if (dtCuenta.Rows[0]["total"].ToString() != "")
                {
                    idrespuesta = "0";
                    mensaje = "";
                    total = dtCuenta.Rows[0]["total"].ToString();
                }
                else
                {
                    total = "0.00";
                    idrespuesta = "";
                    mensaje = "La mesa no cuenta con una cuenta.";
                    idrespuesta = "2";
                }
            }
            else
            {
                total = "0.00";
                idrespuesta = "";
                mensaje = "La mesa no cuenta con una cuenta.";
                idrespuesta = "1";
            }

            objrespuesta.codigo = idrespuesta;
            objrespuesta.totales = total;
            objrespuesta.mensaje = mensaje;
            objrespuesta.ListasCuenta = CuentasList;

            string JSONresult = JsonConvert.SerializeObject(objrespuesta);
            return JSONresult;
        }

        /// <summary>
        /// Builds the same totals and codes as Total. In addition, each account carries its line
        /// items, read with one query per account, in NUM_REN order.
        /// </summary>
        public string TotalCuenta(string idMesa)
        {
            clsBaseDatos objBD = new clsBaseDatos();
            string sqlSentencia, mensaje = "", idrespuesta = "", total = "";
            DataTable dtCuenta = new DataTable();
            DataRow dr, drPartidas;
            List<cuentas> CuentasList = new List<cuentas>();
            total objrespuesta = new total();

            sqlSentencia = "SELECT SUM(PRE_IVA * CAN_PRO) as total FROM tblRenMesas WHERE COD_MESA='" + Escapa(idMesa) + "';";

            dtCuenta = objBD.datatableBD(sqlSentencia);

            sqlSentencia = "SELECT NUM_CTA, SUM(PRE_IVA * CAN_PRO) as total FROM tblRenMesas WHERE COD_MESA='" + Escapa(idMesa) + "' group by NUM_CTA;";
            DataTable dtTotalCuenta = new DataTable();
            dtTotalCuenta = objBD.datatableBD(sqlSentencia);
            DataTable dtTotalPartida = new DataTable();
            List<articulos> ArticuloList = new List<articulos>();

            foreach (DataRow drTotalCuenta in dtTotalCuenta.Rows)
            {
                // A new list is made for each account so that accounts do not share the same item
                // collection.
                ArticuloList = new List<articulos>();
                // NUM_CTA comes from the grouped row and is quoted here as text, unlike COD_AREA
                // in AreasYMesas.
                sqlSentencia = "SELECT DES_PRO, CAN_PRO, (PRE_IVA * CAN_PRO) as PREIVA FROM tblRenMesas WHERE COD_MESA='" + Escapa(idMesa) + "' AND NUM_CTA = '" + drTotalCuenta["NUM_CTA"].ToString() + "' order by NUM_REN ASC;";
                dtTotalPartida = objBD.datatableBD(sqlSentencia);
                foreach (DataRow drTotalPartida in dtTotalPartida.Rows)
                {
                    ArticuloList.Add(new articulos
                    {
                        articulo = drTotalPartida["DES_PRO"].ToString(),
                        precio = drTotalPartida["PREIVA"].ToString(),
                        cantidad = Convert.ToDecimal(drTotalPartida["CAN_PRO"].ToString())
                    });
                }

                CuentasList.Add(new cuentas
                {
                    cuenta = drTotalCuenta["NUM_CTA"].ToString(),
                    total = drTotalCuenta["total"].ToString(),
                    ListasArticulo = ArticuloList
                });
            }

            // Same three-way code selection as in Total. Only the top-level total decides the
            // code; the per-account list is filled either way.
            if (dtCuenta.Rows.Count > 0)
            {
                if (dtCuenta.Rows[0]["total"].ToString() != "")
                {
                    idrespuesta = "0";
                    mensaje = "";
                    total = dtCuenta.Rows[0]["total"].ToString();
                }
                else
                {
                    total = "0.00";
                    idrespuesta = "";
                    mensaje = "La mesa no cuenta con una cuenta.";
                    idrespuesta = "2";
                }
            }
            else
            {
                total = "0.00";
                idrespuesta = "";
                mensaje = "La mesa no cuenta con una cuenta.";
                idrespuesta = "1";
            }

            objrespuesta.codigo = idrespuesta;
            objrespuesta.totales = total;
            objrespuesta.mensaje = mensaje;
            objrespuesta.ListasCuenta = CuentasList;

            string JSONresult = JsonConvert.SerializeObject(objrespuesta);
            return JSONresult;
        }

        /// <summary>
        /// Optiene todas las cartas de la lista de precios del restaurante
        /// </summary>
        /// <returns></returns>
        public string ObtenerCartas()
        {
            clsBaseDatos objBD = new clsBaseDatos();
            PS_ControlPrecios.DevuelvePrecios objPrecios = new PS_ControlPrecios.DevuelvePrecios();
            // Reads every carta ordered by ORDEN_CARTA and returns only its id and description.
            // Groups and dishes come from ObtenerGrupos.
            DataTable dtGrupos = objBD.datatableBD("SELECT * FROM tblcartas order by ORDEN_CARTA;");
            string mensaje, JSONresult;

            List<Carta.Cartas> CartaList = new List<Carta.Cartas>();
            foreach (DataRow drGrupo in dtGrupos.Rows)
            {
                // COD_CARTA must parse as an int, otherwise Convert.ToInt32 throws out of the
                // method.
                CartaList.Add(new Carta.Cartas
                { id = Convert.ToInt32(drGrupo["COD_CARTA"].ToString()), descripcion = drGrupo["DES_CARTA"].ToString() });
            }



            JSONresult = JsonConvert.SerializeObject(CartaList);
            // The serialized list is written to the log file before it is returned, so the file
            // holds the last response produced.
            GuardaBitacora(@"C:\temp\ObtenerCartasR.txt", JSONresult);
            return JSONresult;
        }

        /// <summary>
        /// Obtiene los grupos de la carta y despues los platillos de cada grupo.
        /// </summary>
        /// <param name="idCarta">El id de la carta a obtener</param>
        /// <returns></returns>
        public string ObtenerGrupos(string idCarta)
        {
            clsBaseDatos objBD = new clsBaseDatos();
            string mensaje = "";
            PS_ControlPrecios.DevuelvePrecios objPrecios = new PS_ControlPrecios.DevuelvePrecios();
            // Selects the single carta whose COD_CARTA matches the id. If no carta matches, the
            // loop does nothing and an empty JSON array is returned.
            DataTable dtGrupos = objBD.datatableBD("SELECT * FROM tblcartas WHERE COD_CARTA='" + Escapa(idCarta) + "';");
            List<Carta.Cartas> CartaList = new List<Carta.Cartas>();
            List<Carta.Grupos> GruposList = new List<Carta.Grupos>();
            DataTable dtGruposPven;
            foreach (DataRow drGrupo in dtGrupos.Rows)
            {
                // The carta code is concatenated without quotes. Groups are read in ORD_GPO order,
                // and each one later adds one Grupos entry with its dishes.
                string consulta = "SELECT * FROM tblgrupospvenc WHERE COD_CARTA = " + drGrupo["COD_CARTA"].ToString() + " order by ORD_GPO;";
                dtGruposPven = objBD.datatableBD(consulta);
                foreach (DataRow drGrupos in dtGruposPven.Rows)
                {
                    // Each group line is joined to its unit row and its article row. Only units
                    // with EQV_UND = 1 are kept, and the dishes are ordered by description.
                    string sqlsentencia = "SELECT a.COD1_ART, b.COD_UND, c.DES1_ART, c.ARCHIVO, c.ART_PAQ, c.IMGBIT_ART FROM tblgrupospvren as a INNER JOIN tblundcospreart as b ON a.COD1_ART = b.COD1_ART AND a.COD_UND = b.COD_UND INNER JOIN tblcatarticulos as c ON a.COD1_ART = c.COD1_ART WHERE COD_GPO = " + drGrupos["COD_GPO"].ToString() + " AND b.EQV_UND = 1 order by DES1_ART; ";
                    DataTable dtpersvren = objBD.datatableBD(sqlsentencia);
                    List<Platillos> PlatillosList = new List<Platillos>();

                    string img = "";
                    foreach (DataRow drPlatillo in dtpersvren.Rows)
                    {
                        // img is reset for each dish, so a failed lookup never carries over the
                        // previous dish's image.
                        img = "";

                        // Any exception from imagenArt falls back to imgPredeterminada. That field
                        // holds whatever default image the most recent imagenArt call loaded.
                        try
                        {
                            img = imagenArt(drPlatillo["ARCHIVO"].ToString(), drPlatillo["IMGBIT_ART"].ToString(), drPlatillo["COD1_ART"].ToString());
                            
                        }
                        catch (Exception e)
                        {
                            img = this.imgPredeterminada;
                        
                        }
                        // The price is computed into objPrecios, and PrecioConImpuestos is read
                        // from it at 327. The same objPrecios instance serves every dish, so the
                        // value read is the one this call leaves. mensaje is passed by reference
                        // and receives the call's message.
                        objPrecios.DevuelvePrecio(clsBaseDatos.cxnBD, ref mensaje, drPlatillo["COD1_ART"].ToString(), 1, "", 1, 0, false, true);
                        // Looks up the article together with its package header in tblEncPaquetes.
                        // An article with no header row gives zero rows and stays non-modifiable.
                        DataTable dtModificador = objBD.datatableBD(" SELECT "
                            + " c.COD1_ART,  "
                                + "c.ART_PAQ, "
                                + "d.REC_MODIF "
                                + "FROM "
                                + " tblcatarticulos as c "
                                + " INNER JOIN tblEncPaquetes as d ON c.COD1_ART = d.COD1_PAQ   "
                                + "WHERE COD1_ART = '" + drPlatillo["COD1_ART"].ToString() + "';");
                        int modificable = 0;
                        if (dtModificador.Rows.Count > 0)
                        {

                            // Only the first row is checked. modificable becomes 1 only when both
                            // ART_PAQ and REC_MODIF differ from "0"; for example, ART_PAQ "1" with
                            // REC_MODIF "0" leaves it at 0.
                            if (dtModificador.Rows[0]["ART_PAQ"].ToString() != "0" && dtModificador.Rows[0]["REC_MODIF"].ToString() != "0")
                            {
                                modificable = 1;
                            }
                        }
                        PlatillosList.Add(new Platillos
                        {
                            id = drPlatillo["COD1_ART"].ToString(),
                            descripcion = drPlatillo["DES1_ART"].ToString(),
                            imagen = img,
                            precio = objPrecios.PrecioConImpuestos,
                            modificable = modificable,
                            unidad = drPlatillo["COD_UND"].ToString(),
                        });
                            
                    }

                    GruposList.Add(new Grupos
                    {
                        id = Convert.ToInt32(drGrupos["COD_GPO"].ToString()),
                        descripcion = drGrupos["DES_GPO"].ToString(),
                        Platillos = PlatillosList
                    });
                }
            }
            // The response is the flat list of groups, each with its dishes. The carta itself does
            // not appear in the JSON.
            string JSONresult = JsonConvert.SerializeObject(GruposList);

            GuardaBitacora(@"C:\temp\ListaCartaR.txt", JSONresult);

            return JSONresult;
        }

        /// <summary>
        /// Nos busca una mesa en el restaurante
        /// </summary>
        /// <param name="idMesa">Id de la mesa a buscar</param>
        /// <returns></returns>
        public string BuscaMesa(string idMesa)
        {
            clsBaseDatos objBD = new clsBaseDatos();
            clsListaCuenta mesas = new clsListaCuenta();
            DataTable dtMesa;

            string cadSelect = "SELECT * FROM tblMesas where COD_MESA = '" + Escapa(idMesa) + "';";
            dtMesa = objBD.datatableBD(cadSelect);
            clsRespuestaPedido Respuesta = new clsRespuestaPedido();

            // When a match is found, CodMesa is taken from the stored row, not from the argument.
            // When none is found, the message includes the code exactly as received.
            if (dtMesa.Rows.Count > 0)
            {
                Respuesta.Codigo = "0";
                Respuesta.Mensaje = "";
                Respuesta.CodMesa = dtMesa.Rows[0]["COD_MESA"].ToString();
                
            }
            else
            {
                Respuesta.Codigo = "1";
                Respuesta.Mensaje = "No existe la mesa con el código " + idMesa;
            }
            string serializedResult = Newtonsoft.Json.JsonConvert.SerializeObject(Respuesta);
            GuardaBitacora(@"C:\temp\BuscaMesaR.txt", serializedResult);
            return serializedResult;
        }

        /// <summary>
        /// Metodo que actualiza la referencia bancaria en un pedido
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public string ActualizaReferencia(string json)
        {
            GuardaBitacora(@"C:\temp\ActualizaReferencia.txt", json);
            string sqlSelect = "";
            string mensaje = "";
            string codigo = "0";
            // The culture is set to es-MX on the current thread before parsing, so number and date
            // handling in the rest of this call follows that culture.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("es-MX", false);
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("es-MX", false);

            clsBaseDatos objBD = new clsBaseDatos();
            DataTable dtDatos = new DataTable();
            clsRespuestaNormal respuesta = new clsRespuestaNormal();
            string status_pedido = "";
            string log = "";
            try
            {

                // Parsing the JSON happens inside the try. Any exception from here to the update
                // is returned as codigo "2" with the exception message.
                clsActualizaReferencia actualizaRef = new clsActualizaReferencia(json);
                log = "Folio: " + actualizaRef.folio + Environment.NewLine;

                // stringValor reads the current STS_PED of the order. The branch below depends on
                // it.
                status_pedido = objBD.stringValor("SELECT STS_PED FROM tblEncPedidosRest WHERE FOL_PED ='" + Escapa(actualizaRef.folio) + "'");
                log = log + "Estatus: " + status_pedido + Environment.NewLine;
                // For status "6" only FOL_REF is stored; any other status also moves the order to
                // 13. In ConsultaPedidos, code 6 reads as "no aplicado" and code 13 as
                // "entregado".
                if (status_pedido == "6")
                {
                    sqlSelect = "UPDATE tblEncPedidosRest SET FOL_REF ='" + Escapa(actualizaRef.numeroAutorizado) + "' WHERE FOL_PED='" + Escapa(actualizaRef.folio) + "';";
                }else
                {
                    sqlSelect = "UPDATE tblEncPedidosRest SET FOL_REF ='" + Escapa(actualizaRef.numeroAutorizado) + "', STS_PED = 13  WHERE FOL_PED='" + Escapa(actualizaRef.folio) + "';";

                }
               
                log = log + "Sentencia: " + sqlSelect + Environment.NewLine;
                // A false from ejecuta returns codigo "1" with the database message, while success
                // returns "0" with "Folio Actualizado".
                if (objBD.ejecuta(sqlSelect))
                {
                    codigo = "0";
                    mensaje = "Folio Actualizado";
                }
                else
                {
                    codigo = "1";
                    mensaje = objBD.mensaje;
                }

            }
            catch (Exception ex)
            {
                codigo = "2";
                mensaje = ex.Message;
            }
            finally
            {
                // Runs in finally, so the response always carries the codigo and mensaje set by
                // whichever path ran last.
                respuesta.Codigo = codigo;
                respuesta.Mensaje = mensaje;

            }
            string serializedResult = Newtonsoft.Json.JsonConvert.SerializeObject(respuesta);
            GuardaBitacora(@"C:\temp\ActualizaReferenciaR.txt", serializedResult);
            return serializedResult;
        }
        /// <summary>
        /// Metodo que verifica si un cliente existe en la tabla de clientes
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public string BuscaCliente(string json)
        {
            GuardaBitacora(@"C:\temp\BuscaCliente.txt", json);
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("es-MX", false);
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("es-MX", false);
            String sqlSelect = "";
            string mensaje = "";
            string codigo = "0";

            clsBaseDatos objBD = new clsBaseDatos();
            DataTable dtDatos = new DataTable();
            DataTable dterrores = new DataTable();
            clsRespuestaCliente respuesta = new clsRespuestaCliente();

            // The request is parsed before the try block. An exception while reading the JSON
            // therefore leaves the method instead of becoming codigo "2".
            clsCliente datosCliente = new clsCliente(json);
            clsCliente datosClienteSalida = new clsCliente();

            try
            {

                sqlSelect = "SELECT * FROM  tblCatClientes WHERE COD_CLI = '" + Escapa(datosCliente.COD_CLI) + "'";
                dtDatos = objBD.datatableBD(sqlSelect);
                // Ten fields are copied from the first matching row. When no row matches,
                // DatosCliente is still sent, as an empty clsCliente, with codigo "1".
                if (dtDatos.Rows.Count > 0)
                {
                    datosClienteSalida.COD_CLI = dtDatos.Rows[0]["COD_CLI"].ToString();
                    datosClienteSalida.NOM_CLI = dtDatos.Rows[0]["NOM_CLI"].ToString();
                    datosClienteSalida.CALL_NUM = dtDatos.Rows[0]["CALL_NUM"].ToString();
                    datosClienteSalida.COL_CLI = dtDatos.Rows[0]["COL_CLI"].ToString();
                    datosClienteSalida.TEL1_CLI = dtDatos.Rows[0]["TEL1_CLI"].ToString();
                    datosClienteSalida.RFC_CLI= dtDatos.Rows[0]["RFC_CLI"].ToString();
                    datosClienteSalida.NUM_EXT = dtDatos.Rows[0]["NUM_EXT"].ToString();
                    datosClienteSalida.NUM_INT = dtDatos.Rows[0]["NUM_INT"].ToString();
                    datosClienteSalida.COP_CLI = dtDatos.Rows[0]["COP_CLI"].ToString();
                    datosClienteSalida.MAIL_CLI = dtDatos.Rows[0]["MAIL_CLI"].ToString();
                }else
                {
                    
                    codigo = "1";
                    mensaje = "No existe el cliente.";
                }

            }
            catch (Exception ex)
            {

                mensaje = ex.Message;
                codigo = "2";
            }
            finally
            {
                respuesta.Codigo = codigo;
                respuesta.Mensaje = mensaje;
                respuesta.DatosCliente = datosClienteSalida;
            }
            string serializedResult = Newtonsoft.Json.JsonConvert.SerializeObject(respuesta);
            GuardaBitacora(@"C:\temp\BuscaClienteR.txt", serializedResult);
            return serializedResult;
        }

        /// <summary>
        /// Registers a customer when its code is not yet in tblCatClientes. It returns the customer
        /// code as a plain string rather than a JSON object. An empty string means the insert or a
        /// lookup failed, and an already existing customer returns its code unchanged without any
        /// update.
        /// </summary>
        public string GuardaCliente(string json)
        {
            GuardaBitacora(@"C:\temp\GuardaCliente.txt", json);
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("es-MX", false);
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("es-MX", false);
            String sqlSelect = "";
            string mensaje = "";
            string codigo = "0";
            string fecha_hoy = DateTime.Now.ToString("yyyyMMdd");
            clsBaseDatos objBD = new clsBaseDatos();
            DataTable dtDatos = new DataTable();
            DataTable dterrores = new DataTable();
            DataTable dtEmpresa = new DataTable();

            clsCliente datosCliente = new clsCliente(json);

            try
            {
                // An empty COD_CLI is replaced by the phone number. For example, COD_CLI "" with
                // TEL1_CLI "123" registers and returns the code "123".
                if (datosCliente.COD_CLI.Length == 0)
                {
                    datosCliente.COD_CLI = datosCliente.TEL1_CLI;
                }

                    sqlSelect = "SELECT * FROM  tblCatClientes WHERE COD_CLI = '" + Escapa(datosCliente.COD_CLI) + "'";
                    dtDatos = objBD.datatableBD(sqlSelect);
                    sqlSelect = "SELECT * FROM tblEmpresa WHERE COD_EMPRESA = 1;";
                    dtEmpresa = objBD.datatableBD(sqlSelect);
                    // The "agrupacion" setting and the grupo value read with it are both
                    // concatenated without quotes, here and in the insert at 548, so both must be
                    // numeric text. A missing setting throws, which the catch turns into an empty
                    // code.
                    string agrupacion = System.Configuration.ConfigurationSettings.AppSettings["agrupacion"].ToString();
                    string grupo = objBD.stringValor("SELECT COD_GPO FROM  tblCatAgrupacionCte WHERE COD_AGR =" + agrupacion);
                if (dtDatos.Rows.Count == 0)
                {
                    sqlSelect = "INSERT INTO tblCatClientes("
                        + "COD_CLI, NOM_CLI, CALL_NUM, COL_CLI, COP_CLI, COD_CID, COD_EST, COD_PAIS, TEL1_CLI, TEL2_CLI, FAX_CLI, MAIL_CLI, RFC_CLI, CURP_CLI, GPO_CLI, LIM_CRE, PLA_CRE, POR_DES, COD_STS, ARCHIVO, COD_RUTA, COD_LISTA, CONTACTO1, PUESTO1, CONTACTO2, PUESTO2, CONTACTO3, PUESTO3, CONTACTO4, PUESTO4, FEC_ING, FEC_UVEN, FEC_UPAG, FEC_LCRE, SAL_CLI, METODO_PAGO, CUENTA_PAGO, NUM_EXT, NUM_INT, MAIL_CFD, NOM_COM, DP_CLI, RIF_CFDI, ID_CTAPAGO, CVE_ORIGDES, GPS_COORD, REGIMEN, SUBCUENTA) VALUES('"
                        + Escapa(datosCliente.COD_CLI) + "', '" + Escapa(datosCliente.NOM_CLI) + "', '" + Escapa(datosCliente.CALL_NUM) + "', '" + Escapa(datosCliente.COL_CLI)
                        + "', '" + Escapa(datosCliente.COP_CLI) + "', '" + dtEmpresa.Rows[0]["COD_CD"].ToString() + "', '" + dtEmpresa.Rows[0]["COD_EDO"].ToString()
                        + "', '" + dtEmpresa.Rows[0]["COD_PAIS"].ToString() + "', '" + Escapa(datosCliente.TEL1_CLI) + "', '', '', '', '" + Escapa(datosCliente.RFC_CLI) + "', '', '0', 0, 0, 0, 1, '', '' , 1, '', '', '', '', '', '', '', '', '" + fecha_hoy + "', '" + fecha_hoy
                        + "', '" + fecha_hoy + "', '" + fecha_hoy + "', 0, 1, '', '" + Escapa(datosCliente.NUM_EXT)
                        + "', '" + Escapa(datosCliente.NUM_INT) + "', '', '', '', '',0, '', '', '', '');";

                    // The customer insert and the group link are sent as one batch through a
                    // single ejecuta call. A false result clears the code so that the caller sees
                    // failure.
                    sqlSelect = sqlSelect + "  INSERT INTO tblGpoClientes (COD_CLI, COD_GPO, COD_AGR) values ('" + Escapa(datosCliente.COD_CLI) + "'," + grupo + "," + agrupacion + ");";
                    if (!objBD.ejecuta(sqlSelect))
                    {
                        datosCliente.COD_CLI = "";
                    }
                }

            }
            catch (Exception ex)
            {
                string des= ex.Message;
                // The exception text stays in a local variable. The caller only sees the empty
                // code.
                datosCliente.COD_CLI = "";
            }
            return datosCliente.COD_CLI ;
        }
        public string ConsultaPedidos(string json)
        {
            GuardaBitacora(@"C:\temp\ConsultaPedidosPeticion.txt", json);
            string sqlSelect = "";
            string mensaje = "";
            string codigo = "0";
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("es-MX", false);
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("es-MX", false);


            clsBaseDatos objBD = new clsBaseDatos();
            DataTable dtDatos = new DataTable();
            List<clsFoliosPedidos> foliosList = new List<clsFoliosPedidos>();
            clsRespuestaBusquedaPedido respuesta = new clsRespuestaBusquedaPedido();
            try { 
            
                clsBuscaPedidos buscaPedido = new clsBuscaPedidos(json);
                // Lists the customer's orders with TIPO_PED 4 whose status is neither 2 nor 4. For
                // each order, the loop then reads its lines, the modifiers of each line and the
                // customer's name and mail.
                sqlSelect = "SELECT FOL_PED, COD_CLI, STS_PED, TOT_PED, FOL_REF, TIPO_PED, TIPO_ENTREGA FROM tblEncPedidosRest WHERE COD_CLI='" + Escapa(buscaPedido.CodCliente) + "' AND STS_PED NOT IN (2, 4) AND TIPO_PED = 4;";
                dtDatos = objBD.datatableBD(sqlSelect);

                if (dtDatos.Rows.Count > 0)
                {
                    string estatus = "";
                    foreach (DataRow drDatos in dtDatos.Rows)
                    {
                        estatus = "";
                        List<clsFoliosPedidosPartidas> partidaList = new List<clsFoliosPedidosPartidas>();
                        DataTable dtPartidas;
                        sqlSelect = "SELECT a.COD1_ART, a.COD_UND, a.PRE_ART, b.DES1_ART, a.CAN_PRE, a.PCIO_UNI, b.ARCHIVO, b.IMGBIT_ART FROm tblRenPedidosRest as a INNER JOIN tblcatarticulos as b ON a.COD1_ART = b.COD1_ART WHERE a.FOL_PED = '" + drDatos["FOL_PED"].ToString() + "';";
                        dtPartidas = objBD.datatableBD(sqlSelect);
                        string imgbit_art = "";

                        foreach (DataRow drPartidas in dtPartidas.Rows)
                        {
                            imgbit_art = "";
                            // The "Imagen" setting is read for every line. Images are encoded only
                            // when it is 0; otherwise Imagen stays empty. Unlike ObtenerGrupos, an
                            // exception from imagenArt here ends the whole request with codigo
                            // "2".
                            if (Convert.ToInt32(System.Configuration.ConfigurationSettings.AppSettings["Imagen"].ToString()) == 0)
                            {
                                imgbit_art = imagenArt(drPartidas["ARCHIVO"].ToString(), drPartidas["IMGBIT_ART"].ToString(), drPartidas["COD1_ART"].ToString());
                            }

                            // Reads the ingredients recorded for this article within this order.
                            // The condition INGREDIENTE <> COD1_ART drops the row in which the
                            // article lists itself.
                            sqlSelect = "SELECT a.INGREDIENTE, b.DES1_ART, a.CANT_ING  FROM tblModifComanda as  a INNER JOIN tblCatArticulos as b ON a.INGREDIENTE = b.COD1_ART WHERE a.COD1_ART = '" + drPartidas["COD1_ART"].ToString() + "'  AND a.INGREDIENTE <> '" + drPartidas["COD1_ART"].ToString() + "' AND a.FOLIO = '" + drDatos["FOL_PED"].ToString() + "'";
                            DataTable dtIngredientesModif = objBD.datatableBD(sqlSelect);
                            List<clsModificadorIngredieinte> ingredientesList = new List<clsModificadorIngredieinte>();
                            foreach (DataRow drIngredientes in dtIngredientesModif.Rows)
                            {
                                ingredientesList.Add(new clsModificadorIngredieinte{
                                    Codigo = drIngredientes["INGREDIENTE"].ToString(),
                                    Descripcion = drIngredientes["DES1_ART"].ToString(),
                                    Cantidad = Convert.ToDecimal(drIngredientes["CANT_ING"].ToString())
                                });
                            }

                            partidaList.Add(new clsFoliosPedidosPartidas
                            {
                                Cantidad = drPartidas["CAN_PRE"].ToString(),
                                Codigo = drPartidas["COD1_ART"].ToString(),
                                Descripcion = drPartidas["DES1_ART"].ToString(),
                                Unidad = drPartidas["COD_UND"].ToString(),
                                Precio = drPartidas["PCIO_UNI"].ToString(),
                                Imagen = imgbit_art,
                                ModificadoresIng = ingredientesList
                            });
                        }
                        // Maps the status code to a description. Any code not listed, for example
                        // 5, leaves DesEstatus as an empty string.
                        switch (drDatos["STS_PED"].ToString())
                        {
                            case "6":
                                estatus = "no aplicado";
                                break;
                            case "11":
                                estatus = "surtido";
                                break;
                            case "12":
                                estatus = "en ruta";
                                break;
                            case "13":
                                estatus = "entregado";
                                break;
                            case "14":
                                estatus = "en preparacion";
                                break;
                        }

                        // The customer is looked up once per order. A missing customer row gives
                        // an empty NombreCli and MailCli rather than an exception.
                        sqlSelect = "SELECT NOM_CLI, MAIL_CLI FROm tblcatclientes WHERE COD_CLI = '" + drDatos["COD_CLI"].ToString() + "';";
                        DataTable dtCliente;
                        dtCliente = objBD.datatableBD(sqlSelect);
                        foliosList.Add(new clsFoliosPedidos
                        {
                            Folio = drDatos["FOL_PED"].ToString(),
                            FolioAdicional = drDatos["FOL_REF"].ToString(),
                            IdEstatus = drDatos["STS_PED"].ToString(),
                            DesEstatus = estatus,
                            Total = drDatos["TOT_PED"].ToString(),
                            Partidas = partidaList,
                            CodigoCli= drDatos["COD_CLI"].ToString(),
                            NombreCli = dtCliente.Rows.Count == 0 ? "" : dtCliente.Rows[0]["NOM_CLI"].ToString(),
                            MailCli = dtCliente.Rows.Count == 0 ? "" : dtCliente.Rows[0]["MAIL_CLI"].ToString(),
                            Tipo = drDatos["TIPO_ENTREGA"].ToString()
                        });

                    }
                }else
                {
                    // With no matching orders the response has codigo "1" and an empty Folios
                    // list. The list is never null, because finally always assigns it.
                    codigo = "1";
                    mensaje = "No existen folios";
                }

            }
            catch (Exception ex)
            {
                codigo = "2";
                mensaje = ex.Message;
            }
            finally
            {
                respuesta.Codigo = codigo;

                respuesta.Mensaje = mensaje;
                respuesta.Folios = foliosList;
            }
            
            string serializedResult = Newtonsoft.Json.JsonConvert.SerializeObject(respuesta);
            GuardaBitacora(@"C:\temp\ConsultaRespuesta.txt", serializedResult);
            return serializedResult;
        }


        /// <summary>
        /// Passes the terminal and transaction numbers to the external PSServicio client and
        /// returns its reply string unchanged. If the call throws, the exception message is
        /// returned and logged in place of the reply.
        /// </summary>
        public string BuscaTransaccion(string json)
        {
            GuardaBitacora(@"C:\temp\BuscaTransaccionPeticion.txt", json);
            clsBaseDatos objBD = new clsBaseDatos();
            clsBuscaTransasccion datos = new clsBuscaTransasccion(json);
            PS_PagoCuenta.PSServicio.PSServiciosClient psServicios = new PS_PagoCuenta.PSServicio.PSServiciosClient();

       
            DataTable dtPartidasPaquete = new DataTable();
            string rslt = "";
            try
            {
                rslt= psServicios.BuscaPeticion(datos.NUM_TERMINAL, datos.NUM_TRANSAC);
            }
            catch (Exception e)
            {
                rslt = e.Message;
            }
           
            GuardaBitacora(@"C:\temp\BuscaTransaccionRespuesta.txt", rslt);
            return rslt;
        }

        /// <summary>
        /// Returns an article image as a base64 string. The sources are tried in order: the ARCHIVO
        /// file path, then the IMGBIT_ART column, then the imgPredeterminada default. Any exception
        /// also yields the default.
        /// </summary>
        private string imagenArt(string archivo, string imgbit_art, string art)
        {
            string img = "";
            string sqlSelect = "";
            Image imagen;
            clsBaseDatos objBD = new clsBaseDatos();
            try
            {

                    // On every call, a non-empty "ruta" setting reloads the default image from
                    // that file and re-encodes it into the shared imgPredeterminada field. Callers
                    // such as ObtenerGrupos use that field as their own fallback afterwards.
                    string ruta = System.Configuration.ConfigurationSettings.AppSettings["ruta"].ToString();
                if (ruta.Length > 0)
                {
                    Image imagenOriginal;
                    byte[] convertirByte;
                    imagenOriginal = Image.FromFile(ruta);
                    convertirByte = ConvierteImagenABytes(imagenOriginal);
                    // Each Image is disposed right after it is converted to bytes, which releases
                    // the handle on the file before the next file is opened.
                    imagenOriginal.Dispose();
                    imgPredeterminada = Convert.ToBase64String(convertirByte);

                    
                    
                }
                if (archivo.Length > 0)
                {
                    // Image.FromFile throws when the file is missing or is not a readable image.
                    // The catch at 785 then returns the default.
                    imagen = Image.FromFile(archivo);
                    byte[] imagenEnByte = ConvierteImagenABytes(imagen);
                    imagen.Dispose();

                    // "System.Byte[]" is the text that a byte array yields from ToString. Image
                    // values equal to that text are treated as having no image and get the
                    // default.
                    if (Convert.ToBase64String(imagenEnByte) != "System.Byte[]")
                    {
                        img = Convert.ToBase64String(imagenEnByte);
                    }
                    else
                    {
                        img = imgPredeterminada;
                    }
                }
                else if (imgbit_art.Length > 0)
                {
                    // On MySQL the stored image is read again, cast to CHAR, so that it comes back
                    // as text. On other databases the imgbit_art value passed in is used as it is.
                    if (clsBaseDatos.tipo == "MySQL")
                    {
                        sqlSelect = "SELECT CAST( IMGBIT_ART AS CHAR(1000000) CHARACTER SET utf8) FROM tblCatArticulos WHERE COD1_ART = '" + art + "';";
                        string imgarticulo = objBD.stringValor(sqlSelect);
                        // An empty or "System.Byte[]" result from the MySQL read falls back to the
                        // default image.
                        if (imgarticulo.Length > 0 && imgarticulo != "System.Byte[]")
                        {
                            img = imgarticulo;
                        }
                        else
                        {
                            img = imgPredeterminada;
                        }
                    }
                    else
                    {
                        if (imgbit_art != "System.Byte[]")
                        {
                            img = imgbit_art;
                        }
                        else
                        {
                            img = imgPredeterminada;
                        }
                    }
                }
                else
                {
                    
                        img = imgPredeterminada;
                    
                }
            }
            catch (Exception ex)
            {
                img = imgPredeterminada;
            }
            return img;
        }

        /// <summary>
        /// Escapa un valor de texto para poder incluirlo entre comillas simples en una sentencia SQL
        /// </summary>
        /// <param name="valor">Valor a escapar</param>
        /// <returns></returns>
        private static string Escapa(object valor)
        {
            // Doubles every single quote, so O'Brien becomes O''Brien. On MySQL it first doubles
            // each backslash, so a\'b becomes a\\''b. The result is meant to sit between single
            // quotes in the statement.
            string texto = Convert.ToString(valor);
            if (texto == null)
            {
                return texto;
            }
            if (clsBaseDatos.tipo == "MySQL")
            {
                texto = texto.Replace("\\", "\\\\");
            }
            return texto.Replace("'", "''");
        }
    }
}

/*
 * Answers requests from a delivery app and a menu client: each public method reads a JSON string
 * or an id, runs SQL through clsBaseDatos and returns its response object serialized by
 * Newtonsoft.Json. The courier methods share one pattern. A result code and message start at "0"
 * and empty and are overwritten on each failure branch or caught exception. A finally block copies
 * them into the response, so every call returns JSON instead of throwing. Order listings are built
 * as nested lists: each order header is followed by per-order queries for the customer, its lines
 * and, in ConsultaPedidosRepartidor, each line's ingredient changes. The menu methods nest menus,
 * groups and dishes the same way, and LimpiaSql escapes the request-supplied values placed inside
 * quoted SQL literals.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Threading;

namespace PS_PagoCuenta
{

    public partial class Service1 : IPedidosRestPS
    {

        /// <summary>
        /// Lists the orders assigned to one courier code. It returns code "0" with the folios, "1"
        /// when the courier has no orders in status 12 or 13, or "2" with the exception message.
        /// For every order it issues one customer query, one lines query and one ingredient query
        /// per line, so the round trips grow with orders times lines.
        /// </summary>
        public string ConsultaPedidosRepartidor(string json)
        {
            String sqlConsulta = "";
            String mensaje = "";
            String codigoRespuesta = "0";

            // The thread culture governs how ToString and Convert.ToDecimal format and parse
            // numbers for the rest of this request.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("es-MX", false);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("es-MX", false);

            clsBaseDatos baseDatos = new clsBaseDatos();
            DataTable dt = new DataTable();
            List<clsFoliosPedidosRepartidor> ListaFolios = new List<clsFoliosPedidosRepartidor>();
            clsRespuestaBusquedaRepartidor InformacionComandas = new clsRespuestaBusquedaRepartidor();

            try
            {
                // Parsing the JSON happens inside the try, so a malformed body ends as code "2"
                // with the parser's message rather than an unhandled error.
                clsBuscaPedidos buscaPedidos = new clsBuscaPedidos(json);
                sqlConsulta = "SELECT FOL_PED, FOL_REF, COD_CLI, STS_PED, TOT_PED, TIPO_ENTREGA  " +
                              "FROM tblEncPedidosRest " +
                              "WHERE VEN_ENT='" + LimpiaSql(buscaPedidos.CodRepartidor) + "' AND STS_PED IN (12, 13);";

                // The IN (12, 13) filter means the status switch below only ever sees "12" or
                // "13", mapping them to "en ruta" and "entregado".
                dt = baseDatos.datatableBD(sqlConsulta);

                if (dt.Rows.Count > 0)
                {
                    // Declared outside the loop, so a status not listed in the switch would keep
                    // the previous row's description.
                    String EstatusPedido = "";
                    foreach (DataRow fila in dt.Rows)
                    {
                        sqlConsulta = "SELECT NOM_CLI, CALL_NUM, COL_CLI, COP_CLI, " +
                            "TEL1_CLI, TEL2_CLI FROm tblcatclientes WHERe COD_CLI = '" + fila["COD_CLI"].ToString() + "';";
                        DataTable dtCliente = baseDatos.datatableBD(sqlConsulta);

                        // The address is one display string, such as "calle: X  col: Y  c.p.: Z
                        // tel: T  ". A customer code with no catalogue row yields empty address
                        // and name instead of failing on Rows[0].
                        string DatosCliente = dtCliente.Rows.Count == 0 ? "" : "calle: " + dtCliente.Rows[0]["CALL_NUM"].ToString() + "  col: " +
                         dtCliente.Rows[0]["COL_CLI"].ToString() + "  c.p.: " + dtCliente.Rows[0]["COP_CLI"].ToString() +
                         "  tel: " + dtCliente.Rows[0]["TEL1_CLI"].ToString() + "  " ?? "";

                        String NombreCliente = dtCliente.Rows.Count == 0 ? "" : dtCliente.Rows[0]["NOM_CLI"].ToString();

                        switch (fila["STS_PED"].ToString())
                        {
                            case "6":
                                EstatusPedido = "no aplicado";
                                break;
                            case "11":
                                EstatusPedido = "surtido";
                                break;
                            case "12":
                                EstatusPedido = "en ruta";
                                break;
                            case "13":
                                EstatusPedido = "entregado";
                                break;
                            case "14":
                                EstatusPedido = "en preparacion";
                                break;

                        }

                        //PARTIDAS del folio
                        List<clsFoliosPedidosPartidas> listaPartidas = new List<clsFoliosPedidosPartidas>();
                        // The inner join with the article catalogue drops order lines whose
                        // article code has no catalogue row.
                        sqlConsulta = "SELECT a.COD1_ART, a.COD_UND, a.PRE_ART, b.DES1_ART, " +
                        "a.CAN_PRE, a.PCIO_UNI FROm tblrenpedidosrest as a INNER JOIN tblcatarticulos as b " +
                        "ON a.COD1_ART = b.COD1_ART " +
                        "WHERE a.FOL_PED = '" + fila["FOL_PED"].ToString() + "';";
                        DataTable dtPartidas = baseDatos.datatableBD(sqlConsulta);

                        foreach (DataRow rowPartida in dtPartidas.Rows)
                        {
                            // Picks the ingredient changes recorded for this article within this
                            // same folio. Rows where the ingredient equals the article itself are
                            // excluded, so a dish does not list itself.
                            sqlConsulta = "SELECT a.INGREDIENTE, b.DES1_ART, a.CANT_ING " +
                              " FROM tblModifComanda as " +
                              " a INNER JOIN tblCatArticulos as b ON a.INGREDIENTE = b.COD1_ART" +
                              " WHERE a.COD1_ART = '" + rowPartida["COD1_ART"].ToString() + "' " +
                              " AND a.INGREDIENTE <> '" + rowPartida["COD1_ART"].ToString() + "' AND a.FOLIO = '" + fila["FOL_PED"].ToString() + "'";

                            DataTable dataTablemodificadorIngredientes = baseDatos.datatableBD(sqlConsulta);

                            // A fresh list per line keeps each line's modifiers separate. A line
                            // with no changes serialises an empty list, not null.
                            List<clsModificadorIngredieinte> modificadoresIngredientes = new List<clsModificadorIngredieinte>();
                            foreach (DataRow ModificadorDet in dataTablemodificadorIngredientes.Rows)
                            {
                                // Convert.ToDecimal uses the es-MX culture set above, and an empty
                                // or non-numeric CANT_ING throws, turning the whole response into
                                // code "2".
                                modificadoresIngredientes.Add(new clsModificadorIngredieinte
                                {
                                    Codigo = ModificadorDet["INGREDIENTE"].ToString(),
                                    Descripcion = ModificadorDet["DES1_ART"].ToString(),
                                    Cantidad = Convert.ToDecimal(ModificadorDet["CANT_ING"].ToString())
                                });
                            }

                            // Quantity and price are sent as strings exactly as the database
                            // values format under the current culture. Imagen is always null in
                            // this listing.
                            listaPartidas.Add(new clsFoliosPedidosPartidas
                            {
                                Cantidad = rowPartida["CAN_PRE"].ToString(),
                                Codigo = rowPartida["COD1_ART"].ToString(),
                                Descripcion = rowPartida["DES1_ART"].ToString(),
                                Unidad = rowPartida["COD_UND"].ToString(),
                                Precio = rowPartida["PCIO_UNI"].ToString(),
                                Imagen = null , ModificadoresIng = modificadoresIngredientes
                            });
                        }

                        // Unlike LoginRepartidor, this listing also carries the delivery type and
                        // each line's modifiers.
                        ListaFolios.Add(new clsFoliosPedidosRepartidor
                        {
                            Folio = fila["FOL_PED"].ToString(),
                            IdEstatus = fila["STS_PED"].ToString(),
                            DesEstatus = EstatusPedido,
                            Total = fila["TOT_PED"].ToString(),
                            NomCliente = NombreCliente,
                            Direccion = DatosCliente,
                            CodCliente = fila["COD_CLI"].ToString(),
                            Partidas = listaPartidas , Tipo = fila["TIPO_ENTREGA"].ToString()
                        });
                    }
                }
                else
                {
                    // An empty result is reported as code "1" with an empty Folios list, not as an
                    // error.
                    codigoRespuesta = "1";
                    mensaje = "No existen folios";
                }


            }
            catch (Exception e)
            {
                // Any folios added before the exception remain in ListaFolios and are still
                // returned alongside code "2".
                codigoRespuesta = "2";
                mensaje = e.Message;
            }
            finally
            {
                // Runs on both the success and exception paths, so the serialised object always
                // has a code, a message and a non-null list.
                InformacionComandas.Codigo = codigoRespuesta;
                InformacionComandas.Mensaje = mensaje;
                InformacionComandas.Folios = ListaFolios;
            }

            return Newtonsoft.Json.JsonConvert.SerializeObject(InformacionComandas);
        }


        /// <summary>
        /// Authenticates a courier and returns their current orders in one call. Codes: "3" unknown
        /// user, "4" wrong password, "5" user status 8 or 9, "6" no vendor row with COD_TIP 0, "1"
        /// no orders, "2" exception, "0" success. Each check only runs when the previous one
        /// passed.
        /// </summary>
        public string LoginRepartidor(string json)
        {
            String sqlConsulta = "";
            String mensaje = "";
            String codigoRespuesta = "0";

            Thread.CurrentThread.CurrentCulture = new CultureInfo("es-MX", false);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("es-MX", false);

            clsBaseDatos baseDatos = new clsBaseDatos();
            DataTable dt = new DataTable();
            DataTable dtUsuario = new DataTable();
            List<clsFoliosPedidosRepartidor> ListaFolios = new List<clsFoliosPedidosRepartidor>();
            clsRespuestaBusquedaRepartidor BusquedaFolios = new clsRespuestaBusquedaRepartidor();
            clsRepartidor Repartidor = new clsRepartidor();

            try
            {
                clsBuscaPedidos buscaPedidos = new clsBuscaPedidos(json);
                // Only the first matching user row is used in the checks below.
                sqlConsulta = "SELECT * FROM tblusuarios WHERE COD_USU='" + LimpiaSql(buscaPedidos.CodRepartidor) + "'";
                dtUsuario = baseDatos.datatableBD(sqlConsulta);
                if (dtUsuario.Rows.Count > 0)
                {
                    // The stored PASS1_USU value is passed through Base64Decode and compared for
                    // exact, case-sensitive equality with the plain password from the request.
                    if (Base64Decode(dtUsuario.Rows[0]["PASS1_USU"].ToString()) == buscaPedidos.Password)
                    {
                        // Users whose ESTATUS is "8" or "9" are refused. Any other value,
                        // including empty, passes.
                        if("8" != dtUsuario.Rows[0]["ESTATUS"].ToString() && "9" != dtUsuario.Rows[0]["ESTATUS"].ToString())
                        { 
                            // The user fields are filled before the vendor check, so a code "6"
                            // response still carries the user's name and code.
                            Repartidor.NombreUsuario = dtUsuario.Rows[0]["NOM_USU"].ToString();
                            Repartidor.CodigoUsuario = dtUsuario.Rows[0]["COD_USU"].ToString();

                            // The vendor row is looked up by the user code and must have COD_TIP
                            // 0. Its COD_VEN, not the login code, is what the order query matches
                            // against VEN_ENT.
                            sqlConsulta = "SELECT * FROM tblvendedores WHERE COD_USU = '" + LimpiaSql(buscaPedidos.CodRepartidor) +
                           "' AND  COD_TIP=0;";

                            DataTable dtRepartidor = baseDatos.datatableBD(sqlConsulta);
                            if (dtRepartidor.Rows.Count > 0)
                            {
                                String codigoRepartidor = dtRepartidor.Rows[0]["COD_VEN"].ToString();
                                Repartidor.CodigoRepartidor = codigoRepartidor;
                                Repartidor.NombreRepartidor = dtRepartidor.Rows[0]["NOM_VEN"].ToString();

                                // Same header query as ConsultaPedidosRepartidor but without
                                // FOL_REF and TIPO_ENTREGA, so the folios here leave Tipo unset.
                                sqlConsulta = "SELECT FOL_PED, COD_CLI, STS_PED, TOT_PED  " +
                                              "FROM tblEncPedidosRest " +
                                              "WHERE VEN_ENT='" + codigoRepartidor + "' AND STS_PED IN (12, 13);";

                                dt = baseDatos.datatableBD(sqlConsulta);

                                if (dt.Rows.Count > 0)
                                {
                                    String EstatusPedido = "";
                                    foreach (DataRow fila in dt.Rows)
                                    {
                                        sqlConsulta = "SELECT NOM_CLI, CALL_NUM, COL_CLI, COP_CLI, " +
                                            "TEL1_CLI, TEL2_CLI FROm tblcatclientes WHERe COD_CLI = '" + fila["COD_CLI"].ToString() + "';";
                                        DataTable dtCliente = baseDatos.datatableBD(sqlConsulta);

                                        string DatosCliente = dtCliente.Rows.Count == 0 ? "" : "calle: " + dtCliente.Rows[0]["CALL_NUM"].ToString() + "  col: " +
                                         dtCliente.Rows[0]["COL_CLI"].ToString() + "  c.p.: " + dtCliente.Rows[0]["COP_CLI"].ToString() +
                                         "  tel: " + dtCliente.Rows[0]["TEL1_CLI"].ToString() + "  " ?? "";

                                        String NombreCliente = dtCliente.Rows.Count == 0 ? "" : dtCliente.Rows[0]["NOM_CLI"].ToString();

                                        switch (fila["STS_PED"].ToString())
                                        {
                                            case "6":
                                                EstatusPedido = "no aplicado";
                                                break;
                                            case "11":
                                                EstatusPedido = "surtido";
                                                break;
                                            case "12":
                                                EstatusPedido = "en ruta";
                                                break;
                                            case "13":
                                                EstatusPedido = "entregado";
                                                break;
                                            case "14":
                                                EstatusPedido = "en preparacion";
                                                break;

                                        }

                                        //PARTIDAS del folio
                                        List<clsFoliosPedidosPartidas> listaPartidas = new List<clsFoliosPedidosPartidas>();
                                        sqlConsulta = "SELECT a.COD1_ART, a.COD_UND, a.PRE_ART, b.DES1_ART, " +
                                        "a.CAN_PRE, a.PCIO_UNI FROm tblrenpedidosrest as a INNER JOIN tblcatarticulos as b " +
                                        "ON a.COD1_ART = b.COD1_ART " +
                                        "WHERE a.FOL_PED = '" + fila["FOL_PED"].ToString() + "';";
                                        DataTable dtPartidas = baseDatos.datatableBD(sqlConsulta);

                                        // Lines in this listing carry no image and no ingredient
                                        // modifiers, unlike ConsultaPedidosRepartidor.
                                        foreach (DataRow rowPartida in dtPartidas.Rows)
                                        {
                                            listaPartidas.Add(new clsFoliosPedidosPartidas
                                            {
                                                Cantidad = rowPartida["CAN_PRE"].ToString(),
                                                Codigo = rowPartida["COD1_ART"].ToString(),
                                                Descripcion = rowPartida["DES1_ART"].ToString(),
                                                Unidad = rowPartida["COD_UND"].ToString(),
                                                Precio = rowPartida["PCIO_UNI"].ToString()
                                            });
                                        }

                                        ListaFolios.Add(new clsFoliosPedidosRepartidor
                                        {
                                            Folio = fila["FOL_PED"].ToString(),
                                            IdEstatus = fila["STS_PED"].ToString(),
                                            DesEstatus = EstatusPedido,
                                            Total = fila["TOT_PED"].ToString(),
                                            NomCliente = NombreCliente,
                                            Direccion = DatosCliente,
                                            CodCliente = fila["COD_CLI"].ToString(),
                                            Partidas = listaPartidas
                                        });
                                    }
                                }
                                else
                                {
                                    codigoRespuesta = "1";
                                    mensaje = "No existen folios";
                                }
                            }
                            else
                            {
                                codigoRespuesta = "6";
                                mensaje = "El usuario no es del tipo vendedor";
                            }
                        }
                        else
                        {
                            codigoRespuesta = "5";
                            mensaje = "Usuario no activo";
                        }
                    }
                    else
                    {
                        codigoRespuesta = "4";
                        mensaje = "Password incorrecto";
                    }
                }
                else
                {
                    codigoRespuesta = "3";
                    mensaje = "Usuario no encontrado";
                }
            }
            catch (Exception e)
            {
                codigoRespuesta = "2";
                mensaje = e.Message;
            }
            finally
            {
                // Repartidor is always attached. It is empty when the login stopped before the
                // user was found or validated.
                BusquedaFolios.Codigo = codigoRespuesta;
                BusquedaFolios.Mensaje = mensaje;
                BusquedaFolios.Folios = ListaFolios;
                BusquedaFolios.Repartidor = Repartidor;
            }

            return Newtonsoft.Json.JsonConvert.SerializeObject(BusquedaFolios);
        }

        /// <summary>
        /// Returns an order's payment reference, and as a side effect moves the order from status
        /// 12 to 13 when it has one. Codes: "1" folio not found, "3" empty reference, "2"
        /// exception, "0" otherwise, including when the status was not 12 and nothing changed.
        /// </summary>
        public string ConsultaReferencia(string FOL_PED)
        {
            String Referencia = "";
            String sqlConsulta = "";
            String mensaje = "";
            String codigoRespuesta = "0";

            Thread.CurrentThread.CurrentCulture = new CultureInfo("es-MX", false);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("es-MX", false);

            clsBaseDatos dbconexion = new clsBaseDatos();
            DataTable dt = new DataTable();
            clsRespuestaReferencia Respuesta = new clsRespuestaReferencia();

            try
            {
                sqlConsulta = "SELECT FOL_REF FROM tblEncPedidosRest WHERE FOL_PED='" + LimpiaSql(FOL_PED) + "';";

                dt = dbconexion.datatableBD(sqlConsulta);
                if (dt.Rows.Count > 0)
                {
                    Referencia = dt.Rows[0]["FOL_REF"].ToString();
                    // An order with an empty FOL_REF is reported as code "3" and its status is
                    // left unchanged.
                    if(Referencia.Length == 0)
                    {
                        codigoRespuesta = "3";
                        mensaje = "El pedido no tiene referencia de pago";
                    }
                    else if (dbconexion.stringValor("SELECT STS_PED FROM tblEncPedidosRest WHERE FOL_PED ='" + LimpiaSql(FOL_PED) + "'") == "12")
                    {
                        // The status is re-read with a separate query just before this update.
                        // Only an order currently at 12 is moved to 13, so repeated calls leave a
                        // 13 order untouched. The result of ejecuta is not checked here.
                        sqlConsulta = "UPDATE  tblEncPedidosRest SET STS_PED = 13  WHERE FOL_PED='" + LimpiaSql(FOL_PED) + "';";
                        dbconexion.ejecuta(sqlConsulta);                    
                    }
                }
                else
                {
                    // Referencia stays empty on this path, so the response carries an empty
                    // referencia field.
                    codigoRespuesta = "1";
                    mensaje = "No existen folios";
                }

                


            }
            catch (Exception e)
            {
                codigoRespuesta = "2";
                mensaje = e.Message;
            }
            finally
            {
                Respuesta.Codigo = codigoRespuesta;
                Respuesta.Mensaje = mensaje;
                Respuesta.referencia = Referencia;
            }

            return Newtonsoft.Json.JsonConvert.SerializeObject(Respuesta);
        }




        /// <summary>
        /// Sets an order to status 13 for the courier given in the JSON. The WHERE clause matches
        /// both the folio and VEN_ENT, so an order assigned to another courier is not touched.
        /// </summary>
        public string ActualizaEstatus(string json)
        {
            String sqlConsulta = "";
            String mensaje = "";
            String codigoRespuesta = "0";

            Thread.CurrentThread.CurrentCulture = new CultureInfo("es-MX", false);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("es-MX", false);

            clsBaseDatos dbconexion = new clsBaseDatos();
            DataTable dt = new DataTable();
            clsRespuestaNormal Respuesta = new clsRespuestaNormal();

            try
            {
                clsActualizaReferencia actualizaReferencia = new clsActualizaReferencia(json);
                string sqlSetPago = "";
                // Tipo 1 also stamps FOL_REF with 'EFECTIVO'. Tipo 2 and any other value leave the
                // reference as it is and change only the status.
                switch (actualizaReferencia.Tipo)
                {
                    case 1:
                        sqlSetPago = ", FOL_REF = 'EFECTIVO' ";
                        break;
                    case 2:
                        sqlSetPago = " ";
                        break;
                    default:
                        break;

                }
                sqlConsulta = "UPDATE  tblEncPedidosRest SET STS_PED = 13 " +  sqlSetPago + " WHERE FOL_PED='" +
                LimpiaSql(actualizaReferencia.folio) + "' AND VEN_ENT='" + LimpiaSql(actualizaReferencia.CodRepartidor) + "';";


                // Success is whatever ejecuta reports. On false the response code is "1" and the
                // message is taken from dbconexion.mensaje.
                if (dbconexion.ejecuta(sqlConsulta) == true)
                {
                    codigoRespuesta = "0";
                    mensaje = "Estatus Actualizado";
                }
                else
                {
                    codigoRespuesta = "1";
                    mensaje = dbconexion.mensaje;
                }
            }
            catch (Exception e)
            {
                codigoRespuesta = "2";
                mensaje = e.Message;
            }
            finally
            {
                Respuesta.Codigo = codigoRespuesta;
                Respuesta.Mensaje = mensaje;

            }

            return Newtonsoft.Json.JsonConvert.SerializeObject(Respuesta);
        }



        /// <summary>
        /// Builds the full menu tree: menus in ORDEN_CARTA order, each with its groups in ORD_GPO
        /// order, each with its dishes sorted by description. Every dish costs an image lookup, a
        /// price calculation and a package query. There is no surrounding try, so a database or
        /// conversion error propagates to the caller, except image failures.
        /// </summary>
        public string ListaCartas()
        {
            clsBaseDatos bd = new clsBaseDatos();
            String Mensaje = "";
            // One price calculator is reused for every dish. Its PrecioConImpuestos is read right
            // after each DevuelvePrecio call, so those two steps must stay adjacent.
            PS_ControlPrecios.DevuelvePrecios precios = new PS_ControlPrecios.DevuelvePrecios();           
                                 
            DataTable dts = bd.datatableBD("SELECT * FROM tblcartas order by ORDEN_CARTA;") ;
                        
            List<Carta.Cartas> listaCartas = new List<Carta.Cartas>();
                                
            foreach (DataRow filas in dts.Rows)
            {
                // COD_CARTA is concatenated unquoted, so the query relies on it being numeric.
                DataTable dtg = bd.datatableBD("SELECT * FROM tblgrupospvenc WHERE COD_CARTA = " + filas["COD_CARTA"].ToString() + " order by ORD_GPO;");

                List<Carta.Grupos> listaGrupos = new List<Carta.Grupos>();

                foreach (DataRow filag in dtg.Rows)
                {
                    // The join with tblundcospreart keeps only units with EQV_UND = 1. An article
                    // listed under several such units appears once per unit.
                    string sqlp = "SELECT a.COD1_ART, b.COD_UND, c.DES1_ART, c.ARCHIVO, c.ART_PAQ, c.IMGBIT_ART FROM tblgrupospvren as a " +
                        "INNER JOIN tblundcospreart as b ON a.COD1_ART = b.COD1_ART AND a.COD_UND = b.COD_UND " +
                        "INNER JOIN tblcatarticulos as c ON a.COD1_ART = c.COD1_ART " +
                        "WHERE COD_GPO = " + filag["COD_GPO"].ToString() + " AND b.EQV_UND = 1 order by DES1_ART; ";

                    DataTable dtp = bd.datatableBD(sqlp);

                    List<Carta.Platillos> listaPlatillos = new List<Carta.Platillos>();

                    string imagen = "";
    
                    foreach (DataRow filap in dtp.Rows)
                    {
                        
                        // Reset per dish so a failed lookup can never reuse the previous dish's
                        // image.
                        imagen = "";
                        try
                        {
                            // When imagenArt throws for a dish, the dish still appears with
                            // imgPredeterminada instead of aborting the menu.
                            imagen = imagenArt(filap["ARCHIVO"].ToString(), filap["IMGBIT_ART"].ToString(), filap["COD1_ART"].ToString());
                        }
                        catch (Exception)
                        {
                            imagen = imgPredeterminada;
                        }
                        //Precio con impuestos incluidos
                        precios.DevuelvePrecio(clsBaseDatos.cxnBD, ref Mensaje, filap["COD1_ART"].ToString(), decimal.One, "", 1, decimal.Zero, false, true);

                        DataTable dtPaquete = bd.datatableBD(" SELECT " +
                        " c.COD1_ART, c.ART_PAQ, d.REC_MODIF " +
                        " FROM " +
                        " tblcatarticulos as c " +
                        " INNER JOIN tblEncPaquetes as d " +
                        " ON c.COD1_ART = d.COD1_PAQ" +
                        "   WHERE COD1_ART = '" + filap["COD1_ART"].ToString() + "';");


                        // A dish is flagged modifiable (1) only when it has a tblEncPaquetes row
                        // and both ART_PAQ and REC_MODIF differ from "0". With no package row it
                        // stays 0.
                        int modificable = 0;
                        if (dtPaquete.Rows.Count > 0)
                        {
                            if (dtPaquete.Rows[0]["ART_PAQ"].ToString() != "0" && dtPaquete.Rows[0]["REC_MODIF"].ToString() != "0")
                            {
                                modificable = 1;
                            }
                        }
                        // The precio comes from the DevuelvePrecio call made for this same article
                        // just above.
                        listaPlatillos.Add(
                           new Carta.Platillos
                           {
                               id = filap["COD1_ART"].ToString(),
                               descripcion = filap["DES1_ART"].ToString(),
                               imagen = imagen,
                               precio = precios.PrecioConImpuestos,
                               modificable = modificable
                           }
                           );
                    }


                    // Convert.ToInt32 on COD_GPO throws on an empty or non-numeric code, which
                    // aborts the whole menu.
                    listaGrupos.Add(
                        new Carta.Grupos
                        {
                            id = Convert.ToInt32(filag["COD_GPO"].ToString()),
                            descripcion = filag["DES_GPO"].ToString(),
                            Platillos = listaPlatillos
                        }
                        );
                }


                listaCartas.Add(
                    new Carta.Cartas
                    {
                        id = Convert.ToInt32(filas["COD_CARTA"].ToString()),
                        descripcion = filas["DES_CARTA"].ToString(),
                        Grupos = listaGrupos
                    }
                    );
            }

            // The JSON is written to GuardaBitacora with a fixed path before it is returned, on
            // every call.
            String json = Newtonsoft.Json.JsonConvert.SerializeObject(listaCartas);


            GuardaBitacora(@"C:\temp\ListaCarta.txt", json);
            return json;
        }
    

        /// <summary>
        /// Lists the open account numbers of one table. The GROUP BY returns each NUM_CTA once,
        /// even when several rows of tblRenMesas share it. Account 0 is excluded, and a table with
        /// no accounts gives an empty Listas with Mesa still set.
        /// </summary>
        public string ListaCuentas(String idMesa)
        {
            clsBaseDatos bd = new clsBaseDatos();
            Lista.clsListaCuenta Respuesta = new Lista.clsListaCuenta();
            
            DataTable dts = bd.datatableBD("SELECT NUM_CTA FROM tblRenMesas where COD_MESA = '" + LimpiaSql(idMesa) + "' AND NUM_CTA <> 0  group by NUM_CTA;");
            
            List<Lista.clsListaCuentas> listaCuentas = new List<Lista.clsListaCuentas>();
            
            foreach (DataRow filas in dts.Rows)
            {
                listaCuentas.Add(
                   new Lista.clsListaCuentas
                   {
                       cuenta = filas["NUM_CTA"].ToString(),
                   }
                  );
            }

            // Mesa echoes the caller's id as received, not the escaped value used in the query.
            Respuesta.Mesa = idMesa;
            Respuesta.Listas = listaCuentas;
            String json = Newtonsoft.Json.JsonConvert.SerializeObject(Respuesta);


            GuardaBitacora(@"C:\temp\ListaCuentaR.txt", json);
            return json;
        }
    

        

        /// <summary>
        /// Describes how a recipe can be customised. Each tblModificadores row for the package
        /// becomes one entry with its order, type, extra cost, list number and maximum. TIPO_MOD
        /// "2" entries carry their interchangeable articles, and TIPO_MOD "3" entries carry their
        /// selectable list items and list name. Any other type gets two empty lists.
        /// </summary>
        public string EstructuraModificadores(String idReceta)
        {

            clsBaseDatos bd = new clsBaseDatos() ;
            DataTable dtEstructura = bd.datatableBD("SELECT * FROM tblModificadores WHERE COD_PAQ = '" + LimpiaSql(idReceta) + "';");
            Carta.EstructuraModificable Respuesta = new Carta.EstructuraModificable();

            Respuesta.ID = idReceta;

            List<Carta.ListaEstructuraModificable> listaModificables = new List<Carta.ListaEstructuraModificable>();
            string nombreLista = "";
            foreach (DataRow fila in dtEstructura.Rows)
            {
                DataTable dtIntercambios = new DataTable();
                DataTable dtIngredientes = new DataTable();
                // Cleared per row so a type "3" list name does not leak into the next entry.
                nombreLista = "";

                // The two DataTables start empty each iteration, so only the branch taken here
                // fills one of them.
                switch (fila["TIPO_MOD"].ToString())
                {
                    case "2":
                        string sqlI = "SELECT COD_INT, COS_ADI, b.DES1_ART FROM tblIntercambiables a INNER JOIN tblCatArticulos as b " +
                            "ON a.COD_INT = b.COD1_ART " + 
                        "WHERE COD_PAQ = '" + LimpiaSql(idReceta) + "' AND COD_ART = '" + fila["COD_ART"].ToString() + "';";
                        
                        dtIntercambios = bd.datatableBD(sqlI);

                        break;
                    // LISTA is converted to int before being placed in the SQL. A non-numeric
                    // value throws instead of reaching the query.
                    case "3":

                        string sqlL = "SELECT COD_ART, b.DES1_ART FROM tblListasSeleccionables as a INNER JOIN tblCatArticulos as b " +
                            "ON a.COD_ART = b.COD1_ART " +
                        "WHERE COD_LISTA = " + Convert.ToInt32(fila["LISTA"].ToString()) + ";";

                        dtIngredientes = bd.datatableBD(sqlL);

                        nombreLista = bd.stringValor("SELECT NOM_LISTA FROm tblListasSeleccNombre WHERE COD_LISTA =" + Convert.ToInt32(fila["LISTA"].ToString()) + ";");                        

                    break;
                }
                

                List<Carta.intercambios> listaItercambios = new List<Carta.intercambios>();
                List<Carta.ingredientes> listaIngredientes  = new List<Carta.ingredientes>();

                // The count checks only skip an empty loop. Either way the entry gets a non-null,
                // possibly empty, list.
                if (dtIntercambios.Rows.Count >0)
                {
                    foreach (DataRow filaIn in dtIntercambios.Rows)
                    {
                        listaItercambios.Add(
                            new Carta.intercambios
                            {
                                id = filaIn["COD_INT"].ToString(),
                                descripcion = filaIn["DES1_ART"].ToString(),
                                costo = Convert.ToDecimal(filaIn["COS_ADI"].ToString())                                
                            }
                            );
                    }
                }

                if (dtIngredientes.Rows.Count > 0)
                {
                    foreach (DataRow filaL in dtIngredientes.Rows)
                    {
                        listaIngredientes.Add(
                            new Carta.ingredientes
                            {
                                id = filaL["COD_ART"].ToString(),
                                descripcion = filaL["DES1_ART"].ToString()
                            }
                            );
                    }
                }


                // Each entry costs one more query for the article description. LISTA and CANT_MAX
                // are converted for every row, not only type "3", so an empty value in either
                // throws for any modifier type.
                listaModificables.Add(
                    new Carta.ListaEstructuraModificable
                    {
                        id = fila["COD_ART"].ToString(),
                        descripcion =bd.stringValor ("SELECT DES1_ART FROM tblCatArticulos WHERE COD1_ART='" + fila["COD_ART"].ToString() + "';"),
                        orden = Convert.ToInt32(fila["ORDEN_MOD"].ToString()),
                        tipo = Convert.ToInt32(fila["TIPO_MOD"].ToString()),
                        costo = Convert.ToDecimal(fila["COSTO_ADI"].ToString()),
                        intercambios = listaItercambios,
                        listaM = Convert.ToInt32(fila["LISTA"].ToString()),
                        nombre=nombreLista,
                        maximo = Convert.ToInt32(fila["CANT_MAX"].ToString()),
                        ingredientes = listaIngredientes
                    }
                    ) ;
            }

            // Entries keep the row order of the SELECT, which has no ORDER BY; orden is sent for
            // the client to sort by.
            Respuesta.Listas = listaModificables;
            String json = Newtonsoft.Json.JsonConvert.SerializeObject(Respuesta);

            GuardaBitacora(@"C:\temp\Esctructuramodificadires.txt", json);

            return json;
        }

        /// <summary>
        /// Converts any value to text, where a null object becomes an empty string. It escapes the
        /// text with MySqlHelper.EscapeString so it can sit inside a single-quoted SQL literal. It
        /// does not add the surrounding quotes, which callers write themselves.
        /// </summary>
        private static string LimpiaSql(object valor)
        {
            return MySql.Data.MySqlClient.MySqlHelper.EscapeString(Convert.ToString(valor));
        }
    }
}

/*
 * Answers the service's operations with JSON strings built from MySQL queries: it checks the
 * installation and reads the company data, logs users and order-takers in, lists registers,
 * warehouses and article notes, and records an order for a table. Each method makes its own
 * clsBaseDatos, builds its SQL by concatenation with text values passed through EscaparSql, copies
 * DataTable rows into response classes and serializes them with Json.NET. Several methods fill
 * their response in a finally block, so a query that throws still yields JSON carrying the
 * exception message and an empty list. OrdenComanda1 keeps per-call state in the listaComanda
 * field, which it resets at the start of each call.
 */
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using PS_ControlPrecios;
using PS_PagoCuenta.Caja;
using PS_PagoCuenta.Comandas;
using PS_PagoCuenta.Login;
using PS_PagoCuenta.Lista;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;

namespace PS_PagoCuenta
{
    public partial class Service1 : IPedidosRestPS
    {


        #region comanda

        /// <summary>
        /// Ticket lines built by OrdenComanda1, one per article whose inserts succeeded, in request
        /// order; the field is replaced with a new list at the start of each call.
        /// </summary>
        private List<rstArregloTicket> listaComanda;
        private DataTable dtImprimir, dtAreaImprimir, rstArregloTemporal;

        #endregion

        /// <summary>
        /// Codigo is "0" when the tblEmpresa query ran without throwing and "1" when it threw, with
        /// the exception text in Mensaje. The settings block runs in finally, so both outcomes
        /// return the same JSON shape, with empty company data on failure.
        /// </summary>
        public string Validar()
        {
            clsBaseDatos clsBaseDatos = new clsBaseDatos();
            clsRespuestaValida clsRespuestaValida = new clsRespuestaValida();
            DataTable susEmpresa = new DataTable();
            string _sqlStr = "";
            string mensajeValidar = "";

            bool respuestaValidar = false;

            try
            {
                _sqlStr = "SELECT * FROM tblEmpresa WHERE COD_EMPRESA = 1;";
                susEmpresa = clsBaseDatos.datatableBD(_sqlStr);
                respuestaValidar = true;
            }
            catch (Exception ex)
            {
                mensajeValidar = ex.Message;
            }
            finally
            {
                clsEmpresa clsEmpresa = new clsEmpresa();
                // susEmpresa stays an empty table when the query throws, so the loop is skipped
                // and clsEmpresa keeps its defaults; if several rows matched, the last one's
                // values would win.
                foreach (DataRow dataRow in susEmpresa.Rows)
                {
                    clsEmpresa.Nombre = dataRow["NOM_COM"].ToString();
                    clsEmpresa.Domicilio = dataRow["DIR1_EMP"].ToString();
                    clsEmpresa.Colonia = dataRow["COL_EMP"].ToString();
                    clsEmpresa.Numero = dataRow["EXT_EMP"].ToString();
                    clsEmpresa.NumeroInt = dataRow["INT_EMP"].ToString();
                    clsEmpresa.CP = dataRow["CP_EMP"].ToString();
                    clsEmpresa.RFC = dataRow["RFC1_EMP"].ToString();
                }
                clsRespuestaValida.DatosEmpresa = clsEmpresa;
                clsRespuestaValida.Codigo = respuestaValidar == true ? "0" : "1";
                clsRespuestaValida.Mensaje = mensajeValidar;
                // The existencia and mostrarprecio settings must be integer text, because
                // Convert.ToInt32 throws on anything else and that exception leaves the finally
                // block.
                clsRespuestaValida.Existencia = Convert.ToInt32(System.Configuration.ConfigurationSettings.AppSettings["existencia"].ToString());
                clsRespuestaValida.MostrarPrecio = Convert.ToInt32(System.Configuration.ConfigurationSettings.AppSettings["mostrarprecio"].ToString());
                clsRespuestaValida.Terminal = System.Configuration.ConfigurationSettings.AppSettings["Terminal"].ToString();
                clsRespuestaValida.CargoXEntrega = System.Configuration.ConfigurationSettings.AppSettings["CargoXEntrega"].ToString();
                clsRespuestaValida.almacenExistencia = System.Configuration.ConfigurationSettings.AppSettings["almacenMercancia"].ToString();
                clsRespuestaValida.almacenGeneral = System.Configuration.ConfigurationSettings.AppSettings["almacenGeneral"].ToString();
                clsRespuestaValida.pagoParaEntrega = System.Configuration.ConfigurationSettings.AppSettings["pagoParaEntrega"].ToString();
                clsRespuestaValida.pagoParaRecoger = System.Configuration.ConfigurationSettings.AppSettings["pagoParaRecoger"].ToString();
                clsRespuestaValida.pagoEnMesa = System.Configuration.ConfigurationSettings.AppSettings["pagoEnMesa"].ToString();
            }
            // The log gets exactly the JSON that is returned; it is serialized twice, once for the
            // file and once for the reply.
            GuardaBitacora(@"C:\temp\Valida.txt", JsonConvert.SerializeObject(clsRespuestaValida));
            return JsonConvert.SerializeObject(clsRespuestaValida);
        }

        /// <summary>
        /// IdRespuesta codes: 0 success, with Mensaje holding TIP_USU; 1 wrong password; 2 unknown
        /// user; 3 status 8 or 9; 4 empty user; 5 empty password. The empty checks use Length, so a
        /// null argument throws there instead of producing a code.
        /// </summary>
        public string Login(string usuario, string password)
        {
            clsBaseDatos clsBaseDatos = new clsBaseDatos();
            int idRespuesta = 0;
            string mensaje = "";
            DataTable susUsuarios = new DataTable();
            respuesta respuesta = new respuesta();
            Usuarios clsUsuarios = new Usuarios();
            if (usuario.Length > 0)
            {
                if (password.Length > 0)
                {
                    susUsuarios = clsBaseDatos.datatableBD("SELECT * FROM tblusuarios WHERE COD_USU='" + EscaparSql(usuario) + "';");
                    if (susUsuarios.Rows.Count > 0)
                    {
                        // Each matching row overwrites idRespuesta and mensaje, so with several
                        // rows for one COD_USU the last row decides; on success the user data is
                        // still read from row 0.
                        foreach (DataRow user in susUsuarios.Rows)
                        {
                            // The plain password from the caller must equal, exactly and
                            // case-sensitively, what Base64Decode returns for the stored
                            // PASS1_USU.
                            if (this.Base64Decode(user["PASS1_USU"].ToString()) == password)
                            {
                                // ESTATUS values "8" and "9" both count as inactive and give code
                                // 3.
                                if ("8" != user["ESTATUS"].ToString() && "9" != user["ESTATUS"].ToString())
                                {
                                    idRespuesta = 0;
                                    mensaje = user["TIP_USU"].ToString();
                                    // With a single matching row, status "9" is already excluded
                                    // by the check above, so Estatus comes out as "1" here.
                                    clsUsuarios.Estatus = susUsuarios.Rows[0]["ESTATUS"].ToString() != "9" ? "1" : "0";
                                    clsUsuarios.Tipo = susUsuarios.Rows[0]["TIP_USU"].ToString();
                                    clsUsuarios.Nombre = susUsuarios.Rows[0]["NOM_USU"].ToString();
                                }
                                else
                                {
                                    idRespuesta = 3;
                                    mensaje = "Usuario no activo";
                                }
                            }
                            else
                            {
                                idRespuesta = 1;
                                mensaje = "Contraseña erronea.";
                            }
                        }
                    }
                    else
                    {
                        idRespuesta = 2;
                        mensaje = "No existe el usuaio.";
                    }
                }
                else
                {
                    idRespuesta = 5;
                    mensaje = "No puede estar vacio la contraseña.";
                }
            }
            else
            {
                idRespuesta = 4;
                mensaje = "No puede estar vacia el usuaio.";
            }
            respuesta.IdRespuesta = idRespuesta;
            respuesta.Mensaje = mensaje;
            respuesta.Usuario = clsUsuarios;
            return JsonConvert.SerializeObject(respuesta);
        }


        /// <summary>
        /// Returns clsLoginR with id "0" on success, "2" for an unknown user, "3" for a wrong
        /// password and "1" for every other refusal, with the reason in descripcion. Users of type
        /// "0" or "1" pass on user checks alone; any other type must be an active vendor of the
        /// requested type, and the requested register is then marked in use.
        /// </summary>
        public string LoginComandera(string jsonSolicitud)
        {

            clsLogin Lforaneo = new clsLogin();
            clsBaseDatos clsBaseDatos = new clsBaseDatos();
            string id = "1";
            string mensaje = "";

            Lforaneo = JsonConvert.DeserializeObject<clsLogin>(jsonSolicitud);
            // The user query runs before the empty-field check, so _tblUsuarios is also available
            // for the reply built after the checks.
            DataTable _tblUsuarios = clsBaseDatos.datatableBD("SELECT * FROM tblUsuarios WHERE COD_USU = '" + EscaparSql(Lforaneo.usuario) + "'");
            // All four request fields must be non-empty; otherwise id stays "1" with the
            // empty-data message.
            if (Lforaneo.usuario.Length > 0 && Lforaneo.password.Length>0 && Lforaneo.caja.Length>0 && Lforaneo.tipoVendedor.Length>0)
            {
                if (_tblUsuarios.Rows.Count > 0)
                {
                    if (Lforaneo.password == Base64Decode(_tblUsuarios.Rows[0]["PASS1_USU"].ToString()))
                    {
                        if (_tblUsuarios.Rows[0]["ESTATUS"].ToString() != "9")
                        {
                            // Types "0" and "1" succeed here without the vendor, vendor-type or
                            // register checks, and no register is marked in use.
                            if (_tblUsuarios.Rows[0]["TIP_USU"].ToString() == "0" || _tblUsuarios.Rows[0]["TIP_USU"].ToString() == "1")
                            {
                                id = "0";
                            }
                            else //comandero
                            {

                                DataTable _tblVendedores = clsBaseDatos.datatableBD("SELECT COD_TIP, COD_STS FROM tblvendedores WHERE COD_USU = '" + EscaparSql(Lforaneo.usuario) + "'");
                                if (_tblVendedores.Rows.Count > 0)
                                {
                                    // The vendor's COD_TIP is compared as text with tipoVendedor,
                                    // so both must have the same textual form.
                                    if (_tblVendedores.Rows[0]["COD_TIP"].ToString() == Lforaneo.tipoVendedor)
                                    {
                                        if (_tblVendedores.Rows[0]["COD_STS"].ToString() == "1")
                                        {

                                            // VEN_CAJ = 4 is the same register filter used by
                                            // Cajas and by the UPDATE below, so only registers
                                            // that Cajas lists can be claimed.
                                            DataTable _tblCajas = clsBaseDatos.datatableBD("SELECT * FROM tblCajas WHERE VEN_CAJ = 4 AND COD_CAJ='" + EscaparSql(Lforaneo.caja) + "';");
                                            if (_tblCajas.Rows.Count > 0)
                                            {
                                                // Any USO_CAJ other than "0" counts as in use and
                                                // refuses the login with id "1".
                                                if (_tblCajas.Rows[0]["USO_CAJ"].ToString() != "0")
                                                {
                                                    mensaje = "Caja en uso.";
                                                }
                                                else
                                                {
                                                    // Sets USO_CAJ to 1 so that a later login for the
                                                    // same register is refused by the check above.
                                                    clsBaseDatos.ejecuta("UPDATE tblCajas SET USO_CAJ = 1 WHERE VEN_CAJ = 4 AND COD_CAJ='" + EscaparSql(Lforaneo.caja) + "';");
                                                    id = "0";
                                                }
                                            }
                                            else
                                            {
                                                mensaje = "No existe la caja.";
                                            }
                                        }
                                        else
                                        {
                                            mensaje = "El vendedor cancelado.";
                                        }
                                    }
                                    else
                                    {
                                        mensaje = "Tipo de vendedor no permitido.";
                                    }
                                }
                                else
                                {
                                    mensaje = "El usuario no es vendedor.";
                                }
                            }
                        }
                        else
                        {
                            // The status is looked up in tblStatUsuarios and its description is
                            // lowercased into the message; ESTATUS is placed unquoted, so it is
                            // compared as a number.
                            mensaje = "El usuario se encuentra " + clsBaseDatos.stringValor("SELECT DES_EST FROM tblStatUsuarios WHERE COD_EST = " + _tblUsuarios.Rows[0]["ESTATUS"].ToString()).ToLower();
                        }

                    }
                    else
                    {
                        mensaje = "El password no es correcto.";
                        id = "3";

                    }
                }
                else
                {
                    mensaje = "El usuario no existe.";
                    id = "2";
                }

            }
            else
            {
                mensaje = "No pueden ir los datos vacios.";
            }

            clsLoginR clsLoginR = new clsLoginR();
            Usuario clsUsuario = new Usuario();
            // User data is filled only on success; on any refusal usuario is serialized as an
            // empty Usuario object rather than null.
            if (id == "0")
            {
                if (_tblUsuarios.Rows.Count > 0)
                {
                    clsUsuario.estatus = _tblUsuarios.Rows[0]["ESTATUS"].ToString() != "9" ? "1" : "0";
                    clsUsuario.tipo = _tblUsuarios.Rows[0]["TIP_USU"].ToString();
                    clsUsuario.nombre = _tblUsuarios.Rows[0]["NOM_USU"].ToString();
                }
            }

            clsLoginR.id = id;
            clsLoginR.descripcion = mensaje;
            clsLoginR.usuario = clsUsuario;

            // Written to the same log file as Validar, so each call replaces what the other wrote.
            GuardaBitacora(@"C:\temp\Valida.txt", JsonConvert.SerializeObject(clsLoginR, Formatting.Indented));
            return JsonConvert.SerializeObject(clsLoginR, Formatting.Indented);

        }

        /// <summary>
        /// Lists registers with VEN_CAJ = 4 as code and description pairs. An empty result adds the
        /// database layer's mensaje to the reply; an exception gives its message and an empty list.
        /// </summary>
        public string Cajas()
        {
            clsBaseDatos clsBaseDatos = new clsBaseDatos();
            string mensajeCaja = "";
            DataTable susCajas = new DataTable();
            clsCaja clsCaja = new clsCaja();
            try
            {
                susCajas = clsBaseDatos.datatableBD("SELECT * FROM tblCajas WHERE VEN_CAJ = 4;");
                if (susCajas.Rows.Count == 0)
                {
                    mensajeCaja = string.Concat("No hay cajas para desplegar." + Environment.NewLine + "menajeBD: " + clsBaseDatos.mensaje);
                }
            }
            catch (Exception ex)
            {
                mensajeCaja = ex.Message;
            }
            finally
            {
                List<clsCajas> clsCajas = new List<clsCajas>();
                foreach (DataRow dataRow in susCajas.Rows)
                {
                    clsCajas.Add(new clsCajas()
                    {
                        Codigo = dataRow["COD_CAJ"].ToString(),
                        Descripcion = dataRow["DES_CAJ"].ToString()
                    });
                }
                clsCaja.Mensaje = mensajeCaja;
                clsCaja.Cajas = clsCajas;
            }
            return JsonConvert.SerializeObject(clsCaja);
        }

        /// <summary>
        /// The branch code comes from tblParametrosGenerales and filters the warehouses together
        /// with the requested type, so only warehouses of the configured branch are listed.
        /// TipoAlmacen is an int, so it is written into the SQL as a number.
        /// </summary>
        public string Almacenes(int TipoAlmacen)
        {
            clsBaseDatos clsBaseDatos = new clsBaseDatos();
            string COD_SUCU = "";
            string mensajeAlmacen = "";
            DataTable susPagos = new DataTable();
            clsListaES clsListaES = new clsListaES();
            try
            {
                COD_SUCU = clsBaseDatos.stringValor("select COD_SUCU FROm tblParametrosGenerales;");
                susPagos = clsBaseDatos.datatableBD("SELECT * FROM tblCatAlmacenes WHERE COD_TIP=" + TipoAlmacen + " AND COD_SUCU = '" + COD_SUCU + "';");
                if (susPagos.Rows.Count == 0)
                {
                    // An empty result is not an error: the reply still has an empty Listas with
                    // this message.
                    mensajeAlmacen = "No hay almacenes para desplegar.";
                }
            }
            catch (Exception ex)
            {
                mensajeAlmacen = ex.Message;
            }
            finally
            {
                List<Lista.clsLista> clsLista = new List<Lista.clsLista>();
                foreach (DataRow dataRow in susPagos.Rows)
                {
                    clsLista.Add(new Lista.clsLista()
                    {
                        Id = dataRow["COD_ALM"].ToString(),
                        Descripcion = dataRow["DES_ALM"].ToString()
                    });
                }
                clsListaES.Mensaje = mensajeAlmacen;
                clsListaES.Listas = clsLista;
            }
            return JsonConvert.SerializeObject(clsListaES);
        }

        /// <summary>
        /// Returns a bare JSON array of note id and description pairs linked to the article, not a
        /// wrapped response; if the query throws, susNotas stays empty and the result is "[]".
        /// </summary>
        public string Notas(string codigo)
        {

            clsBaseDatos clsBaseDatos = new clsBaseDatos();
            string jsonNotas = "";
            DataTable susNotas = new DataTable();
            clsListaES clsListaES = new clsListaES();
            try
            {
                susNotas = clsBaseDatos.datatableBD("SELECT b.COD_NOTA, b.DES_NOTA FROM tblNotasPorArticulo as a INNER JOIN tblNotasyMotivos as b ON a.COD_NOTA = b.COD_NOTA WHERE a.COD_ART = '" + EscaparSql(codigo) + "'; ");
            }
            catch (Exception ex)
            {
                string mensajeNotas = ex.Message;
            }
            finally
            {
                List<Lista.clsLista> clsLista = new List<Lista.clsLista>();
                foreach (DataRow dataRow in susNotas.Rows)
                {
                    clsLista.Add(new Lista.clsLista()
                    {
                        Id = dataRow["COD_NOTA"].ToString(),
                        Descripcion = dataRow["DES_NOTA"].ToString()
                    });
                }               
                jsonNotas = JsonConvert.SerializeObject(clsLista);
            }
            return jsonNotas;
        }



        #region comanda
        /// <summary>
        /// For each requested article, inserts a tblRenMesas line, a tblComandas entry and, when it
        /// has modifiers, tblModifComanda rows, all in one batch per article. The table's current
        /// NUM_COM gives the order number and the user's vendor code is stamped on each line. It
        /// stops at the first batch that fails; only when every batch succeeds does it call
        /// tablaParaImprimir. An empty Listas leaves respuestaComanda false, so the reply is
        /// IdRespuesta "1" and nothing is printed.
        /// </summary>
        public string OrdenComanda1(string jsonSolicitud) {

            listaComanda = new List<rstArregloTicket>();
            clsComandas clsComanda = new clsComandas();

            clsComanda = JsonConvert.DeserializeObject<clsComandas>(jsonSolicitud);

            DevuelvePrecios dp = new DevuelvePrecios();
            clsBaseDatos clsBaseDatos = new clsBaseDatos();

            bool respuestaComanda = false;
            string _sqlstr = "";
            string _devuelveArt = "";
            string _insertarArt = "";
            string maxOrden = "";
            string area = "0";
            string _devuelveModificadores = "";

            string vendedorPrincipal = clsBaseDatos.stringValor("SELECT COD_VEN FROM tblvendedores WHERE COD_USU='" + EscaparSql(clsComanda.COD_USU) + "'");
            int renglon = 1;
            string numeroComanda = clsBaseDatos.stringValor("SELECT NUM_COM FROM tblMesas WHERE COD_MESA='" + EscaparSql(clsComanda.COD_MESA) + "'");
            int renFolPos = 1;
            int maxOrdenint = 0;
            string nota = "";

            decimal Cantidad;
            decimal precio;
            foreach (ListaComandaArticulos c in clsComanda.Listas)
            {

                // The dp properties read below (UnidadActual, PrecioSinImpuestos,
                // PrecioConImpuestos, tax percentages, discount, ImpuestoEnImporte) are the values
                // left by this call for the current article.
                dp.DevuelvePrecio(clsBaseDatos.cxnBD, ref _sqlstr, c.COD_ART, 1M, "", 1, 0M, false, true);
            
                string _CAN_PRO = "";

                // A quantity of 0 is treated as 1, and the text form is used both in the SQL and
                // for the multiplications below.
                if (c.CAN_PRO == 0)
                {
                    _CAN_PRO = "1";
                }
                else
                {
                    _CAN_PRO = c.CAN_PRO.ToString();
                }

                // The caller's price is what goes into PRE_IVA and IMPORTE, while PRE_PRO and the
                // ticket line use prices from dp.
                precio = Convert.ToDecimal(c.PRE_ART.ToString());

                // Account "0" is stored as account "1".
                if (c.NUM_CTA == "0")
                {
                    c.NUM_CTA = "1";
                }

                area = clsBaseDatos.stringValor("SELECT COD_AIM FROM tblCatArticulos WHERE COD1_ART = '" + EscaparSql(c.COD_ART) + "'");
                clsBaseDatos.stringValor("SELECT ORD_COM + 1 FROM tblComandas WHERE COD_AIM = " + area + ";");
                // The order position is one past the highest ORD_COM of the article's print area.
                // For example, a maximum of 7 gives 8; with no rows the text is empty, becomes
                // "1", and the position is 2.
                maxOrden = clsBaseDatos.stringValor("SELECT MAX(ORD_COM) AS MAXORDEN FROM tblComandas WHERE COD_AIM=" + area + ";");
                if (maxOrden.Length == 0)
                {
                    maxOrden = "1";
                }
                maxOrdenint = Convert.ToInt32(maxOrden);
                renFolPos = 1 + maxOrdenint;

                // Turns each lone \n into \r\n and leaves existing \r\n pairs alone, e.g.
                // "a\nb\r\nc" becomes "a\r\nb\r\nc".
                nota = Regex.Replace(c.NOTA, @"(?<!\r)\n", "\r\n");

                // Text that comes from the request is passed as parameters, while values computed
                // here (quantities, prices, order numbers, area) are written into the SQL text
                // directly.
                Dictionary<string, object> parametros = new Dictionary<string, object> { { "@COD_MESA", clsComanda.COD_MESA }, { "@DES_PRO", c.DES_PRO },
                    { "@COD_ALM", clsComanda.COD_ALM }, { "@COD_ART", c.COD_ART }, { "@NOTA", nota }, { "@MES_ADJUNTA", clsComanda.MES_ADJUNTA },
                    { "@NUM_CTA", c.NUM_CTA }, { "@ALM_MP", clsComanda.ALM_MP } };
                // IMPORTE is quantity times the caller's price, e.g. 2 × 45.50 = 91.00. NUM_REN
                // counts 1, 2, 3… within this request, and the date and time are taken from the
                // local clock.
                _devuelveArt = "INSERT INTO tblRenMesas (COD_MESA, DES_PRO, CAN_PRO, PRE_IVA, COD_UND, IMPORTE, PRE_PRO, TOT_IMP1, TOT_IMP2, VENDEDOR, COD_ALM, DESC_PRO, CANCELADO, COD1_ART, DES_ADI, NUM_REN, NUM_COM, COD_AIM, NOTA_COM, CLI_COM, IMPTO_IMP, MES_ADJ, NUM_CTA, ALM_MP, FECHA_COM, HORA_COM, PROMO_CANT1, PROMO_CANT2, TOT_IMP0) values (@COD_MESA, @DES_PRO, " + _CAN_PRO + ", " + precio + ", '" + dp.UnidadActual + "',  " + (Convert.ToDecimal(_CAN_PRO) * precio) + ", " + dp.PrecioSinImpuestos + ", " + dp.PorcentajeImpuesto1 + ", " + dp.PorcentajeImpuesto2 + ", '" + vendedorPrincipal + "', @COD_ALM, " + dp.DescuentoAplicadoAlPrecio + ", 0, @COD_ART, 0, " + renglon + ",  " + numeroComanda + ", " + area + ", @NOTA, 'PUBLIC', " + dp.ImpuestoEnImporte + ", @MES_ADJUNTA,  @NUM_CTA, @ALM_MP, '" + DateTime.Now.ToString("yyyyMMdd") + "', '" + DateTime.Now.ToString("HH:mm:ss") + "', 0, 0, 0); ";
                // The tblComandas entry carries the area's order position, origin 1 and the hour
                // as HH:mm, and is sent in the same batch as the line insert.
                _insertarArt = _devuelveArt + " INSERT INTO tblComandas (COD_MESA, FOLIO, CAN_ART, COD1_ART, MOD_ART, NUM_COM, COD_AIM, NOTA_COM, NUM_CTA, PREP_ART, ORD_COM, ORIGEN, NUM_REN, MESA_ADJ, HORA_REG) values (@COD_MESA, '', " + _CAN_PRO + ", @COD_ART, 0, " + numeroComanda + ", " + area + ", @NOTA,  @NUM_CTA,0, " + renFolPos + ", 1, " + renglon + ", @MES_ADJUNTA,'" + DateTime.Now.ToString("HH:mm") + "'); ";

                // With modifiers, a first row records the article itself as ingredient with
                // MODIFICABLE 1 and the line quantity; each modifier then adds a row with
                // MODIFICABLE 0.
                if (c.Modificadores.Count > 0) //Modificadores
                {
                    _insertarArt = _insertarArt + "INSERT INTO tblModifComanda (COD_MESA, NUM_COM, NUM_CTA, COD1_ART, INGREDIENTE, MODIFICABLE, CANT_ING, MESA_ADJ, NUM_REN, FOLIO, UND_ING) values (@COD_MESA, " + numeroComanda + ", @NUM_CTA, @COD_ART, @COD_ART, 1, " + _CAN_PRO + ", @MES_ADJUNTA, " + renglon + ", '', '" + dp.UnidadActual + "'); ";
                    Cantidad = 0;
                    string unidad = "";
                    foreach (Modificadores m in c.Modificadores)
                    {

                        // A nonzero codlista takes the per-unit amount and unit from the
                        // selectable list; otherwise they come from the package line for this
                        // modifier, or, when it is not a package line, from the line of the
                        // article it can replace according to tblIntercambiables. Prefixing "0"
                        // makes empty text parse as zero, e.g. "" becomes "0" and "2.5" becomes
                        // "02.5" = 2.5.
                        if (m.codlista != 0)
                        {
                            _devuelveModificadores = "SELECT * FROM tblListasSeleccionables WHERE COD_ART = '" + EscaparSql(m.id) + "'  AND COD_LISTA=" + m.codlista + ";";
                            DataTable susModificadoresLista = clsBaseDatos.datatableBD(_devuelveModificadores);
                            Cantidad = (m.cantidad * Convert.ToDecimal("0" + susModificadoresLista.Rows[0]["CANT_ING"].ToString()));
                            unidad = susModificadoresLista.Rows[0]["UND_ING"].ToString();
                        }
                        else
                        {
                            _devuelveModificadores = "SELECT * FROM tblRenPaquetes WHERE COD1_PAQ = '" + EscaparSql(c.COD_ART) + "' AND COD1_ART = '" + EscaparSql(m.id) + "'";

                            DataTable susModificadores = clsBaseDatos.datatableBD(_devuelveModificadores);
                            string articuloIntercambiable = "";
                            if (susModificadores.Rows.Count == 0)
                            {
                                articuloIntercambiable = clsBaseDatos.stringValor("SELECT COD_ART FROM tblIntercambiables WHERE  COD_PAQ = '" + EscaparSql(c.COD_ART) + "' AND COD_INT = '" + EscaparSql(m.id) + "'");
                                _devuelveModificadores = "SELECT CAN_ART FROM tblRenPaquetes WHERE COD1_PAQ = '" + EscaparSql(c.COD_ART) + "' AND COD1_ART = '" + EscaparSql(articuloIntercambiable) + "'; ";
                                Cantidad = (m.cantidad * Convert.ToDecimal("0" + clsBaseDatos.stringValor(_devuelveModificadores)));
                                _devuelveModificadores = "SELECT COD_UND FROM tblRenPaquetes  WHERE COD1_PAQ = '" + EscaparSql(c.COD_ART) + "' AND COD1_ART = '" + EscaparSql(articuloIntercambiable) + "';";
                                unidad = clsBaseDatos.stringValor(_devuelveModificadores);
                            }
                            else
                            {
                                Cantidad = (m.cantidad * Convert.ToDecimal("0" + susModificadores.Rows[0]["CAN_ART"].ToString()));
                                unidad = susModificadores.Rows[0]["COD_UND"].ToString();
                            }
                        }

                        // Scales the per-unit amount by the line quantity, e.g. cantidad 2 ×
                        // CAN_ART 0.5 × CAN_PRO 3 = 3.
                        Cantidad *= Convert.ToDecimal(_CAN_PRO);

                        // The name is built from the dictionary's current size, so each is unique:
                        // the eight base parameters make the first modifier @ING8, the next @ING9,
                        // and so on. The dictionary is rebuilt for each article, so numbering
                        // restarts each time.
                        string ingrediente = "@ING" + parametros.Count;
                        parametros.Add(ingrediente, m.id);
                        _insertarArt = _insertarArt + "INSERT INTO tblModifComanda (COD_MESA, NUM_COM, NUM_CTA, COD1_ART, INGREDIENTE, MODIFICABLE, CANT_ING, MESA_ADJ, NUM_REN, FOLIO, UND_ING) values (@COD_MESA, " + numeroComanda + ", @NUM_CTA, @COD_ART, " + ingrediente + ", 0, " + Cantidad + ", @MES_ADJUNTA, " + renglon + ", '', '" + unidad + "'); ";
                    }
                }

                // All statements for this article go in one call with its parameters; a false
                // result ends the loop, no ticket line is added for that article, and the reply
                // becomes IdRespuesta "1".
                respuestaComanda = clsBaseDatos.ejecuta(_insertarArt, parametros);
                if (respuestaComanda == false)
                {
                    break;
                }

                String _COD_IMP = "0";
                string _IMP2_ART = "0";
                bool recModif = false;

                // Tax codes stay "0" when the article is not found in tblCatArticulos.
                DataTable _susImpArt = clsBaseDatos.datatableBD("SELECT COD_IMP,IMP2_ART FROM tblCatArticulos WHERE COD1_ART='" + EscaparSql(c.COD_ART) + "';");
                if (_susImpArt.Rows.Count > 0)
                {
                    _COD_IMP = _susImpArt.Rows[0]["COD_IMP"].ToString();
                    _IMP2_ART = _susImpArt.Rows[0]["IMP2_ART"].ToString();
                }

                // A package with REC_MODIF other than "0" makes the ticket line carry the article
                // code in COD1_PAQ; otherwise that field is empty.
                DataTable susRecModif = clsBaseDatos.datatableBD("SELECT REC_MODIF FROM tblEncPaquetes WHERE COD1_PAQ = '" + EscaparSql(c.COD_ART) + "';");
                if (susRecModif.Rows.Count > 0)
                {
                    if (susRecModif.Rows[0]["REC_MODIF"].ToString() == "0")
                    {
                        recModif = false;
                    }
                    else
                    {
                        recModif = true;
                    }
                }


                // IMPO_REN uses the price with taxes from dp, so it can differ from the IMPORTE
                // stored in tblRenMesas, which uses the caller's price.
                rstArregloTicket rArreglo = new rstArregloTicket
                {
                    COD1_PAQ = recModif == true ? c.COD_ART.ToString() : "",
                    CANT_ART = _CAN_PRO,
                    COD1_ART = c.COD_ART,
                    DES_ART = c.DES_PRO,
                    COD_UNI = dp.UnidadActual,
                    PREC_UNI = dp.PrecioSinImpuestos.ToString(),
                    PCIO_VEN = dp.PrecioConImpuestos.ToString(),
                    POR_DES = dp.DescuentoAplicadoAlPrecio.ToString(),
                    IMPO_REN = (Convert.ToDecimal(_CAN_PRO) * dp.PrecioConImpuestos).ToString(),
                    RENGLON = renglon.ToString(),
                    IMPTO_IMP = dp.ImpuestoEnImporte.ToString(),
                    COD_AIMP = area,
                    COMANDA = numeroComanda,
                    NOTAS = c.NOTA,
                    VENDEDOR = vendedorPrincipal,
                    COD_AGR = "0",
                    COD1_IMP = _COD_IMP,
                    COD2_IMP = _IMP2_ART
                };
                listaComanda.Add(rArreglo);
                renglon++;
            }

            if (respuestaComanda == true)
            {
                // Called only after every article was stored; it receives the original request
                // JSON with the order number and vendor.
                tablaParaImprimir(jsonSolicitud, numeroComanda, vendedorPrincipal);
            }
            clsMensaje clsMensaje = new clsMensaje();

            if (respuestaComanda == true)
            {
                clsMensaje.IdRespuesta = "0";
            }
            else
            {
                clsMensaje.IdRespuesta = "1";

            }
            // Mensaje is always empty; success or failure is conveyed by IdRespuesta alone.
            clsMensaje.Mensaje = "";
            return JsonConvert.SerializeObject(clsMensaje, Formatting.Indented);

        }
        #endregion

        /// <summary>
        /// Escribe la bitácora de una petición; si el archivo no se puede escribir la petición sigue su curso.
        /// </summary>
        private static void GuardaBitacora(string archivo, string texto)
        {
            // Only IOException, which includes a missing directory, is swallowed; WriteAllText
            // replaces the file, so it holds only the latest text.
            try
            {
                File.WriteAllText(archivo, texto);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Null becomes an empty string. Otherwise quotes and backslashes are escaped by
        /// MySqlHelper.EscapeString, which only protects text placed between single quotes, as at
        /// every call site in this class.
        /// </summary>
        private static string EscaparSql(string valor)
        {
            if (valor == null)
            {
                return "";
            }
            return MySqlHelper.EscapeString(valor);
        }
    }
}

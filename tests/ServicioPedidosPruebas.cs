/*
 * Runs the home-delivery order operations of Service1 against real tables and checks both the JSON
 * replies and what each call writes. xUnit builds a new instance for each test, so the constructor
 * clears every table these operations touch and seeds the same rows before every test. A test adds
 * its own orders through Pedido or raw SQL and calls a service method with a JSON string made by
 * Js. It parses the reply with J and compares fields joined with '|' by C. It then reads the
 * tables back with V, Enc or Comandas to confirm what changed and what stayed.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PS_PagoCuenta;
using Xunit;

namespace Pruebas
{
    /// <summary>Operaciones de pedidos a domicilio de Service1 sobre renglones que cada prueba pone en ps_pruebas.</summary>
    public class ServicioPedidosPruebas
    {
        /// <summary>
        /// Each test gets its own Service1, because xUnit constructs this class once per test
        /// method.
        /// </summary>
        private readonly Service1 servicio = new Service1();

        public ServicioPedidosPruebas()
        {
            // The deletes come before the inserts, so rows left by earlier tests cannot change
            // counts such as COUNT(*) = 0. The seed adds customer C1, which Pedido uses. It adds
            // articles HAMB and QUESO, whose descriptions appear in partidas and modifiers. It
            // also adds descriptions for statuses 6 and 12.
            BaseDePrueba.Ejecuta(
                "DELETE FROM tblCatClientes", "DELETE FROM tblGpoClientes", "DELETE FROM tblEmpresa", "DELETE FROM tblCatAgrupacionCte",
                "DELETE FROM tblEncPedidosRest", "DELETE FROM tblRenPedidosRest", "DELETE FROM tblCatArticulos", "DELETE FROM tblModifComanda",
                "DELETE FROM tblComandas", "DELETE FROM tblMesas", "DELETE FROM tblstatusdoc", "DELETE FROM tblUsuarios",
                "DELETE FROM tblvendedores", "DELETE FROM tblservicioselec",
                "INSERT INTO tblCatClientes (COD_CLI, NOM_CLI, CALL_NUM, COL_CLI, COP_CLI, TEL1_CLI, MAIL_CLI, RFC_CLI, NUM_EXT) VALUES "
                + "('C1', 'Ana Ruiz', 'Juarez 10', 'Centro', '06700', '5550001', 'ana@x.mx', 'RUAA800101', '10')",
                "INSERT INTO tblCatArticulos (COD1_ART, DES1_ART) VALUES ('HAMB', 'Hamburguesa'), ('QUESO', 'Queso extra')",
                "INSERT INTO tblstatusdoc (COD_STS, DES_STS) VALUES (6, 'No aplicado'), (12, 'En ruta')");
        }

        private static JObject J(string respuesta) => JObject.Parse(respuesta);
        private static string Js(object peticion) => JsonConvert.SerializeObject(peticion);
        /// <summary>
        /// Convert.ToString turns a null or DBNull result into an empty string and a number into
        /// its text, so counts compare as strings such as "0".
        /// </summary>
        private static string V(string sql) => Convert.ToString(BaseDePrueba.Valor(sql));
        /// <summary>
        /// Joins the chosen header columns of one order with MySQL CONCAT_WS, which skips NULLs but
        /// keeps empty strings. For example, P3 in the last test reads "|12", because Pedido stored
        /// FOL_REF as ''. By default only STS_PED is returned.
        /// </summary>
        private static string Enc(string folio, string campos = "STS_PED") => V("SELECT CONCAT_WS('|', " + campos + ") FROM tblEncPedidosRest WHERE FOL_PED = '" + folio + "'");
        /// <summary>
        /// A missing property casts to a null string, which string.Join treats as empty. So an
        /// absent or empty Folio shows up as the trailing empty piece in "2|Error: Servicio no
        /// disponible.|".
        /// </summary>
        private static string C(JToken t, params string[] nombres) => string.Join("|", nombres.Select(n => (string)t[n]));
        /// <summary>
        /// PASS1_USU holds this Base64 form of the UTF-8 text "clave1", while the login requests
        /// send the plain text, so LoginRepartidor must match the plain value against the encoded
        /// one.
        /// </summary>
        private static readonly string Clave = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("clave1"));

        /// <summary>
        /// Reports "comandas|modifier rows" for one folio. Right after Pedido it reads "0|2", since
        /// Pedido writes two tblModifComanda rows and no comanda.
        /// </summary>
        private static string Comandas(string folio) => V("SELECT COUNT(*) FROM tblComandas WHERE FOLIO = '" + folio + "'") + "|"
            + V("SELECT COUNT(*) FROM tblModifComanda WHERE FOLIO = '" + folio + "'");

        /// <summary>
        /// Inserts an order for C1 worth 250, with TIPO_ENTREGA 1 and one HAMB line (quantity 2,
        /// PRE_ART 100, PCIO_UNI 116). It adds two modifier rows: HAMB with MODIFICABLE 1 and QUESO
        /// with MODIFICABLE 0 and quantity 1.5. The tests expect only the QUESO row in
        /// ModificadoresIng. The order type defaults to 4, and the delivery person and reference
        /// default to ''.
        /// </summary>
        private static void Pedido(string folio, int sts, string ven = "", int tipoPed = 4, string folRef = "")
        {
            BaseDePrueba.Ejecuta("INSERT INTO tblEncPedidosRest (FOL_PED, TIPO_PED, COD_CLI, TOT_PED, STS_PED, VEN_ENT, FOL_REF, TIPO_ENTREGA) VALUES ('"
                + folio + "', " + tipoPed + ", 'C1', 250, " + sts + ", '" + ven + "', '" + folRef + "', 1)",
                "INSERT INTO tblRenPedidosRest (FOL_PED, NUM_REN, COD1_ART, COD_UND, CAN_PRE, PRE_ART, PCIO_UNI) VALUES ('" + folio + "', 1, 'HAMB', 'PZA', 2, 100, 116)",
                "INSERT INTO tblModifComanda (FOLIO, COD1_ART, INGREDIENTE, MODIFICABLE, CANT_ING) VALUES ('" + folio + "', 'HAMB', 'HAMB', 1, 2), ('" + folio + "', 'HAMB', 'QUESO', 0, 1.5)");
        }

        [Fact]
        public void BuscaCliente_DevuelveLosDatosDelCliente()
        {
            JObject r = J(servicio.BuscaCliente(Js(new { COD_CLI = "C1" })));
            Assert.Equal("0", (string)r["Codigo"]);
            Assert.Equal("Ana Ruiz|Juarez 10|06700|ana@x.mx", C(r["DatosCliente"], "NOM_CLI", "CALL_NUM", "COP_CLI", "MAIL_CLI"));
        }

        [Fact]
        public void ClienteDesconocido_NoSeEncuentraNiTienePedidos()
        {
            // An unknown code gets Codigo 1 from both BuscaCliente and ConsultaPedidos, each with
            // its own message.
            JObject r = J(servicio.BuscaCliente(Js(new { COD_CLI = "NADIE" })));
            Assert.Equal("1|No existe el cliente.", C(r, "Codigo", "Mensaje"));
            r = J(servicio.ConsultaPedidos(Js(new { CodCliente = "NADIE" })));
            Assert.Equal("1|No existen folios", C(r, "Codigo", "Mensaje"));
        }

        [Fact]
        public void GuardaCliente_GuardaElClienteNuevoConSuTelefonoYSuGrupo()
        {
            // The new customer takes COD_CD, COD_EDO and COD_PAIS from the tblEmpresa row with
            // COD_EMPRESA 1, and its group from tblCatAgrupacionCte.
            BaseDePrueba.Ejecuta("INSERT INTO tblEmpresa (COD_EMPRESA, COD_CD, COD_EDO, COD_PAIS) VALUES (1, 'CDMX', '09', 'MEX')",
                "INSERT INTO tblCatAgrupacionCte (COD_AGR, COD_GPO) VALUES (1, 7)");

            // An empty COD_CLI marks a new customer. The single quote in the name must reach the
            // table unchanged, and the returned code is TEL1_CLI, which becomes the stored
            // COD_CLI.
            string codigo = servicio.GuardaCliente(Js(new { COD_CLI = "", NOM_CLI = "Luis O'Hara", CALL_NUM = "Reforma 5", COL_CLI = "Roma",
                TEL1_CLI = "5559999", RFC_CLI = "OALU900101", NUM_EXT = "5", NUM_INT = "B", COP_CLI = "06760", MAIL_CLI = "" }));

            Assert.Equal("5559999", codigo);
            Assert.Equal("Luis O'Hara|Reforma 5|06760|5559999|CDMX|09|MEX|B",
                V("SELECT CONCAT_WS('|', NOM_CLI, CALL_NUM, COP_CLI, TEL1_CLI, COD_CID, COD_EST, COD_PAIS, NUM_INT) FROM tblCatClientes WHERE COD_CLI = '5559999'"));
            // The group row pairs COD_GPO 7 with COD_AGR 1, exactly the row seeded in
            // tblCatAgrupacionCte.
            Assert.Equal("7|1", V("SELECT CONCAT_WS('|', COD_GPO, COD_AGR) FROM tblGpoClientes WHERE COD_CLI = '5559999'"));
        }

        [Fact]
        public void GuardaCliente_ClienteExistenteNoSeDuplicaNiSeCambia()
        {
            // An existing COD_CLI is returned as given. The different name in the request is not
            // written, and no group row is added.
            Assert.Equal("C1", servicio.GuardaCliente(Js(new { COD_CLI = "C1", NOM_CLI = "Otro nombre", TEL1_CLI = "5550001" })));
            Assert.Equal("Ana Ruiz", V("SELECT NOM_CLI FROM tblCatClientes WHERE COD_CLI = 'C1'"));
            Assert.Equal("0", V("SELECT COUNT(*) FROM tblGpoClientes"));
        }

        [Fact]
        public void GuardaCliente_SinEmpresaNoDevuelveCodigoDeClienteNoGuardado()
        {
            // The constructor deleted every tblEmpresa row, and with none present the call returns
            // an empty string and inserts no customer.
            Assert.Equal("", servicio.GuardaCliente(Js(new { COD_CLI = "", NOM_CLI = "Luis", TEL1_CLI = "5559999" })));
            Assert.Equal("0", V("SELECT COUNT(*) FROM tblCatClientes WHERE COD_CLI = '5559999'"));
        }

        [Fact]
        public void ConsultaPedidos_DevuelveLosPedidosADomicilioVigentesDelCliente()
        {
            // P1 has type 4 and status 12, P2 has type 4 and status 4, and P3 has type 1 and
            // status 6. Only P1 is expected back, so neither of the other two combinations
            // qualifies.
            Pedido("P1", 12, folRef: "AUT55");
            Pedido("P2", 4);
            Pedido("P3", 6, tipoPed: 1);

            JObject r = J(servicio.ConsultaPedidos(Js(new { CodCliente = "C1" })));

            Assert.Equal("0", (string)r["Codigo"]);
            JToken f = Assert.Single(r["Folios"]);
            // FolioAdicional carries the FOL_REF inserted by Pedido, and the customer name and
            // mail come from tblCatClientes.
            Assert.Equal("P1|AUT55|en ruta|Ana Ruiz|ana@x.mx", C(f, "Folio", "FolioAdicional", "DesEstatus", "NombreCli", "MailCli"));
            JToken p = Assert.Single(f["Partidas"]);
            // Precio reports PCIO_UNI (116) as stored with four decimals, not PRE_ART (100).
            Assert.Equal("HAMB|Hamburguesa|116.0000", C(p, "Codigo", "Descripcion", "Precio"));
            // Only the QUESO modifier, with MODIFICABLE 0, is listed; the HAMB row with
            // MODIFICABLE 1 is not. It shows the tblCatArticulos description and the quantity 1.5.
            Assert.Equal("Queso extra|1.5", C(Assert.Single(p["ModificadoresIng"]), "Descripcion", "Cantidad"));
        }

        [Fact]
        public void BuscaTransaccion_PreguntaAlServicioCentralPorLaTerminalYLaTransaccion()
        {
            JObject r = J(servicio.BuscaTransaccion(Js(new { NUM_TERMINAL = "T7", NUM_TRANSAC = "123" })));
            // The reply echoes both request values in the not-found message with Codigo 1.
            Assert.Equal("1|La terminal T7 no tiene la transacción 123.", C(r, "Codigo", "Mensaje"));
        }

        [Fact]
        public void GeneraPedido_SinLicenciaSeRechazaSinEscribirNada()
        {
            string peticion = Js(new { CAM_PED = 0, Total = 232, Notas = "", FormaPago = "Efectivo", Mesa = "",
                Articulos = new[] { new { Codigo = "HAMB", Unidad = "PZA", Cantidad = 2, Precio = 116, NumPartida = 1, Notas = "" } },
                Cliente = new { COD_CLI = "", NOM_CLI = "Nuevo", TEL1_CLI = "5552222", MAIL_CLI = "n@x.mx" }, TipoEnvio = new { TipoEnvio = 1 } });

            // The first pass has no tblservicioselec row, and the second inserts one for PRUEBAS.
            // Both must answer Codigo 2 with an empty Folio, and the row from the second pass
            // stays for the checks after the loop.
            foreach (string usuario in new[] { null, "PRUEBAS" })
            {
                if (usuario != null)
                    BaseDePrueba.Ejecuta("INSERT INTO tblservicioselec (PSE_USUARIO) VALUES ('" + usuario + "')");
                Assert.Equal("2|Error: Servicio no disponible.|", C(J(servicio.GeneraPedido(peticion)), "Codigo", "Mensaje", "Folio"));
            }
            // Neither rejection may write an order header or create the customer sent in the
            // request (TEL1_CLI 5552222).
            Assert.Equal("0", V("SELECT COUNT(*) FROM tblEncPedidosRest"));
            Assert.Equal("0", V("SELECT COUNT(*) FROM tblCatClientes WHERE COD_CLI = '5552222'"));
        }

        [Fact]
        public void BuscaMesa_EncuentraLaMesaYAvisaDeLaDesconocida()
        {
            BaseDePrueba.Ejecuta("INSERT INTO tblMesas (COD_MESA, DES_MES) VALUES ('M1', 'Terraza 1')");

            JObject r = J(servicio.BuscaMesa("M1"));
            Assert.Equal("0|M1", C(r, "Codigo", "CodMesa"));

            r = J(servicio.BuscaMesa("M9"));
            Assert.Equal("1|No existe la mesa con el código M9", C(r, "Codigo", "Mensaje"));
            // For an unknown mesa, CodMesa is missing or null, and the cast yields null either
            // way.
            Assert.Null((string)r["CodMesa"]);
        }

        /// <summary>
        /// In both cases FOL_REF takes numeroAutorizado. With status 6 the status is kept, while
        /// status 12 becomes 13.
        /// </summary>
        [Theory]
        [InlineData(6, 6)]
        [InlineData(12, 13)]
        public void ActualizaReferencia_GuardaLaReferenciaYSoloElPedidoNoPendienteQuedaEntregado(int estatus, int estatusFinal)
        {
            Pedido("P1", estatus);
            JObject r = J(servicio.ActualizaReferencia(Js(new { folio = "P1", numeroAutorizado = "AUT77" })));
            Assert.Equal("0|Folio Actualizado", C(r, "Codigo", "Mensaje"));
            Assert.Equal("AUT77|" + estatusFinal, Enc("P1", "FOL_REF, STS_PED"));
        }

        [Fact]
        public void CancelaPedido_CancelaElPedidoPendienteYBorraSusComandas()
        {
            Pedido("P1", 6);
            Pedido("P2", 6);
            // Both orders get a comanda, so the checks on P2 prove that the deletion is limited to
            // the cancelled folio.
            BaseDePrueba.Ejecuta("INSERT INTO tblComandas (FOLIO, COD1_ART) VALUES ('P1', 'HAMB'), ('P2', 'HAMB')");

            JObject r = J(servicio.CancelaPedido(Js(new { folio = "P1" })));

            Assert.Equal("0|Estatus Actualizado", C(r, "Codigo", "Mensaje"));
            // Cancelling sets STS_PED 4 and STS_ENTREGA 1. Comandas then reads "0|0", so P1's
            // comanda and both of Pedido's modifier rows are gone, while P2 keeps "1|2" and status
            // 6.
            Assert.Equal("4|1", Enc("P1", "STS_PED, STS_ENTREGA"));
            Assert.Equal("0|0", Comandas("P1"));
            Assert.Equal("1|2", Comandas("P2"));
            Assert.Equal("6", Enc("P2"));
        }

        [Fact]
        public void CancelaPedido_RechazaElPedidoEnRutaConSuEstatus()
        {
            Pedido("P1", 12, ven: "R1");
            BaseDePrueba.Ejecuta("INSERT INTO tblComandas (FOLIO, COD1_ART) VALUES ('P1', 'HAMB')");

            JObject r = J(servicio.CancelaPedido(Js(new { folio = "P1" })));

            // Status 12 blocks cancellation with Codigo 3. The message ends with text matching the
            // description seeded for 12 in tblstatusdoc, and the status and comanda are left in
            // place.
            Assert.Equal("3|No es posible la cancelación porque el pedido está: En ruta", C(r, "Codigo", "Mensaje"));
            Assert.Equal("12", Enc("P1"));
            Assert.Equal("1", V("SELECT COUNT(*) FROM tblComandas WHERE FOLIO = 'P1'"));
        }

        [Fact]
        public void ConsultaPedidosRepartidor_DevuelveSusPedidosEnRutaYEntregadosConLaDireccion()
        {
            // R1 has orders with statuses 12, 13 and 11, and R2 has one with 12. Only R1's orders
            // with 12 and 13 are expected.
            Pedido("P1", 12, ven: "R1");
            Pedido("P2", 13, ven: "R1");
            Pedido("P3", 11, ven: "R1");
            Pedido("P4", 12, ven: "R2");

            JObject r = J(servicio.ConsultaPedidosRepartidor(Js(new { CodRepartidor = "R1" })));

            Assert.Equal("0", (string)r["Codigo"]);
            // The folios are sorted before comparing, because the reply's own order is not
            // asserted.
            Assert.Equal(new[] { "P1|en ruta", "P2|entregado" }, r["Folios"].Select(t => t["Folio"] + "|" + t["DesEstatus"]).OrderBy(t => t));
            JToken f = r["Folios"].First(t => (string)t["Folio"] == "P1");
            Assert.Equal("Ana Ruiz", (string)f["NomCliente"]);
            // The address is assembled from CALL_NUM, COL_CLI, COP_CLI and TEL1_CLI with labels
            // and two spaces between them. The pattern is anchored only at the start, so text
            // after the phone is not checked.
            Assert.Matches("^calle: Juarez 10  col: Centro  c\\.p\\.: 06700  tel: 5550001", (string)f["Direccion"]);
            // Pedido inserts TIPO_ENTREGA 1, and Tipo is expected as "1".
            Assert.Equal("1", (string)f["Tipo"]);
            Assert.Equal("QUESO", (string)Assert.Single(Assert.Single(f["Partidas"])["ModificadoresIng"])["Codigo"]);
        }

        [Fact]
        public void LoginRepartidor_DevuelveAlRepartidorYSusPedidos()
        {
            // The login uses the user code pepe, which tblvendedores links to repartidor R1
            // through COD_USU with COD_TIP 0. The reply lists R1's orders.
            BaseDePrueba.Ejecuta("INSERT INTO tblUsuarios (COD_USU, NOM_USU, PASS1_USU, ESTATUS) VALUES ('pepe', 'Pepe Luna', '" + Clave + "', '1')",
                "INSERT INTO tblvendedores (COD_VEN, NOM_VEN, COD_USU, COD_TIP) VALUES ('R1', 'Repartidor Pepe', 'pepe', 0)");
            Pedido("P1", 12, ven: "R1");

            JObject r = J(servicio.LoginRepartidor(Js(new { CodRepartidor = "pepe", Password = "clave1" })));

            Assert.Equal("0", (string)r["Codigo"]);
            Assert.Equal("pepe|Pepe Luna|R1|Repartidor Pepe", C(r["Repartidor"], "CodigoUsuario", "NombreUsuario", "CodigoRepartidor", "NombreRepartidor"));
            JToken f = Assert.Single(r["Folios"]);
            Assert.Equal("P1", (string)f["Folio"]);
            Assert.Matches("^calle: Juarez 10  col: Centro  c\\.p\\.: 06700  tel: 5550001", (string)f["Direccion"]);
            Assert.Equal("Hamburguesa", (string)Assert.Single(f["Partidas"])["Descripcion"]);
        }

        [Fact]
        public void LoginRepartidor_RespondeCadaRechazo()
        {
            // Each seeded user triggers one refusal: baja has ESTATUS 8, and mesero's vendor has
            // COD_TIP 1.
            BaseDePrueba.Ejecuta("INSERT INTO tblUsuarios (COD_USU, PASS1_USU, ESTATUS) VALUES ('pepe', '" + Clave + "', '1'), ('baja', '" + Clave + "', '8'), "
                + "('mesero', '" + Clave + "', '1')",
                "INSERT INTO tblvendedores (COD_VEN, COD_USU, COD_TIP) VALUES ('R1', 'pepe', 0), ('V2', 'mesero', 1)");

            Func<string, string, string> login = (usuario, password) => C(J(servicio.LoginRepartidor(Js(new { CodRepartidor = usuario, Password = password }))), "Codigo", "Mensaje");
            // Expected codes are 3 for an unknown user, 4 for a wrong password, 5 for an inactive
            // user and 6 for the wrong vendor type. A valid login for a repartidor with no orders
            // answers 1, "No existen folios".
            Assert.Equal("3|Usuario no encontrado", login("nadie", "clave1"));
            Assert.Equal("4|Password incorrecto", login("pepe", "otra"));
            Assert.Equal("5|Usuario no activo", login("baja", "clave1"));
            Assert.Equal("6|El usuario no es del tipo vendedor", login("mesero", "clave1"));
            Assert.Equal("1|No existen folios", login("pepe", "clave1"));
        }

        [Fact]
        public void ConsultaReferencia_DevuelveLaReferenciaYDaPorEntregadoElPedidoEnRuta()
        {
            Pedido("P1", 12, folRef: "AUT55");
            // The reference comes back under the lowercase key referencia. As a side effect the
            // call moves status 12 to 13.
            JObject r = J(servicio.ConsultaReferencia("P1"));
            Assert.Equal("0|AUT55", C(r, "Codigo", "referencia"));
            Assert.Equal("13", Enc("P1"));
        }

        [Fact]
        public void ConsultaReferencia_AvisaDelPedidoSinReferenciaODesconocido()
        {
            Pedido("P1", 12);
            JObject r = J(servicio.ConsultaReferencia("P1"));
            // An empty FOL_REF gives Codigo 3 and leaves status 12, while an unknown folio gives
            // Codigo 1.
            Assert.Equal("3|El pedido no tiene referencia de pago", C(r, "Codigo", "Mensaje"));
            Assert.Equal("12", Enc("P1"));

            r = J(servicio.ConsultaReferencia("P9"));
            Assert.Equal("1|No existen folios", C(r, "Codigo", "Mensaje"));
        }

        [Fact]
        public void ActualizaEstatus_EntregaElPedidoDelRepartidorYAnotaElPagoEnEfectivo()
        {
            Pedido("P1", 12, ven: "R1");
            Pedido("P2", 12, ven: "R1", folRef: "AUT55");
            Pedido("P3", 12, ven: "R2");

            // Tipo 1 writes EFECTIVO as the reference, and Tipo 2 keeps the existing AUT55; both
            // set status 13. P3 belongs to R2, so R1's request leaves it with an empty reference
            // and status 12.
            JObject r = J(servicio.ActualizaEstatus(Js(new { folio = "P1", CodRepartidor = "R1", Tipo = 1 })));
            Assert.Equal("0|Estatus Actualizado", C(r, "Codigo", "Mensaje"));
            servicio.ActualizaEstatus(Js(new { folio = "P2", CodRepartidor = "R1", Tipo = 2 }));
            servicio.ActualizaEstatus(Js(new { folio = "P3", CodRepartidor = "R1", Tipo = 1 }));

            Assert.Equal("EFECTIVO|13", Enc("P1", "FOL_REF, STS_PED"));
            Assert.Equal("AUT55|13", Enc("P2", "FOL_REF, STS_PED"));
            Assert.Equal("|12", Enc("P3", "FOL_REF, STS_PED"));
        }
    }
}

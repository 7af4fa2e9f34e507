/*
 * Tests the rest of Service1: user and comandera logins, cash registers, mesas and accounts,
 * comandas with their printing by area, menus and package modifiers, ticket printing, and the
 * program answering SOAP calls as its own process. The constructor empties 29 tables and reseeds
 * them before each test, with one user or vendor per login case, two registers, two print areas,
 * and a package PAQ with an interchange and a list modifier. Printed output is read from files
 * named after each printer in WINSPOOL_DIR (or a relative spool folder when it is unset).
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PS_PagoCuenta;
using Xunit;

namespace Pruebas
{
    /// <summary>Operaciones de IPedidosRestPS para mesas, comandas, cajas, cartas y usuarios, sobre renglones de ps_pruebas.</summary>
    public class ServicioPruebas
    {
        /// <summary>
        /// Each test gets its own Service1. The ticket test creates extra instances on purpose to
        /// show that the ticket being built is shared between them.
        /// </summary>
        private readonly Service1 servicio = new Service1();

        /// <summary>
        /// Stored passwords are Base64 of their UTF-8 bytes, while the login calls send the plain
        /// text.
        /// </summary>
        private static string B64(string texto) => Convert.ToBase64String(Encoding.UTF8.GetBytes(texto));

        public ServicioPruebas()
        {
            // Tables the service writes to (tblPersxMesa, tblRenMesas, tblComandas,
            // tblModifComanda) are cleared but not seeded.
            foreach (string tabla in new[] { "tblUsuarios", "tblStatUsuarios", "tblvendedores", "tblCajas", "tblEmpresa", "tblCatAlmacenes", "tblParametrosGenerales",
                "tblNotasyMotivos", "tblNotasPorArticulo", "tblareasmesas", "tblMesas", "tblPersxMesa", "tblRenMesas", "tblComandas", "tblModifComanda", "tblImpuestos",
                "tblMonedas", "tblCatArticulos", "tblUndCosPreArt", "tblAreasImpresion", "tblcartas", "tblgrupospvenc", "tblgrupospvren", "tblEncPaquetes",
                "tblRenPaquetes", "tblIntercambiables", "tblListasSeleccionables", "tblListasSeleccNombre", "tblModificadores" })
                BaseDePrueba.Ejecuta("DELETE FROM " + tabla);
            // The users cover the login branches: BAJA has ESTATUS 9, which tblStatUsuarios names
            // BAJA; SINVEN has no vendor row; and CANCELADO's vendor V2 has COD_STS 0. Register C2
            // starts with USO_CAJ 1. Tax 1 is 16%, so TACO's 25 and REFRESCO's 20 become 29 and
            // 23.2. TACO prints to area 1 and REFRESCO to area 2. Only almacén 1 shares COD_SUCU
            // S1 with tblParametrosGenerales.
            BaseDePrueba.Ejecuta(
                "INSERT INTO tblUsuarios (COD_USU, NOM_USU, PASS1_USU, TIP_USU, ESTATUS) VALUES ('ADMIN', 'Ana', '" + B64("secreto") + "', '0', '1'), ('MESERO1', 'Juan', '" + B64("1234") + "', '2', '1'), "
                    + "('BAJA', 'Luis', '" + B64("1234") + "', '2', '9'), ('SINVEN', 'Eva', '" + B64("1234") + "', '2', '1'), ('CANCELADO', 'Leo', '" + B64("1234") + "', '2', '1')",
                "INSERT INTO tblStatUsuarios (COD_EST, DES_EST) VALUES (9, 'BAJA')",
                "INSERT INTO tblvendedores (COD_VEN, NOM_VEN, COD_USU, COD_TIP, COD_STS) VALUES ('V1', 'Juan', 'MESERO1', '1', '1'), ('V2', 'Leo', 'CANCELADO', '1', '0')",
                "INSERT INTO tblCajas (COD_CAJ, DES_CAJ, VEN_CAJ, USO_CAJ) VALUES ('C1', 'Caja 1', 4, 0), ('C2', 'Caja 2', 4, 1)",
                "INSERT INTO tblEmpresa (COD_EMPRESA, NOM_COM, RFC1_EMP) VALUES (1, 'Restaurante', 'XAXX010101000')",
                "INSERT INTO tblParametrosGenerales (PRECIO_BASE, PRECIO_DECIMAL, PRECIO_TRUNCAR, COD_SUCU) VALUES (0, 2, 0, 'S1')",
                "INSERT INTO tblCatAlmacenes (COD_ALM, DES_ALM, COD_TIP, COD_SUCU) VALUES ('1', 'General', 1, 'S1'), ('2', 'Otra sucursal', 1, 'S2')",
                "INSERT INTO tblNotasyMotivos (COD_NOTA, DES_NOTA) VALUES (1, 'Sin cebolla')",
                "INSERT INTO tblNotasPorArticulo (COD_ART, COD_NOTA) VALUES ('TACO', 1)",
                "INSERT INTO tblareasmesas (COD_AREA, DES_AREA) VALUES (1, 'Terraza')",
                "INSERT INTO tblMesas (COD_MESA, DES_MES, COD_AREA, ORDEN_MES, ESTADO, CUENTAS, NUM_COM) VALUES ('M1', 'Mesa 1', 1, 1, 0, 0, 1), ('M2', 'Mesa 2', 1, 2, 0, 0, 1)",
                "INSERT INTO tblImpuestos (COD_IMP, POR_IMP) VALUES (1, 16)",
                "INSERT INTO tblMonedas (COD_MON, TIP_CAM) VALUES (1, 1)",
                "INSERT INTO tblCatArticulos (COD1_ART, DES1_ART, COD_IMP, COD_AIM, ART_PAQ) VALUES ('TACO', 'Taco', 1, 1, 0), ('REFRESCO', 'Refresco', 1, 2, 0), ('PAQ', 'Paquete', 1, 1, 1), "
                    + "('CEBOLLA', 'Cebolla', 0, 1, 0), ('CILANTRO', 'Cilantro', 0, 1, 0), ('QUESO', 'Queso', 0, 1, 0)",
                "INSERT INTO tblUndCosPreArt (COD1_ART, COD_UND, EQV_UND, PRE_UND) VALUES ('TACO', 'PZA', 1, 25), ('REFRESCO', 'PZA', 1, 20), ('PAQ', 'PZA', 1, 100)",
                "INSERT INTO tblAreasImpresion (COD_AIM, DES_AIM, IMPRESORA) VALUES (1, 'Cocina', 'CocinaPrueba'), (2, 'Barra', 'BarraPrueba')",
                "INSERT INTO tblcartas (COD_CARTA, DES_CARTA, ORDEN_CARTA) VALUES (1, 'Comida', 1)",
                "INSERT INTO tblgrupospvenc (COD_GPO, DES_GPO, COD_CARTA, ORD_GPO) VALUES (10, 'Tacos', 1, 1)",
                "INSERT INTO tblgrupospvren (COD_GPO, COD1_ART, COD_UND) VALUES (10, 'TACO', 'PZA'), (10, 'PAQ', 'PZA')",
                "INSERT INTO tblEncPaquetes (COD1_PAQ, REC_MODIF, REC_BASE) VALUES ('PAQ', 1, 1)",
                "INSERT INTO tblRenPaquetes (COD1_PAQ, COD1_ART, COD_UND, CAN_ART) VALUES ('PAQ', 'CEBOLLA', 'PZA', 2)",
                "INSERT INTO tblIntercambiables (COD_PAQ, COD_ART, COD_INT, COS_ADI) VALUES ('PAQ', 'CEBOLLA', 'CILANTRO', 5)",
                "INSERT INTO tblListasSeleccNombre (COD_LISTA, NOM_LISTA) VALUES (7, 'Quesos')",
                "INSERT INTO tblListasSeleccionables (COD_LISTA, COD_ART, CANT_ING, UND_ING) VALUES (7, 'QUESO', 0.5, 'KG')",
                "INSERT INTO tblModificadores (COD_PAQ, COD_ART, TIPO_MOD, ORDEN_MOD, COSTO_ADI, LISTA, CANT_MAX) VALUES ('PAQ', 'CEBOLLA', 2, 1, 0, 0, 1), ('PAQ', 'QUESO', 3, 2, 0, 7, 1)");
        }

        /// <summary>
        /// Returns the text the service spooled for one printer, decoded with code page 437. A file
        /// that does not exist reads as an empty string, so "nothing printed yet" compares as "".
        /// </summary>
        private static string Impreso(string impresora)
        {
            string archivo = Path.Combine(Environment.GetEnvironmentVariable("WINSPOOL_DIR") ?? "spool", impresora + ".prn");
            return File.Exists(archivo) ? Encoding.GetEncoding(437).GetString(File.ReadAllBytes(archivo)) : "";
        }

        /// <summary>
        /// Clears earlier spool files so each test sees only its own output. File.Delete does
        /// nothing when the file is absent.
        /// </summary>
        private static void BorraImpreso(params string[] impresoras)
        {
            foreach (string impresora in impresoras)
                File.Delete(Path.Combine(Environment.GetEnvironmentVariable("WINSPOOL_DIR") ?? "spool", impresora + ".prn"));
        }

        [Fact]
        public void ValidarDevuelveLaEmpresaYLosAjustes()
        {
            JObject respuesta = JObject.Parse(servicio.Validar());
            Assert.Equal("0", (string)respuesta["Codigo"]);
            Assert.Equal("Restaurante", (string)respuesta["DatosEmpresa"]["Nombre"]);
            // The company name comes from the seeded tblEmpresa row, and Terminal is expected as
            // "1".
            Assert.Equal("1", (string)respuesta["Terminal"]);
        }

        /// <summary>
        /// Each row is one Login outcome: success gives IdRespuesta 0 with message "0", and the
        /// other rows give 4 for an empty user, 5 for an empty password, 2 for an unknown user, 1
        /// for a wrong password and 3 for ESTATUS 9.
        /// </summary>
        [Theory]
        [InlineData("ADMIN", "secreto", 0, "0")]
        [InlineData("", "secreto", 4, "No puede estar vacia el usuaio.")]
        [InlineData("ADMIN", "", 5, "No puede estar vacio la contraseña.")]
        [InlineData("NADIE", "x", 2, "No existe el usuaio.")]
        [InlineData("ADMIN", "otra", 1, "Contraseña erronea.")]
        [InlineData("BAJA", "1234", 3, "Usuario no activo")]
        public void LoginRespondeCadaCaso(string usuario, string password, int idRespuesta, string mensaje)
        {
            JObject respuesta = JObject.Parse(servicio.Login(usuario, password));
            Assert.Equal(idRespuesta, (int)respuesta["IdRespuesta"]);
            Assert.Equal(mensaje, (string)respuesta["Mensaje"]);
        }

        /// <summary>
        /// ADMIN may enter C2 although it is marked in use, while MESERO1 is refused there, so the
        /// in-use check depends on the user. An empty password is reported as empty data with id 1.
        /// </summary>
        [Theory]
        [InlineData("MESERO1", "1234", "C1", "0", "")]
        [InlineData("ADMIN", "secreto", "C2", "0", "")]
        [InlineData("MESERO1", "1234", "C2", "1", "Caja en uso.")]
        [InlineData("MESERO1", "1234", "C9", "1", "No existe la caja.")]
        [InlineData("SINVEN", "1234", "C1", "1", "El usuario no es vendedor.")]
        [InlineData("CANCELADO", "1234", "C1", "1", "El vendedor cancelado.")]
        [InlineData("BAJA", "1234", "C1", "1", "El usuario se encuentra baja")]
        [InlineData("MESERO1", "mala", "C1", "3", "El password no es correcto.")]
        [InlineData("NADIE", "1234", "C1", "2", "El usuario no existe.")]
        [InlineData("MESERO1", "", "C1", "1", "No pueden ir los datos vacios.")]
        public void LoginComanderaRespondeCadaCaso(string usuario, string password, string caja, string id, string descripcion)
        {
            JObject respuesta = JObject.Parse(servicio.LoginComandera(JsonConvert.SerializeObject(new { usuario, password, caja, tipoVendedor = "1" })));
            Assert.Equal(id, (string)respuesta["id"]);
            Assert.Equal(descripcion, (string)respuesta["descripcion"]);
            // C1 must be marked in use after a successful login and stay free (0) after every
            // refusal.
            if (caja == "C1")
                Assert.Equal(id == "0" ? "1" : "0", BaseDePrueba.Valor("SELECT USO_CAJ FROM tblCajas WHERE COD_CAJ='C1'").ToString());
        }

        [Fact]
        public void LoginComanderaRechazaOtroTipoDeVendedor()
        {
            // MESERO1's vendor has COD_TIP 1, so asking for tipoVendedor "2" is refused.
            JObject respuesta = JObject.Parse(servicio.LoginComandera(JsonConvert.SerializeObject(new { usuario = "MESERO1", password = "1234", caja = "C1", tipoVendedor = "2" })));
            Assert.Equal("Tipo de vendedor no permitido.", (string)respuesta["descripcion"]);
        }

        [Fact]
        public void CajasEntrarYCerrarOcupanYLiberanLaCaja()
        {
            Assert.Contains("Caja 2", servicio.Cajas());
            // CajasEntrar sets USO_CAJ to 1 and refuses a second entry. CajasCerrar sets it back
            // to 0, and both answer the same not-found message for C9.
            Assert.Equal("0", (string)JObject.Parse(servicio.CajasEntrar("C1"))["Estatus"]);
            Assert.Equal("1", BaseDePrueba.Valor("SELECT USO_CAJ FROM tblCajas WHERE COD_CAJ='C1'").ToString());
            Assert.Equal("Caja en uso.", (string)JObject.Parse(servicio.CajasEntrar("C1"))["Mensaje"]);
            Assert.Equal("No existe la caja.", (string)JObject.Parse(servicio.CajasEntrar("C9"))["Mensaje"]);
            Assert.Equal("No existe la caja.", (string)JObject.Parse(servicio.CajasCerrar("C9"))["Mensaje"]);
            Assert.Equal("0", (string)JObject.Parse(servicio.CajasCerrar("C1"))["Estatus"]);
            Assert.Equal("0", BaseDePrueba.Valor("SELECT USO_CAJ FROM tblCajas WHERE COD_CAJ='C1'").ToString());
        }

        [Fact]
        public void AlmacenesDeLaSucursalYNotasDelArticulo()
        {
            // Only General is expected, the almacén whose COD_SUCU S1 matches the general
            // parameters. Otra sucursal has S2.
            JArray almacenes = (JArray)JObject.Parse(servicio.Almacenes(1))["Almacenes"];
            Assert.Equal("General", (string)Assert.Single(almacenes)["Descripcion"]);
            // The notes come from tblNotasPorArticulo joined to tblNotasyMotivos for TACO.
            Assert.Equal("Sin cebolla", (string)Assert.Single(JArray.Parse(servicio.Notas("TACO")))["Descripcion"]);
        }

        [Fact]
        public void TomarMesaAbreLaCuentaYAreasYMesasLaMuestra()
        {
            // Taking M1 for 2 people adds one tblPersxMesa row. AreasYMesas then shows estado -1
            // instead of the seeded 0, and numeroCuentas 2.
            Assert.Equal("0", (string)JObject.Parse(servicio.TomarMesa("M1", 2))["idRespuesta"]);
            Assert.Equal(1L, BaseDePrueba.Valor("SELECT COUNT(*) FROM tblPersxMesa WHERE MESA='M1'"));
            JToken mesa = JArray.Parse(servicio.AreasYMesas())[0]["Mesas"][0];
            Assert.Equal(-1, (int)mesa["estado"]);
            Assert.Equal(2, (int)mesa["numeroCuentas"]);
        }

        [Fact]
        public void OrdenComandaGuardaLaComandaYLaImprimePorArea()
        {
            BorraImpreso("CocinaPrueba", "BarraPrueba");
            // The two lines go to accounts 1 and 2, and PRE_ART is sent as text with tax already
            // included (29 and 23.2).
            string solicitud = JsonConvert.SerializeObject(new
            {
                COD_MESA = "M1", COD_USU = "MESERO1", COD_ALM = "1", ALM_MP = "1", MES_ADJUNTA = "",
                Listas = new object[]
                {
                    new { COD_ART = "TACO", DES_PRO = "Taco", CAN_PRO = 2, NOTA = "sin salsa", NUM_CTA = "1", PRE_ART = "29", Modificadores = new object[0] },
                    new { COD_ART = "REFRESCO", DES_PRO = "Refresco", CAN_PRO = 1, NOTA = "", NUM_CTA = "2", PRE_ART = "23.2", Modificadores = new object[0] }
                }
            });
            Assert.Equal("0", (string)JObject.Parse(servicio.OrdenComanda(solicitud))["idRespuesta"]);
            // Both lines are saved under NUM_COM 1, the mesa's seeded counter, which then advances
            // to 2. The tblRenMesas check compares only the hour prefix of HORA_COM against the
            // current time.
            Assert.Equal(2L, BaseDePrueba.Valor("SELECT COUNT(*) FROM tblComandas WHERE COD_MESA='M1' AND NUM_COM=1"));
            Assert.StartsWith(DateTime.Now.ToString("HH:"), BaseDePrueba.Valor("SELECT HORA_COM FROM tblRenMesas WHERE COD_MESA='M1' LIMIT 1").ToString());
            Assert.Equal("2", BaseDePrueba.Valor("SELECT NUM_COM FROM tblMesas WHERE COD_MESA='M1'").ToString());

            // Each line prints on the printer of its article's area: TACO on CocinaPrueba and
            // REFRESCO on BarraPrueba. The comanda header shows the vendor code V1 rather than the
            // user code MESERO1, and a line's note is printed with it.
            string cocina = Impreso("CocinaPrueba"), barra = Impreso("BarraPrueba");
            Assert.Contains("COMANDA 1", cocina);
            Assert.Contains("Mesa: M1", cocina);
            Assert.Contains("Mesero: V1", cocina);
            Assert.Contains("2 Taco", cocina);
            Assert.Contains("sin salsa", cocina);
            Assert.DoesNotContain("Refresco", cocina);
            Assert.Contains("1 Refresco", barra);
            // GS V 0 is the ESC/POS full paper cut, so each area's comanda ends with a cut.
            Assert.EndsWith("\x1D\x56\x00", barra);

            // The total sums the line prices times quantities, 2 × 29 + 1 × 23.2 = 81.2, with one
            // ListasCuenta entry per account number used.
            JObject total = JObject.Parse(servicio.Total("M1"));
            Assert.Equal(81.2m, (decimal)total["totales"]);
            Assert.Equal(2, ((JArray)total["ListasCuenta"]).Count);
            JObject totalCuenta = JObject.Parse(servicio.TotalCuenta("M1"));
            Assert.Equal("Taco", (string)totalCuenta["ListasCuenta"][0]["ListasArticulo"][0]["articulo"]);
            Assert.Equal(2, ((JArray)JObject.Parse(servicio.ListaCuentas("M1"))["Cuentas"]).Count);
        }

        [Fact]
        public void OrdenComandaNumeraLaPreparacionSeguidaEnElArea()
        {
            // Three separate single-taco lines are expected to get ORD_COM 2, 3 and 4 in NUM_REN
            // order, one step per line within the area.
            var taco = new { COD_ART = "TACO", DES_PRO = "Taco", CAN_PRO = 1, NOTA = "", NUM_CTA = "1", PRE_ART = "29", Modificadores = new object[0] };
            servicio.OrdenComanda(JsonConvert.SerializeObject(new { COD_MESA = "M1", COD_USU = "MESERO1", COD_ALM = "1", ALM_MP = "1", MES_ADJUNTA = "", Listas = new[] { taco, taco, taco } }));
            Assert.Equal("2,3,4", BaseDePrueba.Valor("SELECT GROUP_CONCAT(ORD_COM ORDER BY NUM_REN) FROM tblComandas WHERE COD_MESA='M1'"));
        }

        [Fact]
        public void OrdenComandaGuardaModificadoresDeListaYDeIntercambio()
        {
            // Orders two PAQ. QUESO is chosen from list 7 with quantity 2, and CILANTRO replaces
            // CEBOLLA (codlista 0, the interchange seeded with cost 5).
            string solicitud = JsonConvert.SerializeObject(new
            {
                COD_MESA = "M2", COD_USU = "MESERO1", COD_ALM = "1", ALM_MP = "1", MES_ADJUNTA = "",
                Listas = new[] { new { COD_ART = "PAQ", DES_PRO = "Paquete", CAN_PRO = 2, NOTA = "", NUM_CTA = "1", PRE_ART = "116",
                    Modificadores = new[] { new { id = "QUESO", cantidad = 2, codlista = 7 }, new { id = "CILANTRO", cantidad = 1, codlista = 0 } } } }
            });
            Assert.Equal("0", (string)JObject.Parse(servicio.OrdenComanda(solicitud))["idRespuesta"]);
            // The package itself is stored as an ingredient row with MODIFICABLE 1.
            Assert.Equal("1", BaseDePrueba.Valor("SELECT MODIFICABLE FROM tblModifComanda WHERE COD_MESA='M2' AND INGREDIENTE='PAQ'").ToString());
            // The expected result is 2 KG for QUESO, with the unit taken from list 7, and 4 PZA
            // for the CILANTRO interchange.
            Assert.Equal(2m, BaseDePrueba.Valor("SELECT CANT_ING FROM tblModifComanda WHERE COD_MESA='M2' AND INGREDIENTE='QUESO' AND UND_ING='KG'"));
            Assert.Equal(4m, BaseDePrueba.Valor("SELECT CANT_ING FROM tblModifComanda WHERE COD_MESA='M2' AND INGREDIENTE='CILANTRO' AND UND_ING='PZA'"));
        }

        [Fact]
        public void MesaSinCuentaNoTieneTotal()
        {
            // M2 has not been taken and has no comanda, so Total answers codigo 2.
            JObject total = JObject.Parse(servicio.Total("M2"));
            Assert.Equal("2", (string)total["codigo"]);
            Assert.Equal("La mesa no cuenta con una cuenta.", (string)total["mensaje"]);
        }

        [Fact]
        public void PrecioArtDaElPrecioConImpuestosOElError()
        {
            // TACO's 25 per PZA plus the 16% tax gives 25 × 1.16 = 29. An unknown article yields
            // codigo 1 with its code in the message.
            JObject precio = JObject.Parse(servicio.PrecioArt("TACO"));
            Assert.Equal("0", (string)precio["codigo"]);
            Assert.Equal(29m, (decimal)precio["totales"]);
            JObject error = JObject.Parse(servicio.PrecioArt("NOEXISTE"));
            Assert.Equal("1", (string)error["codigo"]);
            Assert.Contains("NOEXISTE", (string)error["mensaje"]);
        }

        [Fact]
        public void CartasGruposYPlatillosConPrecio()
        {
            Assert.Equal("Comida", (string)JArray.Parse(servicio.ObtenerCartas())[0]["descripcion"]);
            // PAQ is expected first, with modificable 1 and price 100 × 1.16 = 116, followed by
            // TACO at 29.
            JArray platillos = (JArray)JArray.Parse(servicio.ObtenerGrupos("1"))[0]["Platillos"];
            Assert.Equal(1, (int)platillos[0]["modificable"]);
            Assert.Equal(116m, (decimal)platillos[0]["precio"]);
            Assert.Equal(29m, (decimal)platillos[1]["precio"]);
            Assert.Equal("Tacos", (string)JArray.Parse(servicio.ListaCartas())[0]["Grupos"][0]["descripcion"]);
        }

        [Fact]
        public void ListaCartasRespondeAunqueSuBitacoraEsteOcupada()
        {
            // The log file is held open with FileShare.None for the whole call, so ListaCartas
            // cannot open it, and the reply must still arrive with the grupo.
            using (new FileStream(@"C:\temp\ListaCarta.txt", FileMode.Create, FileAccess.Write, FileShare.None))
                Assert.Equal("Tacos", (string)JArray.Parse(servicio.ListaCartas())[0]["Grupos"][0]["descripcion"]);
        }

        [Fact]
        public void EstructuraModificadoresConIntercambiosYListas()
        {
            // The lists follow ORDEN_MOD: first CEBOLLA's interchange to CILANTRO with COS_ADI 5
            // as costo, then list 7, named Quesos, containing QUESO.
            JArray listas = (JArray)JObject.Parse(servicio.EstructuraModificadores("PAQ"))["Listas"];
            Assert.Equal("CILANTRO", (string)listas[0]["intercambios"][0]["id"]);
            Assert.Equal(5m, (decimal)listas[0]["intercambios"][0]["costo"]);
            Assert.Equal("Quesos", (string)listas[1]["nombre"]);
            Assert.Equal("QUESO", (string)listas[1]["ingredientes"][0]["id"]);
        }

        [Fact]
        public void MandaImprimirArmaElTicketHastaCortaTicket()
        {
            BorraImpreso("CajaPrueba");
            // Separate Service1 instances add to one pending ticket, and nothing reaches
            // CajaPrueba until CortaTicket sends it.
            servicio.mandaImprimir("GRACIAS", Service1.funcionImprime.TextoCentro);
            new Service1().mandaImprimir("Total|$29.00", Service1.funcionImprime.TextoExtremos);
            new Service1().mandaImprimir("", Service1.funcionImprime.LineasGuion);
            Assert.Equal("", Impreso("CajaPrueba"));
            new Service1().mandaImprimir("", Service1.funcionImprime.CortaTicket);
            string ticket = Impreso("CajaPrueba");
            // ESC @ initializes the printer and ESC a 1 centers the line. TextoExtremos splits on
            // '|' and pads with spaces between its left and right parts.
            Assert.StartsWith("\x1B@\x1B\x61\x01GRACIAS\n", ticket);
            Assert.Matches("Total +\\$29.00\n", ticket);
            Assert.EndsWith("\x1D\x56\x00", ticket);
        }

        [Fact]
        public void ElProgramaAtiendeLlamadasSoap()
        {
            // Points the program's config at the ps_pruebas database and port 8799, so the spawned
            // process uses the test data and the port the request is posted to.
            string config = File.ReadAllText("PS_PagoCuenta.exe.config");
            File.WriteAllText("PS_PagoCuenta.exe.config", config.Replace("Database=ps;", "Database=ps_pruebas;").Replace(":8733/", ":8799/"));
            // Runs the program under mono with its output redirected, and waits for its first line
            // announcing the listener before sending anything.
            using (Process programa = Process.Start(new ProcessStartInfo("mono", "PS_PagoCuenta.exe") { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                try
                {
                    Assert.StartsWith("Service1 escuchando", programa.StandardOutput.ReadLine());
                    using (WebClient cliente = new WebClient())
                    {
                        cliente.Headers.Add("Content-Type", "text/xml; charset=utf-8");
                        // The SOAPAction header names the contract and operation. The body calls
                        // PrecioArt for TACO, and only a fragment of the JSON result inside the
                        // SOAP reply is checked.
                        cliente.Headers.Add("SOAPAction", "\"http://tempuri.org/IPedidosRestPS/PrecioArt\"");
                        string respuesta = cliente.UploadString("http://127.0.0.1:8799/Service1.svc",
                            "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><PrecioArt xmlns=\"http://tempuri.org/\"><idArticulo>TACO</idArticulo></PrecioArt></s:Body></s:Envelope>");
                        Assert.Contains("\"totales\":\"29.", respuesta);
                    }
                }
                finally
                {
                    // Killing the program in finally stops it even when an assertion fails, so it
                    // does not keep holding the port.
                    programa.Kill();
                }
            }
        }
    }
}

/*
 * Tests DaldaDor by letting TicketPrinter write to a named printer, reading its spool file back,
 * and matching the raw bytes or text decoded with code page 437. Spool deletes the file first so a
 * check only sees the current job, and Imprime wraps Inicia, the caller's content and
 * PrintToThermal. Some tests also use a database table, a PDF folder under HOME filled through
 * CUPS, or reflection on DaldaDor.ThermalPrinter. The constructor sets an invariant culture so
 * decimals format with a point.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using DaldaDor;
using Xunit;

namespace Pruebas
{
    /// <summary>DaldaDor: ticket ESC/POS por el spooler (stubs/winspool) y ticket dibujado por CUPS.</summary>
    public class DaldaDorPruebas
    {
        /// <summary>
        /// An empty ticket produces exactly these bytes, as CodigoDeBarrasVacioNoAgregaNada and the
        /// non-numeric logo case assert.
        /// </summary>
        static readonly byte[] Reset = { 0x1B, 0x40 };

        public DaldaDorPruebas()
        {
            // Keeps values such as 12.50 written with a point in the expected lines, whatever the
            // machine culture.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        // Archivo donde el stand-in del spooler deja los trabajos de la impresora; se borra antes de usarlo.
        static string Spool(string impresora)
        {
            string dir = Environment.GetEnvironmentVariable("WINSPOOL_DIR");
            string ruta = Path.Combine(string.IsNullOrEmpty(dir) ? "spool" : dir, impresora + ".prn");
            // Deleting first means a job left over from an earlier test can't satisfy the
            // assertions.
            File.Delete(ruta);
            return ruta;
        }

        static byte[] Imprime(Action<TicketPrinter> arma, int ancho = 220)
        {
            string ruta = Spool("DaldaDorPrueba");
            TicketPrinter t = new TicketPrinter();
            t.Inicia("DaldaDorPrueba", ancho);
            arma(t);
            t.PrintToThermal();
            // A missing spool file becomes an empty array, so the equality and search checks fail
            // instead of throwing.
            return File.Exists(ruta) ? File.ReadAllBytes(ruta) : new byte[0];
        }

        static string Texto(byte[] bytes) => Encoding.GetEncoding(437).GetString(bytes);

        static bool Contiene(byte[] datos, params byte[] parte)
        {
            // Tries every start index and compares a slice, returning true on the first match. An
            // empty parte always matches, at index 0.
            for (int i = 0; i + parte.Length <= datos.Length; i++)
                if (datos.Skip(i).Take(parte.Length).SequenceEqual(parte)) return true;
            return false;
        }

        /// <summary>
        /// Writes an all-black image of the given size to the temp folder, with the size in the
        /// file name, so repeated calls with one size reuse the same file.
        /// </summary>
        static string Png(int ancho, int alto)
        {
            string ruta = Path.Combine(Path.GetTempPath(), "daldador_logo_" + ancho + "x" + alto + ".png");
            using (Bitmap bmp = new Bitmap(ancho, alto))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.Black);
                bmp.Save(ruta, ImageFormat.Png);
            }
            return ruta;
        }

        [Fact]
        public void TicketCrudoLlegaAlSpoolConSusComandos()
        {
            byte[] bytes = Imprime(t => { t.TextoCentro("Café"); t.CortaTicket(); t.AbreCajon(); });

            // The whole job is compared exactly: reset, the centred text, then the cut and then
            // the drawer command, in the order they were called.
            byte[] esperado = Reset
                .Concat(new byte[] { 0x1B, 0x61, 0x01, (byte)'C', (byte)'a', (byte)'f', 0x82, 0x0A })
                .Concat(new byte[] { 0x0A, 0x0A, 0x0A, 0x0A, 0x1B, 0x64, 0x05, 0x1D, 0x56, 0x00 })
                .Concat(new byte[] { 0x1B, 0x70, 0x00, 0x19, 0xFA }).ToArray();
            Assert.Equal(esperado, bytes);
        }

        [Fact]
        public void CodigosDeBarrasYQrLleganAlBuffer()
        {
            // Each barcode method and the QR must leave its own command within the one job. Their
            // order inside the job is not checked.
            byte[] bytes = Imprime(t => { t.CodigoBarras("V-123"); t.CodigoBarras1("V-123"); t.CodigoBarras2("V-123"); t.CodigoQR("V-123"); });

            Assert.True(Contiene(bytes, 0x1D, 0x76, 0x30, 0x00, 46, 0)); // raster de 364 px
            Assert.True(Contiene(bytes, new byte[] { 0x1D, 0x6B, 0x49, 7 }.Concat(Encoding.ASCII.GetBytes("{BV-123")).ToArray()));
            Assert.True(Contiene(bytes, new byte[] { 0x1D, 0x28, 0x6B, 8, 0, 0x31, 0x50, 48 }.Concat(Encoding.ASCII.GetBytes("V-123")).ToArray()));
            Assert.True(Contiene(bytes, 0x1D, 0x28, 0x6B, 0x03, 0x00, 0x31, 0x51, 48));
        }

        [Fact]
        public void LogoDesdeArchivoSeReduceAlAnchoDelPapel()
        {
            // A 768-wide image, wider than the paper, is used so the scaling to paper width shows
            // in the header the test expects.
            byte[] bytes = Imprime(t => t.Logo("", "", "", "", false, "", 0, Png(768, 200)));

            Assert.True(Contiene(bytes, 0x1B, 0x61, 0x01, 0x1D, 0x76, 0x30, 0x00, 48, 0, 100, 0));
            Assert.True(Contiene(bytes, 0xFF, 0xFF, 0xFF, 0xFF)); // negro
        }

        [Theory]
        [InlineData("7", true, true)]
        [InlineData("siete", true, false)] // filtro numérico que no se lee: WHERE id = NULL
        public void LogoDesdeBaseDeDatosEnBase64(string codigo, bool numerico, bool hayLogo)
        {
            // Creates the table and adds a 100x40 PNG as Base64 under id 7. The finally block
            // drops the table so a failed assertion doesn't leave it for the next run.
            BaseDePrueba.Ejecuta("CREATE TABLE IF NOT EXISTS tblLogoDaldaDor (id INT, logo LONGTEXT)",
                "INSERT INTO tblLogoDaldaDor VALUES (7, '" + Convert.ToBase64String(File.ReadAllBytes(Png(100, 40))) + "')");
            try
            {
                // When no logo is found the job holds only the reset bytes, so Logo adds nothing
                // rather than failing.
                byte[] bytes = Imprime(t => t.Logo(codigo, "logo", "tblLogoDaldaDor", "id", numerico, BaseDePrueba.Cadena, 2, ""));

                if (hayLogo)
                    Assert.True(Contiene(bytes, 0x1B, 0x61, 0x02, 0x1D, 0x76, 0x30, 0x00, 13, 0, 40, 0));
                else
                    Assert.Equal(Reset, bytes);
            }
            finally
            {
                BaseDePrueba.Ejecuta("DROP TABLE tblLogoDaldaDor");
            }
        }

        [Fact]
        public void VistaPreviaCreceConCadaElemento()
        {
            // Elements are added one at a time to the same object, so each preview includes every
            // earlier one and must be taller, while the width stays 220.
            TicketPrinter t = new TicketPrinter();
            t.Inicia("DaldaDorPrueba", 220);
            Action[] elementos =
            {
                () => t.TextoIzquierda("Mesa 4"), () => t.LineasIgual(), () => t.AgregaArticulo("Tacos", 2, 12.5, 25),
                () => t.CodigoBarras("V-123"), () => t.CodigoQR("V-123"), () => t.Logo("", "", "", "", false, "", 0, Png(100, 40))
            };
            int alto = t.GeneratePreview().Height;
            foreach (Action agrega in elementos)
            {
                agrega();
                Bitmap vista = t.GeneratePreview();
                Assert.Equal(220, vista.Width);
                Assert.True(vista.Height > alto);
                alto = vista.Height;
            }
        }

        [Fact]
        public void TicketPrinter1DibujaYSaleComoPdfPorCups()
        {
            // Only PDFs written from one second before the start count, which tolerates coarse
            // file timestamps.
            string carpeta = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF");
            DateTime inicio = DateTime.Now.AddSeconds(-1);
            TicketPrinter1 t = new TicketPrinter1();
            t.Inicia("Ticket", 220);
            t.TextoCentro("RESTAURANTE");
            int alto = t.GeneratePreview().Height;
            t.AgregaArticulo("Tacos", 2, 12.5, 25);
            t.CodigoQR("V-123");
            // An item line and a QR code together must add more than 120 pixels to the preview.
            Assert.True(t.GeneratePreview().Height > alto + 120);

            t.PrintToThermal();

            // Polls every half second for up to 30 seconds, because CUPS writes the PDF after
            // PrintToThermal has returned.
            for (int i = 0; i < 60 && !PdfDesde(carpeta, inicio); i++) Thread.Sleep(500);
            Assert.True(PdfDesde(carpeta, inicio), "no apareció un PDF nuevo en " + carpeta);
        }

        static bool PdfDesde(string carpeta, DateTime inicio) =>
            Directory.Exists(carpeta) && Directory.GetFiles(carpeta, "*.pdf").Any(f => File.GetLastWriteTime(f) >= inicio);

        [Fact]
        public void TicketPrinter1CortaYAbreCajonPorElSpooler()
        {
            // No PrintToThermal is called here; the file holds the cut and drawer bytes right
            // after these calls return.
            string ruta = Spool("DaldaDorPrueba1");
            TicketPrinter1 t = new TicketPrinter1();
            t.Inicia("DaldaDorPrueba1", 220);
            t.CortaTicket();
            t.AbreCajon();

            Assert.Equal(new byte[] { 0x1D, 0x56, 0x00, 0x1B, 0x70, 0x00, 0x3C, 0x78 }, File.ReadAllBytes(ruta));
        }

        // --- Reglas ---

        [Theory]
        [InlineData(220, 32)]
        [InlineData(221, 48)]
        [InlineData(0, 32)] // ancho inválido: 220
        public void CaracteresPorLineaSegunAncho(int ancho, int caracteres)
        {
            // A dash line and LineasTotales are printed. The first is the full width in dashes and
            // the second half of it: 220 gives 32 and 16, 221 gives 48 and 24, and 0 falls back to
            // 220's widths.
            string texto = Texto(Imprime(t => { t.LineasGuion(); t.LineasTotales(); }, ancho));

            Assert.Contains("\x1B" + "a\0" + new string('-', caracteres) + "\n", texto);
            Assert.Contains("\x1B" + "a\0" + new string('-', caracteres / 2) + "\n", texto);
        }

        [Theory]
        [InlineData("TOTAL", "$12.00", "TOTAL                     $12.00")]
        [InlineData("Propina sugerida del diez por ciento", "$1.20", "Propina sugerida del diez por ciento $1.20")]
        public void TextoExtremosRellenaHastaElAnchoOdejaUnEspacio(string izquierda, string derecha, string linea)
        {
            // The first case pads to the 32-character width, 5 + 21 spaces + 6 = 32. The second is
            // longer than the width and gets a single space instead of being cut.
            Assert.Contains(linea + "\n", Texto(Imprime(t => t.TextoExtremos(izquierda, derecha))));
        }

        [Theory]
        [InlineData("Tacos", "Tacos          2   12.50   25.00")] // 32 caracteres, el ancho del ticket
        [InlineData("Tacos al pastor con queso", "Tacos al pas   2   12.50   25.00")]
        public void AgregaArticuloCortaElNombreYAlineaColumnas(string nombre, string linea)
        {
            // The name is cut or padded to 12 characters, the quantity takes 4, and the unit price
            // and total take 8 each: 12 + 4 + 8 + 8 = 32.
            Assert.Contains("\x1B" + "a\0" + linea + "\n", Texto(Imprime(t => t.AgregaArticulo(nombre, 2, 12.5, 25))));
        }

        [Fact]
        public void ImagenPorBandasFijaInterlineadoDe24Puntos()
        {
            string ruta = Spool("DaldaDorPrueba");
            // Reaches DaldaDor.ThermalPrinter, its nested Align enum and PrintImage by reflection.
            // An 8x48 image makes two bands of 24 dots.
            Type tipo = typeof(TicketPrinter).Assembly.GetType("DaldaDor.ThermalPrinter");
            using (Bitmap imagen = new Bitmap(8, 48))
                tipo.GetMethod("PrintImage").Invoke(Activator.CreateInstance(tipo, "DaldaDorPrueba"),
                    new object[] { imagen, Enum.ToObject(tipo.GetNestedType("Align"), 0), 384 });

            // The spacing command with 24 must appear directly before the image command.
            Assert.True(Contiene(File.ReadAllBytes(ruta), 0x1B, 0x33, 24, 0x1B, 0x2A, 33));
        }

        static int Alto1(Action<TicketPrinter1> arma)
        {
            // Builds a TicketPrinter1 on the Ticket printer and returns only the preview height;
            // nothing is printed.
            TicketPrinter1 t = new TicketPrinter1();
            t.Inicia("Ticket", 220);
            arma(t);
            return t.GeneratePreview().Height;
        }

        [Fact]
        public void TicketPrinter1LineasDeAnchoCompletoCabenEnUnRenglon()
        {
            int renglon = Alto1(t => t.TextoIzquierda("TOTAL"));
            // Lines that fill the full width must not wrap, so each is as tall as a single short
            // line.
            Assert.Equal(renglon, Alto1(t => t.TextoExtremos("TOTAL", "$105.50")));
            Assert.Equal(renglon, Alto1(t => t.AgregaArticulo("Tacos al pastor", 3, 18.5, 55.5)));
            Assert.Equal(renglon, Alto1(t => t.EncabezadoVenta()));
            // A dash line must be as tall as centred text made of a dash and a newline.
            Assert.Equal(Alto1(t => t.TextoCentro("-\n")), Alto1(t => t.LineasGuion()));
        }

        [Fact]
        public void CodigoDeBarrasVacioNoAgregaNada()
        {
            // Empty and blank barcode data add no bytes, leaving only the reset.
            Assert.Equal(Reset, Imprime(t => { t.CodigoBarras(""); t.CodigoBarras(" "); }));
        }
    }
}

/*
 * Builds a receipt image for a thermal printer in two phases. The text, separator, item, total,
 * logo and code methods only queue drawing actions in elements; GeneratePreview then replays them
 * onto a tall canvas, moving the shared yPos cursor down, and crops the unused bottom. Inicia must
 * run before any other call, since it creates the element list, canvas, Graphics and fonts.
 * PrintToThermal sends the cropped image through a PrintDocument, while CortaTicket and AbreCajon
 * skip the image and send their command to the printer as soon as they are called.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Linq;
using System.Drawing.Imaging;
using System.Security.Cryptography;
using ZXing;
using ZXing.Common;

namespace DaldaDor
{
    public class TicketPrinter1
    {
        // Printer settings
        public string printerName;

        // Internal e-ticket bitmap
        private Bitmap ticketBitmap;
        /// <summary>
        /// Created in Inicia from ticketBitmap; DrawText and DrawImage draw through it, so it
        /// shares the canvas's lifetime.
        /// </summary>
        private Graphics g;
        /// <summary>
        /// Vertical drawing cursor in pixels; each drawn element moves it down, and Inicia and
        /// GeneratePreview both reset it to 10.
        /// </summary>
        private int yPos;

        // Font settings
        private Font fontNormal;
        private Font fontBold;

        // Características del ticket
        public int ticketWidth = 220;
        private List<ProductItem> products;
        /// <summary>
        /// Scratch field reused by TextoExtremos, AgregaArticulo and AgregaTotales; it only holds
        /// the last line composed before it is queued.
        /// </summary>
        private string ticket = "";
        /// <summary>
        /// Scratch fields for the left and right parts of the last composed line, overwritten on
        /// every call.
        /// </summary>
        private string parte1;
        private string parte2;

        // Lista de elementos ordenados para renderizar
        private List<Action> elements;

        /// <summary>
        /// Shared by text and images: text maps it to StringAlignment, and images use it to compute
        /// the x offset.
        /// </summary>
        public enum ThermalAlign { Left, Center, Right }

        /// <summary>
        /// Set to 1 only when Inicia receives exactly 220; width 0 also yields ticketWidth 220 but
        /// leaves this at 0. When it is 1, AgregaArticulo narrows the name column by 2.
        /// </summary>
        public int PortablePrinter;

        // Internal product holder
        private class ProductItem
        {
            public string Name;
            public decimal Qty;
            public decimal Price;
            public ProductItem(string name, decimal qty, decimal price)
            {
                Name = name;
                Qty = qty;
                Price = price;
            }
        }

        /// <summary>
        /// Only logs. The element list and canvas stay null until Inicia runs, so adding elements
        /// before that throws.
        /// </summary>
        public TicketPrinter1()
        {
            PrintLog.Write("TicketPrinter1.ctor(): objeto creado. Assembly='" + typeof(TicketPrinter1).Assembly.Location + "'");
        }

        /// <summary>
        /// The character count comes from the pixel width: 220 / 7 = 31.4 gives 31, and 145 / 7 =
        /// 20.7 gives 20. All column math below rests on this estimate.
        /// </summary>
        private int GetCharsPerLine()
        {
            // ASUMIMOS una fuente monospace (Courier New) de ~7 pixeles por caracter
            // para calcular cuántos caracteres caen en el ancho del ticket.
            return (int)Math.Floor(ticketWidth / 7.0);
        }

        /// <summary>
        /// Null or empty text gives "". Longer text is cut to maxChars with no ellipsis, so aligned
        /// columns keep their width.
        /// </summary>
        private string Truncate(string text, int maxChars)
        {
            if (string.IsNullOrEmpty(text)) return "";
            if (text.Length > maxChars) return text.Substring(0, maxChars);
            return text;
        }

        /// <summary>
        /// Used only for log entries. CR and LF become visible escapes, so each entry stays on one
        /// line, and text is capped at 180 characters plus "...".
        /// </summary>
        private static string SafeText(string text)
        {
            if (text == null) return "";
            text = text.Replace("\r", "\\r").Replace("\n", "\\n");
            return text.Length <= 180 ? text : text.Substring(0, 180) + "...";
        }

        /// <summary>
        /// A numeric value that parses with the invariant culture is emitted unquoted: "12.5" gives
        /// 12.5, but "1,000" or "1e5" fail the parse and come out quoted. Text has single quotes
        /// doubled, so O'Neil becomes 'O''Neil'. For MySQL, backslashes are also doubled, because
        /// MySQL treats them as escapes inside string literals.
        /// </summary>
        private static string ValorSql(string valor, bool numerico, bool mysql)
        {
            decimal numero;
            if (numerico && decimal.TryParse(valor, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out numero))
                return numero.ToString(CultureInfo.InvariantCulture);
            string texto = valor ?? "";
            if (mysql) texto = texto.Replace("\\", "\\\\");
            return "'" + texto.Replace("'", "''") + "'";
        }

        /// <summary>
        /// Empieza un nuevo ticket vacío; set fonts y dimensión del lienzo
        /// width: 220 para --> 80mm, 145 para --> 49.9mm
        /// </summary>
        public void Inicia(String printerName, int width)
        {
            // Calling this again discards every queued element and starts a new canvas. An empty
            // printer name falls back to "Generic / Text Only", and a non-positive width falls
            // back to 220.
            try
            {
                PrintLog.Write("TicketPrinter1.Inicia() solicitado. printerName='" + printerName + "', width=" + width);
                this.printerName = string.IsNullOrEmpty(printerName) ? "Generic / Text Only" : printerName;
                ticketWidth = (width <= 0) ? 220 : width;

                products = new List<ProductItem>();
                elements = new List<Action>();

                // Canvas enorme para dibujar, luego lo recortamos en el preview
                ticketBitmap = new Bitmap(ticketWidth, 5000);
                // The canvas is 5000 px tall; anything drawn below that is lost, and the crop in
                // GeneratePreview is capped at that height.
                g = Graphics.FromImage(ticketBitmap);
                // En térmicas, el fondo es blanco y el texto negro
                g.Clear(Color.White);

                // Letra compacta y negrita para que parezca impresión térmica real
                fontNormal = new Font("Courier New", 9, FontStyle.Bold);
                // Both fonts are 9 pt bold Courier New, so the bold flag passed to DrawText does
                // not change the output.
                fontBold = new Font("Courier New", 9, FontStyle.Bold);

                yPos = 10; // Margen superior
                PortablePrinter = (width == 220) ? 1 : 0;
                PrintLog.Write("TicketPrinter1.Inicia(): inicializado. printerName='" + this.printerName + "', ticketWidth=" + ticketWidth + ", PortablePrinter=" + PortablePrinter);
            }
            catch (Exception ex)
            {
                // On failure the object may be only partly initialized, and later calls can throw
                // when they use null fields.
                PrintLog.Write("TicketPrinter1.Inicia(): error: " + ex.Message);
                MessageBox.Show("Erro: " + ex.Message + " - " + ex.InnerException);
            }
        }

        // --- METODOS DE LINEAS Y SEPARADORES ---
        public void LineasGuion() { AddSeparator(1); }
        /// <summary>
        /// Each separator is queued as centered text; see AddSeparator for the lengths.
        /// </summary>
        public void LineasAsterisco() { AddSeparator(2); }
        public void LineasIgual() { AddSeparator(3); }
        public void LineasTotales() { AddSeparator(4); }

        // --- METODOS DE TEXTO ---

        public void EncabezadoVenta()
        {
            // With ticketWidth 220 there are 31 characters per line, so the compact header is
            // used; the wide header needs ticketWidth of at least 245.
            if(GetCharsPerLine() < 35)
                this.TextoIzquierda("Articulo  Can  P.Unit   Importe");
            else
                this.TextoIzquierda("Articulo        Can    P.Unit    Importe");
        }

        public void TextoIzquierda(string texto)
        {
            AddText(texto, ThermalAlign.Left, false);
        }

        public void TextoDerecha(string texto)
        {
            AddText(texto, ThermalAlign.Right, false);
        }

        public void TextoCentro(string texto)
        {
            AddText(texto, ThermalAlign.Center, false);
        }

        /// <summary>
        /// Each part is capped at half the line. With 31 characters, maxPart is 15: "Folio:" (6)
        /// and "A-123" (5) get 20 spaces between them, making a 31-character line. Two 15-character
        /// parts still leave 1 space.
        /// </summary>
        public void TextoExtremos(string par1, string par2)
        {
            int charsPerLine = GetCharsPerLine();
            int maxPart = charsPerLine / 2;

            parte1 = Truncate(par1, maxPart);
            parte2 = Truncate(par2, maxPart);

            int spaces = charsPerLine - (parte1.Length + parte2.Length);
            ticket = parte1 + new string(' ', Math.Max(0, spaces)) + parte2;
            this.TextoIzquierda(ticket);
        }

        /// <summary>
        /// Columns: name padded to artCorta + 1 characters, then quantity with no padding, price
        /// right-aligned in 8 characters, total in 10. Example at 31 characters with
        /// PortablePrinter 1: artCorta is (int)13.95 - 2 = 11. "Refresco", quantity 2, 15 and 30
        /// give 8 + 4 spaces, "2", 2 spaces, "$15.00", 4 spaces, "$30.00" = 31. A longer quantity
        /// or amount pushes the line past the width, and DrawString then wraps it.
        /// </summary>
        public void AgregaArticulo(string par1, int cant, double precio, double total)
        {
            int charsPerLine = GetCharsPerLine();
            int artCorta = (int)(charsPerLine * 0.45);
            if (this.PortablePrinter == 1) artCorta -= 2;

            parte1 = Truncate(par1, artCorta);

            string spCan = cant.ToString();
            // "$" is a literal in this custom format, so 15 becomes "$15.00" and -15 becomes
            // "-$15.00".
            string spPre = precio.ToString("$0.00");
            string spSubT = total.ToString("$0.00");

            int espacio1 = Math.Max(1, artCorta - parte1.Length + 1);
            int espacio2 = Math.Max(1, 8 - spPre.Length);
            int espacio3 = Math.Max(1, 10 - spSubT.Length);

            ticket = parte1 + new string(' ', espacio1) + spCan + new string(' ', espacio2) + spPre + new string(' ', espacio3) + spSubT;
            this.TextoIzquierda(ticket);
        }

        public void AgregaTotales(string par1, double total)
        {
            int charsPerLine = GetCharsPerLine();
            // The label gets 60% of the line (18 of 31), and the amount is right-aligned. "TOTAL"
            // and 123.45 ("$123.45") get 19 spaces between them.
            int artCorta = (int)(charsPerLine * 0.6);
            parte1 = Truncate(par1, artCorta);
            parte2 = total.ToString("$0.00");

            int espacio = charsPerLine - (parte1.Length + parte2.Length);
            // The trailing newline makes MeasureString count an extra line, which leaves a blank
            // gap after each total.
            ticket = parte1 + new string(' ', Math.Max(0, espacio)) + parte2 + "\n";
            this.TextoIzquierda(ticket);
        }

        // --- METODOS DE IMAGENES / CODIGOS ---

        public void Logo(String codigo, String campoLectura, String nombreTabla, String campofiltro, bool numerico, string conexion, int posicion, string ruta)
        {
            PrintLog.Write("TicketPrinter1.Logo(): codigo='" + SafeText(codigo) + "', tabla='" + SafeText(nombreTabla) + "', campo='" + SafeText(campoLectura) + "', ruta='" + SafeText(ruta) + "'");
            Image img = null;
            // An empty ruta means the logo is read from the database as Base64 text; otherwise it
            // is loaded from the file at ruta.
            if (string.IsNullOrEmpty(ruta))
            {
                try
                {
                    clsBaseDatos myBD = new clsBaseDatos(conexion);
                    string consulta = "";

                    // Only the MySQL, MySQLNew and MSSQL types get a query; each casts the column
                    // to text so the Base64 string is returned as a string.
                    switch (myBD.TipoBaseDatosActual)
                    {
                        case "MySQL":
                        case "MySQLNew":
                            consulta = "SELECT CAST(" + campoLectura + " AS CHAR(1000000) CHARACTER SET utf8) FROM " + nombreTabla + " WHERE " + campofiltro + " = " + ValorSql(codigo, numerico, true) + ";";
                            break;
                        case "MSSQL":
                            consulta = "SELECT CAST(" + campoLectura + " AS VARCHAR(MAX)) FROM " + nombreTabla + " WHERE " + campofiltro + " = " + ValorSql(codigo, numerico, false) + ";";
                            break;
                    }

                    var imagenBase64 = myBD.stringValor(consulta);
                    if (!string.IsNullOrEmpty(imagenBase64))
                    {
                        byte[] bytes = Convert.FromBase64String(imagenBase64);
                        using (MemoryStream ms = new MemoryStream(bytes))
                        {
                            // Copying into a new Bitmap detaches the image from the stream. GDI+
                            // needs a stream to stay open for as long as an image is created from
                            // it, and this stream is disposed right after.
                            using (Image temp = Image.FromStream(ms)) img = new Bitmap(temp);
                        }
                    }
                }
                catch (Exception ex)
                {
                    PrintLog.Write("TicketPrinter1.Logo(): error leyendo logo desde BD: " + ex.Message);
                }
            }
            else
            {
                // The copy also releases the file, which Image.FromFile keeps locked for as long
                // as that image lives.
                try { using (Image temp = Image.FromFile(ruta)) img = new Bitmap(temp); }
                catch (Exception ex)
                {
                    PrintLog.Write("TicketPrinter1.Logo(): error leyendo logo desde archivo: " + ex.Message);
                }
            }

            if (img != null)
            {
                // 40% of 220 gives 88 px. The cap on the next line only matters below width 17: at
                // width 10, 4 is capped to 0, and DrawImage then falls back to the image's own
                // width.
                int desiredWidth = (int)(ticketWidth * 0.4); // Logos a 40% del ancho por default
                if (desiredWidth > ticketWidth - 10) desiredWidth = ticketWidth - 10;
                // posicion 1 places the logo left, 2 places it right, and any other value centers
                // it.
                if (posicion == 1)
                {
                    // The closure keeps img alive and draws it again on every GeneratePreview
                    // call.
                    elements.Add(() => DrawImage(img, ThermalAlign.Left, desiredWidth));
                }
                else if (posicion == 2)
                {
                    elements.Add(() => DrawImage(img, ThermalAlign.Right, desiredWidth));
                }
                else
                {
                    elements.Add(() => DrawImage(img, ThermalAlign.Center, desiredWidth));
                }
            }
            else
            {
                PrintLog.Write("TicketPrinter1.Logo(): no se encontro imagen, se omite.");
            }
        }

        public void CodigoBarras(string cadena)
        {
            PrintLog.Write("TicketPrinter1.CodigoBarras(): data='" + SafeText(cadena) + "'");
            // The barcode is generated when the preview is built, not now. If generation fails,
            // the error is logged and the element is skipped without moving yPos.
            elements.Add(() => {
                try
                {
                    BarcodeWriter barcodeWriter = new BarcodeWriter();
                    barcodeWriter.Format = BarcodeFormat.CODE_128;
                    // The width is the ticket width minus 20, with a minimum of 50. PureBarcode =
                    // false makes ZXing print the encoded text under the bars.
                    barcodeWriter.Options = new EncodingOptions { Height = 60, Width = Math.Max(50, ticketWidth - 20), Margin = 0, PureBarcode = false };
                    Bitmap codigoBarraBitmap = barcodeWriter.Write(cadena);
                    DrawImage(codigoBarraBitmap, ThermalAlign.Center, ticketWidth - 20);
                }
                catch (Exception ex) { PrintLog.Write("TicketPrinter1.CodigoBarras(): error generando codigo de barras: " + ex.Message); }
            });
        }

        public void CodigoQR(string cadena)
        {
            PrintLog.Write("TicketPrinter1.CodigoQR(): data='" + SafeText(cadena) + "'");
            elements.Add(() => {
                try
                {
                    BarcodeWriter barcodeWriter = new BarcodeWriter();
                    barcodeWriter.Format = BarcodeFormat.QR_CODE;
                    // The QR code is a fixed 120 px on every ticket width; DrawImage shrinks it to
                    // ticketWidth - 4 only when the ticket is narrower than 120.
                    barcodeWriter.Options = new EncodingOptions { Height = 120, Width = 120, Margin = 0 };
                    Bitmap codigoBarraBitmap = barcodeWriter.Write(cadena);
                    DrawImage(codigoBarraBitmap, ThermalAlign.Center, 120);
                }
                catch (Exception ex) { PrintLog.Write("TicketPrinter1.CodigoQR(): error generando QR: " + ex.Message); }
            });
        }

        // --- METODOS DE CONTROL FISICO ---
        public void CortaTicket()
        {
            // The cut is sent at call time and is not queued in elements, so where this call sits
            // among the building calls does not place the cut inside the image.
            try
            {
                PrintLog.Write("TicketPrinter1.CortaTicket(): enviando corte directo a printerName='" + printerName + "'");
                ThermalPrinter thermalPrinter = new ThermalPrinter(printerName);
                thermalPrinter.CutPaper();
            }
            catch (Exception ex)
            {
                PrintLog.Write("TicketPrinter1.CortaTicket(): error: " + ex.Message);
            }
        }

        public void AbreCajon()
        {
            try
            {
                PrintLog.Write("TicketPrinter1.AbreCajon(): enviando apertura de cajon directa a printerName='" + printerName + "'");
                ThermalPrinter thermalPrinter = new ThermalPrinter(printerName);
                thermalPrinter.OpenDrawer();
            }
            catch (Exception ex)
            {
                PrintLog.Write("TicketPrinter1.AbreCajon(): error: " + ex.Message);
            }
        }

        // --- MÉTODOS DE DIBUJO INTERNOS ---
        private void AddText(string text, ThermalAlign align, bool bold)
        {
            // The log entry is written when the text is queued; the actual drawing happens later,
            // in GeneratePreview.
            PrintLog.Write("TicketPrinter1.AddText(): align=" + align + ", bold=" + bold + ", text='" + SafeText(text) + "'");
            elements.Add(() => DrawText(text, align, bold));
        }

        private void AddSeparator(int tipo)
        {
            // At 31 characters, types 1 to 3 give 31 repeated symbols and type 4 gives 10 dashes.
            // Any other type queues an empty line. The trailing newline adds an extra line of
            // height.
            int ancho = GetCharsPerLine();
            string linea = "";
            switch (tipo)
            {
                case 1: linea = new string('-', ancho) + "\n"; break;
                case 2: linea = new string('*', ancho) + "\n"; break;
                case 3: linea = new string('=', ancho) + "\n"; break;
                case 4: linea = new string('-', Math.Max(1, ancho / 3)) + "\n"; break;
            }
            AddText(linea, ThermalAlign.Center, false);
        }

        private void DrawText(string text, ThermalAlign align, bool bold)
        {
            Font font = bold ? fontBold : fontNormal;
            StringFormat format = new StringFormat();

            if (align == ThermalAlign.Center) format.Alignment = StringAlignment.Center;
            else if (align == ThermalAlign.Right) format.Alignment = StringAlignment.Far;
            else format.Alignment = StringAlignment.Near;

            format.LineAlignment = StringAlignment.Near;

            // The layout box is 100 px tall, so text that wraps beyond that is clipped. yPos still
            // advances by the full measured height plus 5 px.
            RectangleF rect = new RectangleF(0, yPos, ticketWidth, 100);
            g.DrawString(text, font, Brushes.Black, rect, format);
            format.Dispose();

            SizeF size = g.MeasureString(text, font, ticketWidth);
            yPos += (int)size.Height + 5; // Padding inferior
        }

        private void DrawImage(Image img, ThermalAlign align, int customWidth)
        {
            // A customWidth of 0 uses the image's own width. A width larger than the ticket is
            // replaced by ticketWidth - 4.
            int maxW = customWidth > 0 ? customWidth : img.Width;
            if (maxW > ticketWidth) maxW = ticketWidth - 4;

            // Height keeps the aspect ratio: a 200x100 logo at 88 px becomes 44 px tall. Centering
            // uses integer division: (220 - 88) / 2 = 66.
            int h = (int)((float)img.Height / img.Width * maxW);
            float x = 0;
            if (align == ThermalAlign.Center) x = (ticketWidth - maxW) / 2;
            else if (align == ThermalAlign.Right) x = ticketWidth - maxW;

            g.DrawImage(img, x, yPos, maxW, h);
            yPos += h + 10;
        }

        public Bitmap GeneratePreview()
        {
            PrintLog.Write("TicketPrinter1.GeneratePreview(): inicio. elements=" + (elements == null ? 0 : elements.Count) + ", ticketWidth=" + ticketWidth);
            // Only yPos is reset; the canvas is not cleared, so a second call draws the same
            // elements again over the earlier pixels.
            yPos = 10; // Reset
            foreach (var action in elements)
            {
                action();
            }

            // Crop the remaining space at the bottom
            Bitmap preview = ticketBitmap.Clone(new System.Drawing.Rectangle(0, 0, ticketWidth, Math.Min(ticketBitmap.Height, yPos + 10)), ticketBitmap.PixelFormat);
            PrintLog.Write("TicketPrinter1.GeneratePreview(): fin. preview=" + preview.Width + "x" + preview.Height + ", yPos=" + yPos);
            return preview;
        }

        public void PrintToThermal()
        {
            try
            {
                PrintLog.Write("TicketPrinter1.PrintToThermal(): inicio. printerName='" + printerName + "', elements=" + (elements == null ? 0 : elements.Count));
                // The whole ticket is printed as a single image at the page origin. The PrintPage
                // handler never sets HasMorePages, so it prints as one page.
                Bitmap ticket = GeneratePreview();

                PrintDocument pd = new PrintDocument();
                pd.PrinterSettings.PrinterName = printerName;
                PrintLog.Write("TicketPrinter1.PrintToThermal(): PrintDocument creado. IsValid=" + pd.PrinterSettings.IsValid + ", printerName='" + pd.PrinterSettings.PrinterName + "'");

                pd.PrintPage += (s, e) =>
                {
                    PrintLog.Write("TicketPrinter1.PrintToThermal(): PrintPage dibujando imagen " + ticket.Width + "x" + ticket.Height);
                    e.Graphics.DrawImage(ticket, 0, 0);
                };

                pd.Print();
                pd.Dispose();
                // Both objects are disposed only on the success path; when an exception occurs,
                // they are left to the finalizer.
                ticket.Dispose();
                PrintLog.Write("TicketPrinter1.PrintToThermal(): pd.Print() finalizo sin excepcion.");
            }
            catch (Exception ex)
            {
                PrintLog.Write("TicketPrinter1.PrintToThermal(): error: " + ex.Message);
                MessageBox.Show("Error al imprimir: " + ex.Message);
            }
            finally
            {
                PrintLog.Write("TicketPrinter1.PrintToThermal(): fin.");
            }
        }
    }
}

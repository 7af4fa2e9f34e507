/*
 * Builds ESC/POS receipt tickets for a thermal printer while keeping two parallel records in one
 * shared TicketContext: a byte buffer of printer commands and a list of drawing callbacks that
 * GeneratePreview replays into a bitmap. Callers, COM clients included, start with Inicia, which
 * clears both records and writes the reset command. They then call the text, line, barcode, QR,
 * logo, cut and drawer methods in the order the ticket should print. PrintToThermal passes the
 * whole buffer through RawPrinterHelper to the Windows spooler as RAW data and clears both
 * records, while images become 1-bit raster data either inline or through EscPosImage.Convert.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using ZXing;
using ZXing.Common;

namespace DaldaDor
{
    [ComVisible(true)]
    [Guid("A1B2C3D4-E5F6-47AA-8899-112233445566")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class TicketPrinter
    {
        /// <summary>
        /// Set by Inicia and copied into Context.PrinterName; assigning it directly does not change
        /// where PrintToThermal sends, because that method reads Context.PrinterName.
        /// </summary>
        public string printerName;

        // --- Estado interno (buffer + preview) ---
        private class TicketContext
        {
            public string PrinterName;
            /// <summary>
            /// Preview width in pixels and the selector for layout rules: 220 or less gives 32
            /// characters per line and 384-pixel images, anything wider gives 48 and 576. It starts
            /// at 220, so the methods work even before Inicia.
            /// </summary>
            public int TicketWidth = 220;
            /// <summary>
            /// ESC/POS bytes in print order; every command method appends here, and only Inicia and
            /// PrintToThermal, when no exception occurs, clear it.
            /// </summary>
            public List<byte> Buffer = new List<byte>();
            /// <summary>
            /// Replayed by GeneratePreview in insertion order. Only text, QR, logo and ZXing
            /// barcode paths add to it, so cut, drawer and native barcode commands print but never
            /// show in the preview.
            /// </summary>
            public List<PreviewElement> PreviewElements = new List<PreviewElement>();
        }

        /// <summary>
        /// One instance for the object's lifetime; Inicia resets its contents rather than replacing
        /// it.
        /// </summary>
        private readonly TicketContext context = new TicketContext();
        private TicketContext Context => context;

        /// <summary>
        /// The numeric values equal the mode byte SetAlign writes for each alignment.
        /// </summary>
        public enum ThermalAlign
        {
            Left = 0,
            Center = 1,
            Right = 2
        }

        // Delegado para dibujar en preview (visualizador)
        private delegate void PreviewElement(Graphics g, ref int yPos);

        /// <summary>
        /// Mirrors Context.TicketWidth after Inicia; the layout methods read Context.TicketWidth,
        /// so changing this field alone has no effect.
        /// </summary>
        public int ticketWidth = 220; // predeterminado

        // =====================================================
        // CONSTRUCTOR
        // =====================================================
        public TicketPrinter()
        {
            // No other setup happens here, so a ticket still needs Inicia to get the printer name
            // and the reset bytes.
            PrintLog.Write($"TicketPrinter.ctor(): objeto creado. Assembly='{typeof(TicketPrinter).Assembly.Location}'");
        }

        /// <summary>
        /// Shortens text for log lines only. Null becomes empty, and CR and LF become visible
        /// escapes so each entry stays on one line. Anything over 180 characters is cut to 180 plus
        /// '...', so a 200-character string logs as 183.
        /// </summary>
        private static string SafeText(string text)
        {
            if (text == null) return "";
            text = text.Replace("\r", "\\r").Replace("\n", "\\n");
            if (text.Length > 180) return text.Substring(0, 180) + "...";
            return text;
        }

        /// <summary>
        /// For example, Inicia(name, 220) gives 32 and Inicia(name, 300) gives 48; a width of 0 or
        /// less falls back to 220 and therefore 32.
        /// </summary>
        private int GetCharsPerLine()
        {
            // Ancho <= 220 -> 32 caracteres, mayor -> 48 caracteres
            return Context.TicketWidth <= 220 ? 32 : 48;
        }

        // =====================================================
        // LIMPIA BUFFER (equivalente al inicia del ticket)
        // =====================================================
        public void Inicia(string printerName, int width)
        {
            PrintLog.Write($"Inicia() solicitado. printerName='{printerName}', width={width}");

            this.printerName = printerName;
            // A width of zero or less becomes 220, the same default TicketContext starts with.
            ticketWidth = width <= 0 ? 220 : width;
            // El ticket reinicia el buffer al iniciar.
            Context.PrinterName = this.printerName;
            Context.TicketWidth = ticketWidth;
            // Both records are cleared together so the buffer and the preview describe the same
            // ticket.
            Context.Buffer.Clear();
            Context.PreviewElements.Clear();
            Context.Buffer.AddRange(new byte[] { 0x1B, 0x40 }); // ESC @ (reset)

            PrintLog.Write($"Inicia(): buffer inicializado. printerName='{Context.PrinterName}', ticketWidth={Context.TicketWidth}");
        }

        // =====================================================
        // COMANDOS BASE
        // =====================================================
        private void SetAlign(ThermalAlign align)
        {
            byte mode = 0x00; // left
            if (align == ThermalAlign.Center)
                mode = 0x01;
            else if (align == ThermalAlign.Right)
                mode = 0x02;

            // The alignment applies to the lines that follow, so every text, barcode, QR and logo
            // method calls this before its data instead of relying on the previous alignment.
            Context.Buffer.AddRange(new byte[] { 0x1B, 0x61, mode });
        }

        /// <summary>
        /// Each call produces one printed line. The preview callback is added before the bytes, so
        /// both records keep the same order.
        /// </summary>
        private void AddText(string text, ThermalAlign align)
        {
            PrintLog.Write($"AddText(): align={align}, text='{SafeText(text)}'");
            AddPreviewText(text, align);

            SetAlign(align);
            // Text is encoded as code page 437 with a trailing LF; characters outside that code
            // page are replaced by the encoder's fallback.
            byte[] bytes = Encoding.GetEncoding(437).GetBytes(text + "\n");
            Context.Buffer.AddRange(bytes);
        }

        private void AddPreviewText(string text, ThermalAlign align)
        {
            // The lambda captures text and align but reads Context.TicketWidth only when
            // GeneratePreview runs. It draws at the current yPos, then moves yPos down by the
            // measured height plus 5, which is how elements stack without overlapping.
            Context.PreviewElements.Add(new PreviewElement((Graphics g, ref int yPos) =>
            {
                // Font and StringFormat are created for each draw and disposed afterwards, so the
                // callback holds no GDI objects between previews.
                using (Font f = new Font("Courier New", 9, FontStyle.Bold))
                using (StringFormat sf = new StringFormat())
                {
                    if (align == ThermalAlign.Center)
                        sf.Alignment = StringAlignment.Center;
                    else if (align == ThermalAlign.Right)
                        sf.Alignment = StringAlignment.Far;
                    else
                        sf.Alignment = StringAlignment.Near;

                    // The 100-pixel height bounds what DrawString paints, while the yPos advance
                    // uses MeasureString wrapped at the ticket width.
                    RectangleF rect = new RectangleF(
                        0,
                        yPos,
                        Context.TicketWidth,
                        100.0f);

                    g.DrawString(text, f, Brushes.Black, rect, sf);

                    SizeF size = g.MeasureString(text, f, Context.TicketWidth);
                    yPos = yPos + (int)size.Height + 5;
                }
            }));
        }

        /// <summary>
        /// Null images are logged and skipped, so callers need not check before adding an image.
        /// </summary>
        private void AddPreviewImage(Image image, ThermalAlign align, int customWidth)
        {
            if (image == null)
            {
                PrintLog.Write("AddPreviewImage(): imagen nula, se omite.");
                return;
            }

            // Keep a snapshot so preview remains valid even if the caller disposes the image later.
            Bitmap previewImage = new Bitmap(image);
            PrintLog.Write($"AddPreviewImage(): align={align}, customWidth={customWidth}, image={previewImage.Width}x{previewImage.Height}");
            Context.PreviewElements.Add(new PreviewElement((Graphics g, ref int yPos) =>
            {

                int imgW = customWidth > 0 ? customWidth : previewImage.Width;
                // A customWidth of 0 or less means natural width, and a width over the ticket
                // becomes ticket width minus 4. Height keeps the aspect ratio with a floor of 1: a
                // 400x100 image on a 220 ticket gives imgW 216 and imgH 54.
                if (imgW > Context.TicketWidth) imgW = Context.TicketWidth - 4; // Safety margin
                int imgH = Math.Max(1, (int)((float)previewImage.Height / previewImage.Width * imgW));

                float drawX = 0;
                // Centering a 216-wide image on a 220 ticket gives drawX 2. Right puts it flush
                // against the right edge, and Left stays at 0.
                if (align == ThermalAlign.Center)
                    drawX = (Context.TicketWidth - imgW) / 2.0f;
                else if (align == ThermalAlign.Right)
                    drawX = Context.TicketWidth - imgW;

                g.DrawImage(previewImage, drawX, yPos, imgW, imgH);
                // Images advance yPos by their height plus 10, twice the gap used after text.
                yPos = yPos + imgH + 10;
            }));
        }

        // =====================================================
        // TEXTO
        // =====================================================
        public void TextoIzquierda(string texto)
        {
            // Alignment wrappers over AddText; the line and layout helpers below all go through
            // TextoIzquierda and pad with spaces themselves.
            AddText(texto, ThermalAlign.Left);
        }

        public void TextoDerecha(string texto)
        {
            AddText(texto, ThermalAlign.Right);
        }

        public void TextoCentro(string texto)
        {
            AddText(texto, ThermalAlign.Center);
        }

        public void LineasGuion()
        {
            // A full row of the repeated character: 32 at width 220 or less, 48 above.
            TextoIzquierda(new string('-', GetCharsPerLine()));
        }

        public void LineasAsterisco()
        {
            TextoIzquierda(new string('*', GetCharsPerLine()));
        }

        public void LineasIgual()
        {
            TextoIzquierda(new string('=', GetCharsPerLine()));
        }

        public void LineasTotales()
        {
            // Half a row, e.g. 16 dashes at 32 characters per line, printed at the left.
            TextoIzquierda(new string('-', GetCharsPerLine() / 2));
        }

        public void TextoExtremos(string par1, string par2)
        {
            // Spaces are sized so the second string ends at the last column: 'TOTAL' and '$25.00'
            // at 32 characters leave 21 spaces. When both together reach or pass the width, a
            // single space is used and the line runs past the width.
            int spaces = GetCharsPerLine() - (par1.Length + par2.Length);
            if (spaces < 1) spaces = 1;

            TextoIzquierda(par1 + new string(' ', spaces) + par2);
        }

        public void AgregaArticulo(string nombre, int cant, double precio, double total)
        {
            int ticketLetras = GetCharsPerLine();

            // cant uses the current culture's default format, and precio and total use '0.00',
            // whose decimal separator also follows the current culture.
            string cantStr = cant.ToString();
            string precioStr = precio.ToString("0.00");
            string totalStr = total.ToString("0.00");

            // Each number takes its padded width, or its length when longer, and the 3 covers the
            // separators. For example, at 32 characters, with cant "2", precio "12.50" and total
            // "25.00", 32 - (3 + 7 + 7 + 3) leaves 12 for the name.
            int anchoNombre = ticketLetras - (Math.Max(3, cantStr.Length) + Math.Max(7, precioStr.Length) + Math.Max(7, totalStr.Length) + 3);
            // Longer names are cut, and shorter ones are padded with spaces so the number columns
            // line up from one item to the next.
            if (nombre.Length > anchoNombre)
                nombre = nombre.Substring(0, anchoNombre);

            // Layout is name, then cant right-aligned in 3, then precio and total right-aligned in
            // 7, separated by single spaces. A longer number pushes the rest right, which the
            // width formula already subtracted, so the line stays at the row width.
            string linea =
                nombre.PadRight(anchoNombre) + " " +
                cantStr.PadLeft(3) + " " +
                precioStr.PadLeft(7) + " " +
                totalStr.PadLeft(7);

            TextoIzquierda(linea);
        }

        public void AgregaTotales(string texto, double total)
        {
            // For example, AgregaTotales("TOTAL", 25) prints 'TOTAL' and '$25.00' at the two ends
            // of one line.
            string totalStr = total.ToString("0.00");
            TextoExtremos(texto, "$" + totalStr);
        }

        // =====================================================
        // CÓDIGOS DE BARRAS
        // =====================================================
        public void CodigoBarras1(string data)
        {
            // Barras en ALTO y ANCHO 2
            SetAlign(ThermalAlign.Center);

            // Bar height 80, module width 2 and readable text below are set before the print
            // command; these settings stay in effect for later barcodes in the same buffer.
            Context.Buffer.AddRange(new byte[] { 0x1D, 0x68, 80 });
            Context.Buffer.AddRange(new byte[] { 0x1D, 0x77, 2 });
            Context.Buffer.AddRange(new byte[] { 0x1D, 0x48, 2 });

            // The '{B' prefix selects Code 128 set B, and the length byte counts those two prefix
            // characters too, so data 'A123' sends length 6.
            string code = "{B" + data;
            byte[] bytes = Encoding.ASCII.GetBytes(code);

            Context.Buffer.AddRange(new byte[] { 0x1D, 0x6B, 0x49, (byte)bytes.Length });
            Context.Buffer.AddRange(bytes);
            // Only printer commands are written; no preview element is added, so this barcode
            // never appears in GeneratePreview.
            Context.Buffer.Add(0x0A);
        }

        /// <summary>
        /// Gives the same Code 128 output as CodigoBarras1, plus an ESC @ reset before the settings
        /// and a readable-text font setting. Like CodigoBarras1, it adds nothing to the preview.
        /// </summary>
        public void CodigoBarras2(string data)
        {
            // Barras en ALTO y ANCHO 2
            SetAlign(ThermalAlign.Center);

            // Reset ESC
            Context.Buffer.AddRange(new byte[] { 0x1B, 0x40 });

            // ALTO = 80
            Context.Buffer.AddRange(new byte[] { 0x1D, 0x68, 80 });

            // ANCHO = 2
            Context.Buffer.AddRange(new byte[] { 0x1D, 0x77, 2 });

            // Posición del texto legible = 2 (debajo)
            Context.Buffer.AddRange(new byte[] { 0x1D, 0x48, 2 });

            // Fuente del texto legible = 0
            Context.Buffer.AddRange(new byte[] { 0x1D, 0x66, 0x00 });

            // CODE128 (formato Epson usando GS k 73 con prefijo {B)
            string code = "{B" + data;
            byte[] bytes = Encoding.ASCII.GetBytes(code);

            Context.Buffer.AddRange(new byte[] { 0x1D, 0x6B, 0x49, (byte)bytes.Length });
            Context.Buffer.AddRange(bytes);

            Context.Buffer.Add(0x0A);
        }

        /// <summary>
        /// Prints Code 128 as a raster image rendered by ZXing and adds the same bitmap to the
        /// preview. Null, empty or whitespace-only data writes nothing at all, not even alignment.
        /// </summary>
        public void CodigoBarras(string data)
        {
            PrintLog.Write($"CodigoBarras(): data='{SafeText(data)}'");

            if (string.IsNullOrWhiteSpace(data))
            {
                PrintLog.Write("CodigoBarras(): data vacia, se omite.");
                return;
            }

            SetAlign(ThermalAlign.Center);

            // Anchura fija para que ZXing adapte el módulo sin desperdiciar ancho del papel.
            int bmpWid = Context.TicketWidth <= 220 ? 384 : 576;
            // Image width is the raster width minus 20, never below 120: 364 for tickets up to
            // 220, 556 otherwise.
            int zbarraWidth = Math.Max(120, bmpWid - 20);

            try
            {
                // PureBarcode false lets ZXing draw the data as text under the bars.
                var barcodeWriter = new BarcodeWriter
                {
                    Format = BarcodeFormat.CODE_128,
                    Options = new EncodingOptions
                    {
                        Height = 80,
                        Width = zbarraWidth,
                        Margin = 2,
                        PureBarcode = false
                    }
                };

                // The bitmap is used twice before disposal: AddPreviewImage copies it and
                // ImprimirImagenESC_POS turns it into buffer bytes, so disposing it at the end of
                // the block affects neither.
                using (Bitmap bmp = barcodeWriter.Write(data))
                {
                    // Preview width is capped at ticket width minus 4: min(216, 364) = 216 for a
                    // 220 ticket.
                    AddPreviewImage(bmp, ThermalAlign.Center, Math.Min(Context.TicketWidth - 4, zbarraWidth));
                    ImprimirImagenESC_POS(bmp);
                }
            }
            catch
            {
                // Red de seguridad: si falla la generación de imagen, usa Code128 nativo.
                PrintLog.Write("CodigoBarras(): fallo generando imagen, se usa Code128 nativo.");
                // An exception from rendering or conversion lands here, and the printer's own Code
                // 128 command is used instead.
                CodigoBarrasCode128Nativo(data);
            }
        }

        /// <summary>
        /// Uses the same command sequence as CodigoBarras2 without the reset, and adds nothing to
        /// the preview.
        /// </summary>
        private void CodigoBarrasCode128Nativo(string data)
        {
            SetAlign(ThermalAlign.Center);

            Context.Buffer.AddRange(new byte[] { 0x1D, 0x68, 80 });
            Context.Buffer.AddRange(new byte[] { 0x1D, 0x77, 2 });
            Context.Buffer.AddRange(new byte[] { 0x1D, 0x48, 2 });
            Context.Buffer.AddRange(new byte[] { 0x1D, 0x66, 0x00 });

            string code = "{B" + data;
            byte[] bytes = Encoding.ASCII.GetBytes(code);

            Context.Buffer.AddRange(new byte[] { 0x1D, 0x6B, 0x49, (byte)bytes.Length });
            Context.Buffer.AddRange(bytes);

            Context.Buffer.Add(0x0A);
        }

        /// <summary>
        /// Converts a bitmap into a raster command in two passes. The first makes a copy
        /// thresholded to pure black or white, and the second packs that copy eight pixels per byte
        /// into the buffer.
        /// </summary>
        public void ImprimirImagenESC_POS(Bitmap bmp)
        {
            Bitmap processedBmp = new Bitmap(bmp.Width, bmp.Height);
            for (int y = 0; y < bmp.Height; y++)
            {
                for (int x = 0; x < bmp.Width; x++)
                {
                    Color pixel = bmp.GetPixel(x, y);
                    // An average below 128 becomes black: (100+120+140)/3 = 120 is black, while
                    // (130+130+130)/3 = 130 is white.
                    int avg = (pixel.R + pixel.G + pixel.B) / 3;
                    processedBmp.SetPixel(x, y, avg < 128 ? Color.Black : Color.White);
                }
            }

            int wid = processedBmp.Width;
            int hgt = processedBmp.Height;
            // Rows are padded to whole bytes: width 364 gives (364+7)/8 = 46 bytes, and the last 4
            // bits of each row stay 0, which is white.
            int bytesPerLine = (wid + 7) / 8;
            // The header is GS v 0 with mode 0, then bytes per row and row count, each as low byte
            // then high byte; 46 bytes and 80 rows give 46, 0, 80, 0.
            Context.Buffer.AddRange(new byte[] { 0x1D, 0x76, 0x30, 0x00, (byte)(bytesPerLine % 256), (byte)(bytesPerLine / 256), (byte)(hgt % 256), (byte)(hgt / 256) });

            for (int y = 0; y < hgt; y++)
            {
                for (int x = 0; x < bytesPerLine; x++)
                {
                    byte b = 0;
                    for (int bit = 0; bit < 8; bit++)
                    {
                        // The leftmost pixel of each group goes in the highest bit, so black at px
                        // 0 and px 7 only gives 10000001, which is 0x81.
                        int px = x * 8 + bit;
                        if (px < wid)
                        {
                            // processedBmp holds only pure black or white, so testing R for 0 is
                            // enough.
                            if (processedBmp.GetPixel(px, y).R == 0) // black pixel
                                b |= (byte)(1 << (7 - bit));
                        }
                    }
                    Context.Buffer.Add(b);
                }
            }
            processedBmp.Dispose();

            Context.Buffer.Add((byte)'\n');
        }

        /// <summary>
        /// Prints a QR code with the printer's own QR commands, while the preview gets a ZXing
        /// rendering of the same data. Unlike CodigoBarras, an empty string is not skipped.
        /// </summary>
        public void CodigoQR(string data)
        {
            PrintLog.Write($"CodigoQR(): data='{SafeText(data)}'");

            SetAlign(ThermalAlign.Center);

            // QR nativo del printer: tamaño 6, error level L
            byte[] store = Encoding.UTF8.GetBytes(data);

            // QR Model: 2
            Context.Buffer.AddRange(new byte[] { 0x1D, 0x28, (byte)'k', 0x04, 0x00, (byte)'1', (byte)'A', 50, 0x00 });
            // Module Size: 6
            Context.Buffer.AddRange(new byte[] { 0x1D, 0x28, (byte)'k', 0x03, 0x00, (byte)'1', (byte)'C', 6 });
            // Error Correction Level: L
            Context.Buffer.AddRange(new byte[] { 0x1D, 0x28, (byte)'k', 0x03, 0x00, (byte)'1', (byte)'E', 48 });
            // Store Data in symbol storage
            int storeLen = store.Length + 3;
            // The store length counts the three bytes after it ('1', 'P', 48) plus the data. 'ABC'
            // gives 6, written as 6 then 0, and 300 data bytes give 303, written as 47 then 1.
            Context.Buffer.AddRange(new byte[] { 0x1D, 0x28, (byte)'k', (byte)(storeLen % 256), (byte)(storeLen / 256), (byte)'1', (byte)'P', 48 });
            Context.Buffer.AddRange(store);
            // Print Symbol
            Context.Buffer.AddRange(new byte[] { 0x1D, 0x28, (byte)'k', 0x03, 0x00, (byte)'1', (byte)'Q', 48 });

            Context.Buffer.Add(0x0A);

            // Build an approximation for the preview using ZXing.
            try
            {
                // The preview is fixed at 120 pixels and does not use the printer's module size or
                // error level, so its pattern can differ from the printed symbol.
                ZXing.BarcodeWriter writer = new ZXing.BarcodeWriter
                {
                    Format = ZXing.BarcodeFormat.QR_CODE,
                    Options = new ZXing.Common.EncodingOptions { Height = 120, Width = 120, Margin = 0 }
                };
                using (Bitmap qrPreview = writer.Write(data))
                {
                    AddPreviewImage(qrPreview, ThermalAlign.Center, 120);
                }
            }
            catch (Exception ex)
            {
                // A preview failure is only logged; the printer commands are already in the buffer
                // and stay there.
                PrintLog.Write($"CodigoQR(): error generando preview QR: {ex.Message}");
            }
        }

        // =====================================================
        // LOGO (DESDE BASE DE DATOS)
        // =====================================================
        public void Logo(string codigo, string campoLectura, string nombreTabla, string campofiltro,
                        bool numerico, string conexion, int posicion, string ruta)
        {
            // Loads an image from ruta when it is given, otherwise as Base64 text from one
            // database column. It then scales the image down to the raster width and appends it
            // through EscPosImage.Convert along with a preview copy. A load failure is logged and
            // the logo is skipped before anything reaches the buffer.
            PrintLog.Write($"Logo(): codigo='{SafeText(codigo)}', tabla='{SafeText(nombreTabla)}', campo='{SafeText(campoLectura)}', ruta='{SafeText(ruta)}'");

            Image logo = null;

            if (string.IsNullOrEmpty(ruta))
            {
                try
                {
                    // El logo se guarda en la BD como Base64
                    clsBaseDatos baseDatos = new clsBaseDatos(conexion);
                    string query = "";

                    // Only MySQL, MySQLNew and MSSQL build a query, and any other type leaves it
                    // empty. The cast turns the column into text so stringValor can return the
                    // Base64 string.
                    switch (baseDatos.TipoBaseDatosActual)
                    {
                        case "MySQL":
                        case "MySQLNew":
                            query = "SELECT CAST(" + campoLectura + " AS CHAR(1000000) CHARACTER SET utf8) FROM " +
                                    nombreTabla + " WHERE " + campofiltro + " = " +
                                    ValorFiltro(codigo, numerico, true) + ";";
                            break;
                        case "MSSQL":
                            query = "SELECT CAST(" + campoLectura + " AS VARCHAR(MAX)) FROM " +
                                    nombreTabla + " WHERE " + campofiltro + " = " +
                                    ValorFiltro(codigo, numerico, false) + ";";
                            break;
                    }

                    string base64 = baseDatos.stringValor(query);

                    if (!string.IsNullOrEmpty(base64))
                    {
                        // Malformed Base64 throws here, and the catch below turns that into a
                        // skipped logo.
                        byte[] bytes = Convert.FromBase64String(base64);
                        using (MemoryStream ms = new MemoryStream(bytes))
                        using (Image temp = Image.FromStream(ms))
                        {
                            // Copying into a new Bitmap lets the MemoryStream close, since an
                            // Image made by FromStream needs its stream for as long as it lives.
                            logo = new Bitmap(temp);
                        }
                    }
                }
                catch (Exception ex)
                {
                    PrintLog.Write($"Logo(): error leyendo logo desde BD: {ex.Message}");
                }
            }
            else
            {
                try
                {
                    logo = Image.FromFile(ruta);
                }
                catch (Exception ex)
                {
                    PrintLog.Write($"Logo(): error leyendo logo desde archivo: {ex.Message}");
                }
            }

            if (logo == null)
            {
                PrintLog.Write("Logo(): no se encontro imagen, se omite.");
                return;
            }

            // Working on a copy lets the loaded image be disposed at once, which also releases a
            // file that FromFile keeps open.
            Bitmap bmp = new Bitmap(logo);
            logo.Dispose();
            // Uses the same 384 or 576 raster width rule as CodigoBarras.
            int maxWidth = Context.TicketWidth <= 220 ? 384 : 576;

            if (bmp.Width > maxWidth)
            {
                // Only wider images are scaled, keeping the ratio: 800x400 on a 220 ticket gives
                // ratio 0.48 and 384x192. Smaller images are never enlarged.
                float ratio = (float)maxWidth / bmp.Width;
                int newHeight = (int)(bmp.Height * ratio);
                Bitmap resized = new Bitmap(bmp, new Size(maxWidth, newHeight));
                bmp.Dispose();
                bmp = resized;
            }

            // posicion 1 is left, 2 is right and any other value centers; the preview call below
            // uses the same mapping.
            if (posicion == 1)
                SetAlign(ThermalAlign.Left);
            else if (posicion == 2)
                SetAlign(ThermalAlign.Right);
            else
                SetAlign(ThermalAlign.Center);

            byte[] bytesImg = EscPosImage.Convert(bmp);
            Context.Buffer.AddRange(bytesImg);

            // The preview is capped at ticket width minus 4, so a 384-wide logo on a 220 ticket
            // previews at 216. AddPreviewImage copies bmp, so disposing it next does not affect
            // the preview.
            AddPreviewImage(bmp, posicion == 2 ? ThermalAlign.Right : (posicion == 1 ? ThermalAlign.Left : ThermalAlign.Center), Math.Min(Context.TicketWidth - 4, bmp.Width));
            bmp.Dispose();
            Context.Buffer.Add(0x0A);
        }

        /// <summary>
        /// Builds the literal for the WHERE clause. In numeric mode the value is parsed with the
        /// invariant culture and written back, so '12.50' stays 12.50 and unparsable text becomes
        /// NULL. Otherwise single quotes are doubled, backslashes are also doubled for MySQL, and
        /// the result is quoted: O'Brien becomes 'O''Brien'.
        /// </summary>
        private static string ValorFiltro(string codigo, bool numerico, bool mySql)
        {
            if (numerico)
            {
                decimal numero;
                return decimal.TryParse(codigo, NumberStyles.Float, CultureInfo.InvariantCulture, out numero)
                    ? numero.ToString(CultureInfo.InvariantCulture)
                    : "NULL";
            }

            string texto = (codigo ?? "").Replace("'", "''");
            if (mySql)
                texto = texto.Replace("\\", "\\\\");
            return "'" + texto + "'";
        }

        // =====================================================
        // PREVIEW (visualización antes de imprimir)
        // =====================================================
        public Bitmap GeneratePreview()
        {
            // Math.Max keeps the Bitmap constructor from getting a zero width.
            int width = Math.Max(1, Context.TicketWidth);

            // Alto estimado; el preview real se recorta luego con el yPos final.
            int estimatedHeight = 5000;

            // Replays elements top to bottom from yPos 10, each advancing yPos, and content below
            // 5000 pixels is cut off. The elements are not cleared, so this can run several times
            // before PrintToThermal, and the caller must dispose the returned bitmap.
            Bitmap bmp = new Bitmap(width, estimatedHeight);
            int yPos = 10;

            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);

                // Renderizar cada elemento acumulado por las funciones Texto*, Linea* y Agrega*
                foreach (var element in Context.PreviewElements)
                {
                    element(g, ref yPos);
                }
            }

            // For example, three text lines measuring 15 pixels each end at 10 + 3*(15+5) = 70, so
            // the result is 80 pixels high.
            int finalHeight = Math.Min(bmp.Height, Math.Max(1, yPos + 10));
            Bitmap cut = bmp.Clone(new Rectangle(0, 0, width, finalHeight), bmp.PixelFormat);
            bmp.Dispose();
            return cut;
        }

        // =====================================================
        // IMPRESIÓN (RAW)
        // =====================================================
        public void PrintToThermal()
        {
            // Buffer and preview are cleared after sending whether or not the spooler accepted the
            // data; only an exception leaves them intact. The reset bytes come from Inicia, so a
            // new ticket should start with Inicia again.
            try
            {
                PrintLog.Write($"PrintToThermal(): inicio. printerName='{Context.PrinterName}', bytes={Context.Buffer.Count}, previewElements={Context.PreviewElements.Count}");

                // The buffer is empty before any command or right after a previous send; nothing
                // is sent and the preview is left as is.
                if (Context.Buffer.Count == 0)
                {
                    PrintLog.Write("PrintToThermal(): buffer vacio, no se envia a impresora.");
                    return;
                }

                bool sent = RawPrinterHelper.SendBytesToPrinter(Context.PrinterName, Context.Buffer.ToArray());
                PrintLog.Write("PrintToThermal(): resultado SendBytesToPrinter=" + sent.ToString());

                Context.Buffer.Clear();
                Context.PreviewElements.Clear();
                PrintLog.Write("PrintToThermal(): buffer limpiado.");
            }
            catch (Exception ex)
            {
                PrintLog.Write($"PrintToThermal(): error: {ex.Message}");
            }
            finally
            {
                PrintLog.Write("PrintToThermal(): fin.");
            }
        }

        // =====================================================
        // CORTE Y CAJÓN
        // =====================================================
        public void CortaTicket()
        {
            // Four LFs and a 5-line feed move the paper before the cut command. Nothing is added
            // to the preview, and the bytes leave only when PrintToThermal runs.
            PrintLog.Write("CortaTicket(): se agregan comandos de corte al buffer.");
            Context.Buffer.AddRange(new byte[] { 0x0A, 0x0A, 0x0A, 0x0A }); // Saltos de línea
            Context.Buffer.AddRange(new byte[] { 0x1B, 0x64, 0x05 });       // Feed 5 lines
            Context.Buffer.AddRange(new byte[] { 0x1D, 0x56, 0x00 });       // Corte Full
        }

        public void AbreCajon()
        {
            // The drawer command sits in the buffer at this point of the ticket and fires only
            // when PrintToThermal sends it.
            PrintLog.Write("AbreCajon(): se agrega comando de cajon al buffer.");
            // ESC p 0 25 250
            Context.Buffer.AddRange(new byte[] { 0x1B, 0x70, 0x00, 0x19, 0xFA });
        }
    }

    // ==========================================================
    // Helper RAW (envío directo de bytes a la impresora)
    // ==========================================================
    public class RawPrinterHelper
    {
        /// <summary>
        /// Sequential ANSI layout for the level-1 document info, paired with the ANSI entry points
        /// below.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct DOCINFOA
        {
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDocName;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pOutputFile;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDataType;
        }

        /// <summary>
        /// The ANSI entry points are named explicitly so the printer name marshals as a single-byte
        /// string, like the DOCINFOA fields.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "OpenPrinterA", SetLastError = true)]
        private static extern bool OpenPrinter(string pPrinterName, out IntPtr phPrinter, IntPtr pDefault);

        [DllImport("winspool.Drv", EntryPoint = "ClosePrinter", SetLastError = true)]
        private static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "StartDocPrinterA", SetLastError = true)]
        private static extern bool StartDocPrinter(IntPtr hPrinter, Int32 level, ref DOCINFOA di);

        [DllImport("winspool.Drv", EntryPoint = "EndDocPrinter", SetLastError = true)]
        private static extern bool EndDocPrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "StartPagePrinter", SetLastError = true)]
        private static extern bool StartPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "EndPagePrinter", SetLastError = true)]
        private static extern bool EndPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "WritePrinter", SetLastError = true)]
        private static extern bool WritePrinter(IntPtr hPrinter, byte[] bytes, int count, out int written);

        /// <summary>
        /// Calls the spooler in the order Open, StartDoc (level 1, datatype RAW, so the bytes reach
        /// the printer without driver rendering), StartPage and WritePrinter. It then calls
        /// EndPage, EndDoc and Close, and each early failure logs the Win32 error and undoes only
        /// the steps that succeeded.
        /// </summary>
        public static bool SendBytesToPrinter(string printerName, byte[] bytes)
        {
            IntPtr hPrinter;
            DOCINFOA di = new DOCINFOA
            {
                pDocName = "Ticket",
                pDataType = "RAW"
            };

            PrintLog.Write($"RawPrinterHelper.SendBytesToPrinter(): inicio. printerName='{printerName}', bytes={bytes?.Length ?? 0}");

            // Null or empty input returns false before any spooler call.
            if (bytes == null || bytes.Length == 0)
            {
                PrintLog.Write("RawPrinterHelper.SendBytesToPrinter(): bytes vacios, no se envia.");
                return false;
            }

            if (!OpenPrinter(printerName, out hPrinter, IntPtr.Zero))
            {
                PrintLog.Write($"RawPrinterHelper.SendBytesToPrinter(): OpenPrinter fallo. Win32Error={Marshal.GetLastWin32Error()}");
                return false;
            }

            if (!StartDocPrinter(hPrinter, 1, ref di))
            {
                PrintLog.Write($"RawPrinterHelper.SendBytesToPrinter(): StartDocPrinter fallo. Win32Error={Marshal.GetLastWin32Error()}");
                ClosePrinter(hPrinter);
                return false;
            }

            if (!StartPagePrinter(hPrinter))
            {
                PrintLog.Write($"RawPrinterHelper.SendBytesToPrinter(): StartPagePrinter fallo. Win32Error={Marshal.GetLastWin32Error()}");
                EndDocPrinter(hPrinter);
                ClosePrinter(hPrinter);
                return false;
            }

            // The result is WritePrinter's return value alone; written is only logged, not
            // compared with the length.
            bool success = WritePrinter(hPrinter, bytes, bytes.Length, out int written);
            PrintLog.Write($"RawPrinterHelper.SendBytesToPrinter(): WritePrinter={success}, written={written}, Win32Error={Marshal.GetLastWin32Error()}");

            // Cleanup runs whatever WritePrinter returned, in reverse order of opening.
            EndPagePrinter(hPrinter);
            EndDocPrinter(hPrinter);
            ClosePrinter(hPrinter);

            PrintLog.Write("RawPrinterHelper.SendBytesToPrinter(): fin.");
            return success;
        }
    }

    // ==========================================================
    // Helper ESC/POS para imágenes
    // ==========================================================
    public class EscPosImage
    {
        /// <summary>
        /// Builds the same raster command as ImprimirImagenESC_POS but thresholds while packing,
        /// without an intermediate bitmap, and returns the bytes instead of appending them. A
        /// 384x192 logo gives 48 bytes per row and 8 + 48*192 = 9224 bytes.
        /// </summary>
        public static byte[] Convert(Bitmap bmp)
        {
            int w = bmp.Width;
            int h = bmp.Height;
            int bytesPerLine = (w + 7) / 8;

            MemoryStream ms = new MemoryStream();

            ms.WriteByte(0x1D); ms.WriteByte(0x76); ms.WriteByte(0x30); ms.WriteByte(0x00);
            ms.WriteByte((byte)(bytesPerLine % 256));
            ms.WriteByte((byte)(bytesPerLine / 256));
            ms.WriteByte((byte)(h % 256));
            ms.WriteByte((byte)(h / 256));

            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < bytesPerLine; x++)
                {
                    byte b = 0;

                    for (int bit = 0; bit < 8; bit++)
                    {
                        int px = x * 8 + bit;
                        if (px < w)
                        {
                            Color c = bmp.GetPixel(px, y);
                            int avg = (c.R + c.G + c.B) / 3;
                            // Same threshold as ImprimirImagenESC_POS: an average below 128 sets
                            // the bit, with the leftmost pixel in the highest bit.
                            if (avg < 128)
                                b |= (byte)(1 << (7 - bit));
                        }
                    }

                    ms.WriteByte(b);
                }
            }

            return ms.ToArray();
        }
    }

}

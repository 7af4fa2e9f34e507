/*
 * Builds the same sample receipt twice, first through TicketPrinter and then through
 * TicketPrinter1, saves a preview image of each and sends each to print. Each printer object is
 * started with Inicia and then gets its content in the order it should appear on paper. A preview
 * is taken from each before PrintToThermal. For TicketPrinter the cut and drawer calls come before
 * printing, and for TicketPrinter1 they come after it. Only TicketPrinter gets CodigoBarras1 and
 * CodigoBarras2, and only TicketPrinter1 gets EncabezadoVenta.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using DaldaDor;

namespace Ejemplo
{
    /// <summary>
    /// Hace la parte de un programa de punto de venta: arma un ticket de ejemplo con TicketPrinter
    /// (ESC/POS crudo por el spooler) y el mismo con TicketPrinter1 (dibujado e impreso por CUPS).
    /// Uso: Ejemplo.exe [impresora] [logo]
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            // With no arguments the printer name is "Ticket". A first argument replaces it and
            // also names the spool file reported at the end.
            string impresora = args.Length > 0 ? args[0] : "Ticket";
            // Without a second argument a logo PNG is drawn into the working directory, and its
            // path is used.
            string logo = args.Length > 1 ? args[1] : CreaLogo("logo.png");

            TicketPrinter ticket = new TicketPrinter();
            // 220 is the width the tests also use, where it gives 32 characters per line for
            // TicketPrinter.
            ticket.Inicia(impresora, 220);
            // The database fields are empty, so the image comes from the file path in the last
            // argument, the same call shape the tests use for a logo from file.
            ticket.Logo("", "", "", "", false, "", 0, logo);
            ticket.TextoCentro("RESTAURANTE EL EJEMPLO");
            ticket.TextoIzquierda("Mesa 4   Mesero: Ana");
            ticket.TextoDerecha("14/12/2025 13:05");
            ticket.LineasIgual();
            ticket.AgregaArticulo("Tacos al pastor", 3, 18.50, 55.50);
            ticket.AgregaArticulo("Agua de horchata grande", 2, 25, 50);
            ticket.LineasGuion();
            ticket.LineasTotales();
            ticket.AgregaTotales("TOTAL", 105.50);
            ticket.TextoExtremos("Efectivo", "$200.00");
            ticket.LineasAsterisco();
            ticket.CodigoBarras("V-000123");
            ticket.CodigoBarras1("V-000123");
            ticket.CodigoBarras2("V-000123");
            ticket.CodigoQR("https://ejemplo.invalid/factura/V-000123");
            ticket.CortaTicket();
            ticket.AbreCajon();
            // The preview is taken before PrintToThermal, and the tests show its width equals the
            // width given to Inicia.
            ticket.GeneratePreview().Save("ticket.png", ImageFormat.Png);
            ticket.PrintToThermal();

            TicketPrinter1 ticket1 = new TicketPrinter1();
            ticket1.Inicia(impresora, 220);
            ticket1.Logo("", "", "", "", false, "", 0, logo);
            ticket1.TextoCentro("RESTAURANTE EL EJEMPLO");
            ticket1.TextoIzquierda("Mesa 4   Mesero: Ana");
            ticket1.TextoDerecha("14/12/2025 13:05");
            ticket1.LineasIgual();
            // EncabezadoVenta is only called on TicketPrinter1, and the tests show it fits on one
            // line.
            ticket1.EncabezadoVenta();
            ticket1.AgregaArticulo("Tacos al pastor", 3, 18.50, 55.50);
            ticket1.AgregaArticulo("Agua de horchata grande", 2, 25, 50);
            ticket1.LineasGuion();
            ticket1.LineasTotales();
            ticket1.AgregaTotales("TOTAL", 105.50);
            ticket1.TextoExtremos("Efectivo", "$200.00");
            ticket1.LineasAsterisco();
            ticket1.CodigoBarras("V-000123");
            ticket1.CodigoQR("https://ejemplo.invalid/factura/V-000123");
            ticket1.GeneratePreview().Save("ticket1.png", ImageFormat.Png);
            ticket1.PrintToThermal();
            // The tests show that on TicketPrinter1 these two calls write their own bytes to the
            // printer's spool file without a PrintToThermal.
            ticket1.CortaTicket();
            ticket1.AbreCajon();

            // The spool path is built as in the tests: WINSPOOL_DIR if set, otherwise a relative
            // "spool" folder, then the printer name plus ".prn".
            string spool = Environment.GetEnvironmentVariable("WINSPOOL_DIR");
            Console.WriteLine("Vistas previas: ticket.png, ticket1.png");
            Console.WriteLine("Bytes ESC/POS: " + Path.Combine(string.IsNullOrEmpty(spool) ? "spool" : spool, impresora + ".prn"));
            Console.WriteLine("Impreso por CUPS en la cola '" + impresora + "' (cups-pdf: ~/PDF)");
        }

        // Sin logo en los argumentos se dibuja uno sencillo.
        static string CreaLogo(string ruta)
        {
            // Draws a 160x60 white bitmap with a black circle and text, writes it as PNG to ruta
            // (replacing any file there) and returns that same path.
            using (Bitmap bmp = new Bitmap(160, 60))
            using (Graphics g = Graphics.FromImage(bmp))
            using (Font f = new Font("Courier New", 16, FontStyle.Bold))
            {
                g.Clear(Color.White);
                g.FillEllipse(Brushes.Black, 4, 4, 52, 52);
                g.DrawString("LOGO", f, Brushes.Black, 62, 16);
                bmp.Save(ruta, ImageFormat.Png);
            }
            return ruta;
        }
    }
}

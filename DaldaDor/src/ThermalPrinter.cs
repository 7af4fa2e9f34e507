using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Drawing;
using System.IO;

namespace DaldaDor
{
    /// <summary>
    /// Sends raw ESC/POS bytes to a Windows printer through the spooler. Each public call is its
    /// own print job.
    /// </summary>
    class ThermalPrinter
    {
        #region RawPrinterHelper

        /// <summary>
        /// Envía los bytes a la impresora térmica
        /// </summary>
        private static class RawPrinterHelper
        {
            // Constantes y estructuras necesarias para enviar RAW a la impresora
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
            public class DOCINFOA
            {
                [MarshalAs(UnmanagedType.LPStr)] public string pDocName;
                [MarshalAs(UnmanagedType.LPStr)] public string pOutputFile;
                [MarshalAs(UnmanagedType.LPStr)] public string pDataType;
            }

            [DllImport("winspool.Drv", EntryPoint = "OpenPrinterA", SetLastError = true)]
            public static extern bool OpenPrinter(string pPrinterName, out IntPtr hPrinter, IntPtr pd);

            [DllImport("winspool.Drv", EntryPoint = "ClosePrinter", SetLastError = true)]
            public static extern bool ClosePrinter(IntPtr hPrinter);

            [DllImport("winspool.Drv", EntryPoint = "StartDocPrinterA", SetLastError = true)]
            public static extern bool StartDocPrinter(IntPtr hPrinter, Int32 level, [In] DOCINFOA di);

            [DllImport("winspool.Drv", EntryPoint = "EndDocPrinter", SetLastError = true)]
            public static extern bool EndDocPrinter(IntPtr hPrinter);

            [DllImport("winspool.Drv", EntryPoint = "StartPagePrinter", SetLastError = true)]
            public static extern bool StartPagePrinter(IntPtr hPrinter);

            [DllImport("winspool.Drv", EntryPoint = "EndPagePrinter", SetLastError = true)]
            public static extern bool EndPagePrinter(IntPtr hPrinter);

            [DllImport("winspool.Drv", EntryPoint = "WritePrinter", SetLastError = true)]
            public static extern bool WritePrinter(IntPtr hPrinter, byte[] data, int count, out int written);

            // Envía bytes usando la API Win32
            public static bool SendBytesToPrinter(string printerName, byte[] data)
            {
                IntPtr hPrinter;
                DOCINFOA di = new DOCINFOA
                {
                    pDocName = "RAW Document",
                    pDataType = "RAW"
                };

                bool success = false;

                // Every successful open, start or page call is paired with its close in reverse
                // order, so the handle is released even when a later step fails. Only the
                // WritePrinter result is returned.
                if (OpenPrinter(printerName.Normalize(), out hPrinter, IntPtr.Zero))
                {
                    // Level 1 means DOCINFOA is read as DOC_INFO_1; the "RAW" data type passes the
                    // bytes to the printer unchanged.
                    if (StartDocPrinter(hPrinter, 1, di))
                    {
                        if (StartPagePrinter(hPrinter))
                        {
                            int written;
                            success = WritePrinter(hPrinter, data, data.Length, out written);
                            EndPagePrinter(hPrinter);
                        }
                        EndDocPrinter(hPrinter);
                    }
                    ClosePrinter(hPrinter);
                }
                return success;
            }
        }

        #endregion

        // Nombre de la impresora tal cual aparece en Windows
        private readonly string printerName;

        /// <summary>
        /// Constructor de la impresora
        /// </summary>
        /// <param name="printerName">Nombre de la impresora en Windows</param>
        public ThermalPrinter(string printerName)
        {
            this.printerName = printerName;
        }

        /// <summary>
        /// Imprime texto plano (compatible con cualquier impresora térmica si usas páginas de códigos cp437, cp850, cp860)
        /// </summary>
        /// <param name="text">Texto a imprimir</param>
        /// <param name="encoding">Codificación de los caracteres (por defecto IBM437)</param>
        public bool PrintText(string text, Encoding encoding = null)
        {
            if (encoding == null)
                encoding = Encoding.GetEncoding("IBM437"); // code page estándar

            // Characters missing from the code page are replaced by the encoding's fallback
            // character. The trailing newline feeds out the final line.
            var bytes = encoding.GetBytes(text + "\n");
            return RawPrinterHelper.SendBytesToPrinter(printerName, bytes);
        }

        public enum Align
        {
            Left,
            Center,
            Right
        }
        /// <summary>
        /// maxWidth 384 dots caps the width and height is scaled by the same ratio. For example
        /// 600x300 becomes 384x192; narrower images keep their size.
        /// </summary>
        public bool PrintImage(Image image, Align align = Align.Center, int maxWidth = 384)
        {
            if (image == null) return false;

            // Redimensionar manteniendo proporción
            Bitmap original = new Bitmap(image);
            int width = Math.Min(maxWidth, original.Width);
            double ratio = (double)width / original.Width;
            int height = (int)(original.Height * ratio);
            Bitmap resized = new Bitmap(original, new Size(width, height));

            // Convertir a blanco y negro
            Bitmap mono = ConvertToMonochrome(resized);
            original.Dispose();
            resized.Dispose();

            // Aplicar alineación usando ESC a
            // ESC a 0 = izquierda, 1 = centro, 2 = derecha
            switch (align)
            {
                // Alignment goes out as its own print job ahead of the image, so ESC a stays set
                // on the printer for later jobs too.
                case Align.Left: RawPrinterHelper.SendBytesToPrinter(printerName, new byte[] { 0x1B, 0x61, 0x00 }); break;
                case Align.Center: RawPrinterHelper.SendBytesToPrinter(printerName, new byte[] { 0x1B, 0x61, 0x01 }); break;
                case Align.Right: RawPrinterHelper.SendBytesToPrinter(printerName, new byte[] { 0x1B, 0x61, 0x02 }); break;
            }

            // Convertir la imagen a comandos ESC/POS de bitmap
            byte[] imageCommand = ConvertToEscPosImage(mono);
            mono.Dispose();

            return RawPrinterHelper.SendBytesToPrinter(printerName, imageCommand);
        }

        /// <summary>
        /// Corta el papel completamente (si tu printer lo soporta)
        /// </summary>
        public void CutPaper()
        {
            // GS V 0 requests a full cut; printers without a cutter ignore it or print it.
            byte[] cutCommand = new byte[] { 0x1D, 0x56, 0x00 };
            RawPrinterHelper.SendBytesToPrinter(printerName, cutCommand);
        }

        public void OpenDrawer()
        {
            // Comando ESC/POS de apertura del cajón
            byte[] cmd = new byte[]
            {
              0x1B, // ESC
              0x70, // p
              0x00, // pin en 0
              0x3C, // t1: 60 * 2 ms = 120 ms de pulso
              0x78  // t2: 120 * 2 ms = 240 ms de pausa
            };

            // Enviar el comando a la impresora
            RawPrinterHelper.SendBytesToPrinter(printerName, cmd);
        }

        /// <summary>
        /// Gray is 0.3R + 0.59G + 0.11B. A value under 170 becomes black, so mid-tones print dark;
        /// for example pure red (76) becomes black.
        /// </summary>
        private Bitmap ConvertToMonochrome(Bitmap original)
        {
            int width = original.Width;
            int height = original.Height;

            Bitmap img = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

            // Inicializar todo en blanco
            using (Graphics g = Graphics.FromImage(img))
            {
                g.Clear(Color.White);
            }

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    Color pixel = original.GetPixel(x, y);

                    // Convertir a escala de grises ponderada
                    byte gray = (byte)((pixel.R * 0.3) + (pixel.G * 0.59) + (pixel.B * 0.11));

                    // Umbral para negro
                    if (gray < 170) img.SetPixel(x, y, Color.Black);
                }
            }

            return img;
        }

        /// <summary>
        /// Writes the image in 24-dot bands using ESC * 33, 24-dot double density. Each column
        /// takes 3 bytes with the top pixel in the high bit. For a width of 384, nL is 128 and nH
        /// is 1. Line spacing is set to 24 dots, so each band's feed ends where the next begins.
        /// </summary>
        private static byte[] ConvertToEscPosImage(Bitmap bmp)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                int width = bmp.Width;
                int height = bmp.Height;
                int widthBytes = (width + 7) / 8; // ceil(width/8)

                // Interlineado de 24 puntos (ESC 3 24)
                ms.Write(new byte[] { 0x1B, 0x33, 24 }, 0, 3);

                for (int y = 0; y < height; y += 24)
                {
                    ms.WriteByte(0x1B);
                    ms.WriteByte(0x2A);
                    ms.WriteByte(33);
                    ms.WriteByte((byte)(width % 256));
                    ms.WriteByte((byte)(width / 256));

                    for (int x = 0; x < width; x++)
                    {
                        for (int k = 0; k < 3; k++) // 3 bytes por columna de 24 px
                        {
                            byte slice = 0;
                            for (int b = 0; b < 8; b++)
                            {
                                // Rows past the bottom stay white when the height is not a
                                // multiple of 24.
                                int yy = y + (k * 8) + b;
                                if (yy < height)
                                {
                                    Color pixel = bmp.GetPixel(x, yy);
                                    if (pixel.R < 128) // negro
                                        slice |= (byte)(1 << (7 - b));
                                }
                            }
                            ms.WriteByte(slice);
                        }
                    }
                    // Feeds one line after each band to move on to the next one.
                    ms.WriteByte(0x0A); // Line Feed
                }

                // Restaurar interlineado por defecto
                ms.Write(new byte[] { 0x1B, 0x32 }, 0, 2);

                return ms.ToArray();
            }
        }

    }
}

/*
 * Console sample that runs PoliticasPrecios and DevuelvePrecios.DevuelvePrecio against the
 * database named by the connection string, printing each result. One PoliticasPrecios object is
 * reused, so PrecioSinImpuesto, PrecioConImpuesto and MensajeDevuelto are read right after the
 * call that set them.
 */
using System;
using PS_ControlPrecios;

namespace EjemploPrecios
{
    /// <summary>
    /// Ejemplo de un programa que usa PS_ControlPrecios: EjemploPrecios.exe "cadena de conexión" artículo usuario
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // With fewer than three arguments it prints the usage and returns 1. Otherwise it
            // returns 0, even when a lookup fails.
            if (args.Length < 3)
            {
                Console.WriteLine("Uso: EjemploPrecios.exe \"Data Source=...\" CODIGO_ARTICULO CODIGO_USUARIO");
                return 1;
            }
            string sCadena = args[0], sArticulo = args[1], sUsuario = args[2];
            PoliticasPrecios objPoliticas = new PoliticasPrecios();

            // Adds tax to 100 before tax; for the 16% article in the tests this gives 116.
            decimal cConImpuesto = objPoliticas.CalcularPrecioConImpuesto(sCadena, sArticulo, 100, 0, 1);
            Console.WriteLine("CalcularPrecioConImpuesto(100): con impuesto " + cConImpuesto + ", sin impuesto " + objPoliticas.PrecioSinImpuesto);

            decimal cPrecio = 100;
            // cPrecio goes by ref and 10 is the discount percent. With the tests' IVA article this
            // gives 90 without tax and 104.4 with tax.
            objPoliticas.PrecioDescuentoConImpuesto(sCadena, sArticulo, "", ref cPrecio, 0, 10, false, 1);
            Console.WriteLine("PrecioDescuentoConImpuesto(100, 10%): con impuesto " + objPoliticas.PrecioConImpuesto + ", sin impuesto " + objPoliticas.PrecioSinImpuesto);

            // 110 is above the starting price and 58 is a deep cut. Each try is either accepted,
            // printing PrecioSinImpuesto, or rejected, printing MensajeDevuelto.
            foreach (decimal cNuevo in new decimal[] { 110, 58 })
            {
                bool bAceptado = objPoliticas.PrecioModificadoConImpuesto(sCadena, sUsuario, sArticulo, "", 100, 0, cNuevo, true, false, 1);
                Console.WriteLine("PrecioModificadoConImpuesto(100 -> " + cNuevo + " con impuesto): " + (bAceptado ? "aceptado, sin impuesto " + objPoliticas.PrecioSinImpuesto : "rechazado: " + objPoliticas.MensajeDevuelto));
            }

            string sMensaje = "";
            DevuelvePrecios objPrecios = new DevuelvePrecios();
            // An empty unit asks for the base unit. On false, sMensaje holds the reason.
            if (objPrecios.DevuelvePrecio(sCadena, ref sMensaje, sArticulo, 1, "", 1, 0, false, true))
            {
                Console.WriteLine("DevuelvePrecio: unidad " + objPrecios.UnidadActual + ", sin impuestos " + objPrecios.PrecioSinImpuestos + ", con impuestos " + objPrecios.PrecioConImpuestos
                    + ", impuestos " + objPrecios.PorcentajeImpuesto1 + "% y " + objPrecios.PorcentajeImpuesto2 + "%, en importe " + objPrecios.ImpuestoEnImporte);
            }
            else
            {
                Console.WriteLine("DevuelvePrecio: " + sMensaje);
            }
            return 0;
        }
    }
}

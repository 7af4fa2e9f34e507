/*
 * Tests PoliticasPrecios and DevuelvePrecios on ps_pruebas, with expected values worked from fixed
 * rows. The constructor wipes the tables and inserts taxes of 16%, 10% flagged, 5% and 10%, one
 * currency at rate 1, the articles IVA, COMPUESTO and SIMPLE with their units, an alternate code,
 * and two users with maximum discounts of 10 and 0. Parametros replaces the single
 * general-parameters row (base, decimals, truncation), starting at base 0, 2 decimals and
 * rounding.
 */
using PS_ControlPrecios;
using Xunit;

namespace Pruebas
{
    /// <summary>PoliticasPrecios y DevuelvePrecios sobre artículos que la prueba pone en ps_pruebas.</summary>
    public class PreciosPruebas
    {
        private static string Cadena => BaseDePrueba.Cadena;

        public PreciosPruebas()
        {
            // xUnit makes a new instance for every test, so this wipe-and-insert runs before each
            // one and rows from earlier tests never leak in.
            BaseDePrueba.Ejecuta(
                "DELETE FROM tblImpuestos", "DELETE FROM tblMonedas", "DELETE FROM tblParametrosGenerales", "DELETE FROM tblCatArticulos",
                "DELETE FROM tblUndCosPreArt", "DELETE FROM tblUsuarios", "DELETE FROM tblCodArticuloExtra",
                "INSERT INTO tblImpuestos (COD_IMP, POR_IMP, GRAVA_IMP) VALUES (1, 16, 0), (2, 10, 1), (3, 5, 0), (4, 10, 0)",
                "INSERT INTO tblMonedas (COD_MON, TIP_CAM) VALUES (1, 1)",
                "INSERT INTO tblCatArticulos (COD1_ART, COD_IMP, IMP2_ART) VALUES ('IVA', 1, 0), ('COMPUESTO', 2, 3), ('SIMPLE', 4, 3)",
                "INSERT INTO tblUndCosPreArt (COD1_ART, COD_UND, EQV_UND, PRE_UND, IMPTO_IMP) VALUES ('IVA', 'PZA', 1, 100, 0), ('IVA', 'CAJ', 12, 1100, 0), ('SIMPLE', 'PZA', 1, 110, 10)",
                "INSERT INTO tblCodArticuloExtra (CODART_EXTRA, COD_ART) VALUES ('7501', 'IVA')",
                "INSERT INTO tblUsuarios (COD_USU, MAX_DES) VALUES ('CAJERO', 10), ('MESERO', 0)");
            // Base 0, 2 decimals and rounding is what every test sees unless it calls Parametros.
            Parametros(0, 2, 0);
        }

        private static void Parametros(int iBase, int iDecimales, int iTruncar)
        {
            // The old row is deleted first so the table keeps exactly one row of parameters.
            BaseDePrueba.Ejecuta("DELETE FROM tblParametrosGenerales",
                "INSERT INTO tblParametrosGenerales (PRECIO_BASE, PRECIO_DECIMAL, PRECIO_TRUNCAR) VALUES (" + iBase + ", " + iDecimales + ", " + iTruncar + ")");
        }

        [Fact]
        public void CalculaPrecioConImpuesto()
        {
            // IVA has tax 1 at 16%, and tax code 0 has no row, so 100 gives 116.
            Assert.Equal(116m, new PoliticasPrecios().CalcularPrecioConImpuesto(Cadena, "IVA", 100, 0, 1));
        }

        [Fact]
        public void AplicaDescuentoAlPrecio()
        {
            PoliticasPrecios objPoliticas = new PoliticasPrecios();
            decimal cPrecio = 100;
            // 10% off 100 leaves 90, and 16% on 90 adds 14.4, giving 104.4.
            objPoliticas.PrecioDescuentoConImpuesto(Cadena, "IVA", "PZA", ref cPrecio, 0, 10, false, 1);
            Assert.Equal(90m, objPoliticas.PrecioSinImpuesto);
            Assert.Equal(104.4m, objPoliticas.PrecioConImpuesto);
        }

        [Fact]
        public void PrecioModificadoRespetaElDescuentoMaximoDelUsuario()
        {
            PoliticasPrecios objPoliticas = new PoliticasPrecios();
            // CAJERO may give 10%. 104.4 with tax is exactly 90 before tax, a 10% cut, so it
            // passes, while 104.3 is about 89.91, just over the limit.
            Assert.True(objPoliticas.PrecioModificadoConImpuesto(Cadena, "CAJERO", "IVA", "PZA", 100, 0, 104.4m, true, false, 1));
            Assert.Equal(90m, objPoliticas.PrecioSinImpuesto);

            Assert.False(objPoliticas.PrecioModificadoConImpuesto(Cadena, "CAJERO", "IVA", "PZA", 100, 0, 104.3m, true, false, 1));
            Assert.Equal("El descuento es mayor al permitido", objPoliticas.MensajeDevuelto);

            // MESERO has MAX_DES 0, so even 115, below the 116 price, is refused with a different
            // message.
            Assert.False(objPoliticas.PrecioModificadoConImpuesto(Cadena, "MESERO", "IVA", "PZA", 100, 0, 115, true, false, 1));
            Assert.Equal("El usuario no puede otorgar descuentos", objPoliticas.MensajeDevuelto);
        }

        [Fact]
        public void DevuelvePrecioEnLaUnidadBaseYEnOtraUnidad()
        {
            DevuelvePrecios objPrecios = new DevuelvePrecios();
            string sMensaje = "";
            // An empty unit finds the EQV_UND=1 row, PZA at 100.
            Assert.True(objPrecios.DevuelvePrecio(Cadena, ref sMensaje, "IVA", 1, "", 1, 0, false, true));
            Assert.Equal("PZA", objPrecios.UnidadActual);
            Assert.Equal(100m, objPrecios.PrecioSinImpuestos);
            Assert.Equal(116m, objPrecios.PrecioConImpuestos);
            Assert.Equal(16m, objPrecios.PorcentajeImpuesto1);

            Assert.True(objPrecios.DevuelvePrecio(Cadena, ref sMensaje, "IVA", 1, "CAJ", 1, 0, false, true));
            // CAJ is 1100 before tax with EQV 12, and 1100 plus 16% is 1276.
            Assert.Equal(1276m, objPrecios.PrecioConImpuestos);
        }

        [Fact]
        public void ArticuloDesconocidoDejaLosPreciosEnCero()
        {
            DevuelvePrecios objPrecios = new DevuelvePrecios();
            string sMensaje = "";
            // The successful call first sets prices, so the zero afterwards shows that the failed
            // call reset them. The message names the code that was asked for.
            objPrecios.DevuelvePrecio(Cadena, ref sMensaje, "IVA", 1, "", 1, 0, false, true);
            Assert.False(objPrecios.DevuelvePrecio(Cadena, ref sMensaje, "NOEXISTE", 1, "", 1, 0, false, true));
            Assert.Equal(0m, objPrecios.PrecioConImpuestos);
            Assert.Contains("NOEXISTE", sMensaje);
        }

        [Fact]
        public void CodigoAlternoDaElPrecioDelArticuloPrincipal()
        {
            DevuelvePrecios objPrecios = new DevuelvePrecios();
            string sMensaje = "";
            // 7501 is an alternate code for IVA, so it gets IVA's PZA price of 100 and 116 with
            // tax.
            Assert.True(objPrecios.DevuelvePrecio(Cadena, ref sMensaje, "7501", 1, "", 1, 0, false, true));
            Assert.Equal(116m, objPrecios.PrecioConImpuestos);
        }

        [Fact]
        public void ImpuestoCompuestoContraSimple()
        {
            // COMPUESTO compounds the rates because tax 1 is flagged: 100 × 1.10 × 1.05 = 115.5.
            // SIMPLE adds both on the base: 100 + 10 + 5 = 115.
            Assert.Equal(115.5m, new PoliticasPrecios().CalcularPrecioConImpuesto(Cadena, "COMPUESTO", 100, 0, 1));
            Assert.Equal(115m, new PoliticasPrecios().CalcularPrecioConImpuesto(Cadena, "SIMPLE", 100, 0, 1));
        }

        [Fact]
        public void ImpuestoEnImporteFijoQuedaFueraDelPorcentaje()
        {
            DevuelvePrecios objPrecios = new DevuelvePrecios();
            string sMensaje = "";
            // The price 110 includes the fixed amount 10, which the percentages skip. 15% of 100
            // is 15, so 110 + 15 = 125.
            Assert.True(objPrecios.DevuelvePrecio(Cadena, ref sMensaje, "SIMPLE", 1, "", 1, 0, false, true));
            Assert.Equal(10m, objPrecios.ImpuestoEnImporte);
            Assert.Equal(110m, objPrecios.PrecioSinImpuestos);
            Assert.Equal(125m, objPrecios.PrecioConImpuestos);
        }

        [Fact]
        public void BaseCeroPartePrecioSinImpuestoYBaseUnoDelPrecioConImpuesto()
        {
            PoliticasPrecios objPoliticas = new PoliticasPrecios();
            // With base 0 the without-tax 100 is used and 999 is ignored, giving 116. With base 1
            // the with-tax 116 is the start and 999 is ignored, giving 100.
            objPoliticas.RecalcularPrecioPorParametros(Cadena, "IVA", 100, 999, 0, 1);
            Assert.Equal(116m, objPoliticas.PrecioConImpuesto);

            Parametros(1, 2, 0);
            objPoliticas.RecalcularPrecioPorParametros(Cadena, "IVA", 999, 116, 0, 1);
            Assert.Equal(100m, objPoliticas.PrecioSinImpuesto);
        }

        [Fact]
        public void DecimalesYTruncadoDeLosParametrosGenerales()
        {
            PoliticasPrecios objPoliticas = new PoliticasPrecios();
            // With 2 decimals, 10.129 rounds to 10.13 or truncates to 10.12. With 0 decimals, 10.4
            // becomes 10.
            objPoliticas.RecalcularPrecioPorParametros(Cadena, "IVA", 10.129m, 0, 0, 1);
            Assert.Equal(10.13m, objPoliticas.PrecioSinImpuesto);

            Parametros(0, 2, 1);
            objPoliticas.RecalcularPrecioPorParametros(Cadena, "IVA", 10.129m, 0, 0, 1);
            Assert.Equal(10.12m, objPoliticas.PrecioSinImpuesto);

            Parametros(0, 0, 0);
            objPoliticas.RecalcularPrecioPorParametros(Cadena, "IVA", 10.4m, 0, 0, 1);
            Assert.Equal(10m, objPoliticas.PrecioSinImpuesto);
        }

        [Fact]
        public void BaseUnoRedondeaYTruncaElPrecioConImpuesto()
        {
            PoliticasPrecios objPoliticas = new PoliticasPrecios();
            Parametros(1, 2, 0);
            // With base 1 the with-tax value is rounded or truncated the same way: 116.129 gives
            // 116.13, or 116.12 when truncated.
            objPoliticas.RecalcularPrecioPorParametros(Cadena, "IVA", 0, 116.129m, 0, 1);
            Assert.Equal(116.13m, objPoliticas.PrecioConImpuesto);

            Parametros(1, 2, 1);
            objPoliticas.RecalcularPrecioPorParametros(Cadena, "IVA", 0, 116.129m, 0, 1);
            Assert.Equal(116.12m, objPoliticas.PrecioConImpuesto);
        }

        [Fact]
        public void UnidadSinCostoNoVuelveAAplicarElTipoDeCambio()
        {
            // DOLAR is in currency 2 at rate 20 with a unit cost of 5, so the expected cost is 5 ×
            // 20 = 100. CAJ has no row, and its cost is 0.
            BaseDePrueba.Ejecuta("INSERT INTO tblMonedas (COD_MON, TIP_CAM) VALUES (2, 20)", "INSERT INTO tblCatArticulos (COD1_ART, COD_IMP, COD_MON) VALUES ('DOLAR', 1, 2)",
                "INSERT INTO tblUndCosPreArt (COD1_ART, COD_UND, EQV_UND, PRE_UND, COS_UCO) VALUES ('DOLAR', 'PZA', 1, 100, 5)");
            PoliticasPrecios objPoliticas = new PoliticasPrecios();
            decimal cPrecio = 100;
            objPoliticas.PrecioDescuentoConImpuesto(Cadena, "DOLAR", "PZA", ref cPrecio, 0, 0, true, 1);
            Assert.Equal(100m, objPoliticas.CostoArticulo);

            objPoliticas.PrecioDescuentoConImpuesto(Cadena, "DOLAR", "CAJ", ref cPrecio, 0, 0, true, 1);
            Assert.Equal(0m, objPoliticas.CostoArticulo);
        }

        [Fact]
        public void CadaInstanciaGuardaSusPropiosPrecios()
        {
            PoliticasPrecios objIva = new PoliticasPrecios();
            // A call on a second object must not change the first object's result, so the results
            // are kept per instance.
            objIva.CalcularPrecioConImpuesto(Cadena, "IVA", 100, 0, 1);
            new PoliticasPrecios().CalcularPrecioConImpuesto(Cadena, "SIMPLE", 100, 0, 1);
            Assert.Equal(116m, objIva.PrecioConImpuesto);
        }
    }
}

/*
 * Loads what pricing needs about an article from MySQL through Conexiones.DevuelveDataTable. The
 * code is first resolved through tblCodArticuloExtra. tblCatArticulos then gives the two tax codes
 * and the currency with its exchange rate, and tblImpuestos gives the percentage, fixed amount and
 * taxable flag of the taxes. The ref parameter hands the resolved principal code back so callers
 * query by it afterwards.
 */
using System;
using System.Data;
using MySql.Data.MySqlClient;
using PS_Conexiones;

namespace PS_Articulos
{
    /// <summary>
    /// Datos del artículo que usan las políticas de precios: impuestos, moneda y código principal.
    /// </summary>
    public class Articulo
    {
        public bool Impuesto1Gravable { get; private set; }
        public int CodigoImpuesto1 { get; private set; }
        public int CodigoImpuesto2 { get; private set; }
        public decimal PorcentajeImpuesto1 { get; private set; }
        public decimal PorcentajeImpuesto2 { get; private set; }
        public decimal CuotaBaseImpuesto1 { get; private set; }
        public decimal CuotaBaseImpuesto2 { get; private set; }
        public string CodigoPrincipalArticulo { get; private set; } = "";
        public int CodigoDeMoneda { get; private set; } = 1;
        public decimal TipoDeCambio { get; private set; } = 1;

        /// <summary>
        /// Carga el artículo; un código alterno (tblCodArticuloExtra) se cambia por su código principal.
        /// Devuelve false si el artículo no existe.
        /// </summary>
        public bool DefinicionArticulo(string CadenaDeConexion, ref string CodigoDeArticulo)
        {
            // An alternate code is swapped for its principal code, using only the first match.
            // With no match the code is kept as passed.
            DataTable dtExtra = Conexiones.DevuelveDataTable(CadenaDeConexion, "SELECT COD_ART FROM tblCodArticuloExtra WHERE CODART_EXTRA=@codigo;", new MySqlParameter("@codigo", CodigoDeArticulo));
            if (dtExtra.Rows.Count > 0)
            {
                CodigoDeArticulo = dtExtra.Rows[0]["COD_ART"].ToString();
            }
            // This is set before the existence check, so it holds the code even when the article
            // is then not found.
            CodigoPrincipalArticulo = CodigoDeArticulo;

            // The LEFT JOIN keeps the article when its currency has no row in tblMonedas; TIP_CAM
            // then comes back as DBNull.
            DataTable dtArt = Conexiones.DevuelveDataTable(CadenaDeConexion, "SELECT a.COD_IMP, a.IMP2_ART, a.COD_MON, m.TIP_CAM FROM tblCatArticulos a LEFT JOIN tblMonedas m ON a.COD_MON=m.COD_MON WHERE a.COD1_ART=@codigo;", new MySqlParameter("@codigo", CodigoDeArticulo));
            if (dtArt.Rows.Count == 0)
            {
                return false;
            }
            DataRow drArt = dtArt.Rows[0];
            CodigoImpuesto1 = Convert.ToInt32(drArt["COD_IMP"]);
            CodigoImpuesto2 = Convert.ToInt32(drArt["IMP2_ART"]);
            CodigoDeMoneda = Convert.ToInt32(drArt["COD_MON"]);
            // A missing exchange rate counts as 1, leaving prices unconverted.
            TipoDeCambio = drArt["TIP_CAM"] == DBNull.Value ? 1 : Convert.ToDecimal(drArt["TIP_CAM"]);

            // One query fetches both taxes. A code with no row in tblImpuestos leaves its
            // percentage and amount at 0, as for IVA's tax 2 code 0 in the tests.
            DataTable dtImp = Conexiones.DevuelveDataTable(CadenaDeConexion, "SELECT COD_IMP, POR_IMP, IMPTE_IMP, GRAVA_IMP FROM tblImpuestos WHERE COD_IMP IN (@imp1, @imp2);", new MySqlParameter("@imp1", CodigoImpuesto1), new MySqlParameter("@imp2", CodigoImpuesto2));
            foreach (DataRow drImp in dtImp.Rows)
            {
                int iCodigo = Convert.ToInt32(drImp["COD_IMP"]);
                // This is not else-if, so when both codes are equal the same row fills both taxes.
                if (iCodigo == CodigoImpuesto1)
                {
                    PorcentajeImpuesto1 = Convert.ToDecimal(drImp["POR_IMP"]);
                    CuotaBaseImpuesto1 = Convert.ToDecimal(drImp["IMPTE_IMP"]);
                    // Only tax 1 carries a taxable flag. In the tests, an article with a flagged
                    // 10% tax 1 and a 5% tax 2 gives 115.5 on 100, against 115 when tax 1 is
                    // unflagged.
                    Impuesto1Gravable = Convert.ToInt32(drImp["GRAVA_IMP"]) == 1;
                }
                if (iCodigo == CodigoImpuesto2)
                {
                    PorcentajeImpuesto2 = Convert.ToDecimal(drImp["POR_IMP"]);
                    CuotaBaseImpuesto2 = Convert.ToDecimal(drImp["IMPTE_IMP"]);
                }
            }
            return true;
        }
    }
}

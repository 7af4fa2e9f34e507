using System.Data;
using MySql.Data.MySqlClient;
using PS_Articulos;
using PS_Conexiones;

namespace PS_ControlPrecios
{
    /// <summary>
    /// Precio de venta de un artículo en una unidad (tblUndCosPreArt) con sus impuestos, calculado por
    /// PoliticasPrecios para que apliquen los parámetros generales (base, decimales y truncado).
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class DevuelvePrecios
    {
        public string UnidadActual { get; private set; } = "";
        public decimal PrecioSinImpuestos { get; private set; }
        public decimal PrecioConImpuestos { get; private set; }
        public decimal PorcentajeImpuesto1 { get; private set; }
        public decimal PorcentajeImpuesto2 { get; private set; }
        public decimal DescuentoAplicadoAlPrecio { get; private set; }
        public decimal ImpuestoEnImporte { get; private set; }
        public bool Impuesto1Gravable { get; private set; }

        /// <summary>
        /// Los precios son por unidad: Cantidad, CodigoDeMoneda y ConImpuestos se reciben como los pasan
        /// quienes llaman y no cambian el cálculo. Una Unidad vacía es la unidad base (EQV_UND=1).
        /// Devuelve false, con los precios en 0 y la causa en Mensaje, si no hay artículo o unidad.
        /// </summary>
        public bool DevuelvePrecio(string CadenaDeConexion, ref string Mensaje, string CodigoDeArticulo, decimal Cantidad, string Unidad, int CodigoDeMoneda, decimal PorcentajeDeDescuento, bool ValidarCosto, bool ConImpuestos)
        {
            UnidadActual = "";
            PrecioSinImpuestos = PrecioConImpuestos = PorcentajeImpuesto1 = PorcentajeImpuesto2 = DescuentoAplicadoAlPrecio = ImpuestoEnImporte = 0;
            Impuesto1Gravable = false;

            Articulo objArt = new Articulo();
            if (!objArt.DefinicionArticulo(CadenaDeConexion, ref CodigoDeArticulo))
            {
                Mensaje = "No existe el artículo " + CodigoDeArticulo + ".";
                return false;
            }

            string sFiltroUnidad = string.IsNullOrEmpty(Unidad) ? "EQV_UND=1" : "COD_UND=@unidad";
            DataTable dtUnidad = Conexiones.DevuelveDataTable(CadenaDeConexion, "SELECT COD_UND, EQV_UND, PRE_UND, IMPTO_IMP FROM tblUndCosPreArt WHERE COD1_ART=@codigo AND " + sFiltroUnidad + ";", new MySqlParameter("@codigo", CodigoDeArticulo), new MySqlParameter("@unidad", Unidad ?? ""));
            if (dtUnidad.Rows.Count == 0)
            {
                Mensaje = "El artículo " + CodigoDeArticulo + " no tiene precio en la unidad " + Unidad + ".";
                return false;
            }

            DataRow drUnidad = dtUnidad.Rows[0];
            UnidadActual = drUnidad["COD_UND"].ToString();
            ImpuestoEnImporte = (decimal)drUnidad["IMPTO_IMP"];
            decimal cPrecio = (decimal)drUnidad["PRE_UND"];

            PoliticasPrecios objPoliticas = new PoliticasPrecios();
            objPoliticas.PrecioDescuentoConImpuesto(CadenaDeConexion, CodigoDeArticulo, UnidadActual, ref cPrecio, ImpuestoEnImporte, PorcentajeDeDescuento, ValidarCosto, (decimal)drUnidad["EQV_UND"]);

            PrecioSinImpuestos = objPoliticas.PrecioSinImpuesto;
            PrecioConImpuestos = objPoliticas.PrecioConImpuesto;
            PorcentajeImpuesto1 = objArt.PorcentajeImpuesto1;
            PorcentajeImpuesto2 = objArt.PorcentajeImpuesto2;
            Impuesto1Gravable = objArt.Impuesto1Gravable;
            DescuentoAplicadoAlPrecio = PorcentajeDeDescuento;
            return true;
        }
    }
}

/*
 * Computes an article's selling price with and without taxes and keeps the results in instance
 * fields that the read-only properties expose. The public entry points first build a provisional
 * pair of prices from the article's tax percentages, loaded through Articulo. They then pass that
 * pair to RecalcularPrecioPorParametros, which reads tax rows from tblImpuestos and price settings
 * from tblParametrosGenerales. It hands them to RecalcularPorParametros, which rounds or truncates
 * the base price and derives the other price from it. Optional steps check the user's maximum
 * discount in tblUsuarios and load the unit cost from tblUndCosPreArt, converted with the
 * currency's exchange rate. Results persist in the fields between calls, so each instance holds
 * the outcome of its last calculation.
 */
using System;
using System.Data;
using MySql.Data.MySqlClient;
using PS_Conexiones;
using PS_Articulos;

namespace PS_ControlPrecios
{
    #region Componente en COM Plus para manejo de Comercialización.
    /// <summary>
    /// AutoDual generates a dual class interface, so COM clients can call the public members
    /// through early or late binding. ComVisible(true) exposes this public type to COM.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class PoliticasPrecios
    {
        #region Variables públicas

        /// <summary>
        /// When iImpto1_ is -1, the six-argument RecalcularPrecioPorParametros uses the article's
        /// own tax codes; any other value makes it pass iImpto1_ and iImpto2_ instead. When
        /// precioAntesImp is -1, PRECIO_BASE from the parameters table decides the base; 0 forces
        /// base 1 (start from the price with tax) and any other value forces base 0.
        /// </summary>
        public int iImpto1_ = -1, iImpto2_ = -1, precioAntesImp = -1;
        public bool bImpto1Grava_;


        #endregion

        #region Propiedades de la clase
        public bool Impuesto1Gravable
        {
            get { return bImpuestoGravable; }
        }
        public int CodigoMonedaArticulo
        {
            get { return iCodigoMonedaArticulo; }
        }
        /// <summary>
        /// Holds the per-unit amount tax that RecalcularPorParametros received in its last call
        /// that got past the zero-price check.
        /// </summary>
        public decimal ImpuestoEnImporte
        {
            get { return cImpuestoPorImporte; }
        }
        public decimal PorcentajeImpuesto1
        {
            get { return cPorcentajeImpuesto1; }
        }
        public decimal PorcentajeImpuesto2
        {
            get { return cPorcentajeImpuesto2; }
        }
        /// <summary>
        /// Set by every price method; after a successful final recalculation it holds the value
        /// derived from, or rounded on, the configured base.
        /// </summary>
        public decimal PrecioConImpuesto
        {
            get { return cPrecioConImpuesto; }
        }
        public decimal PrecioSinImpuesto
        {
            get { return cPrecioSinImpuesto; }
        }
        /// <summary>
        /// Only CostoDelArticulo writes the backing field, so when ValidarCosto is false this
        /// returns whatever an earlier call on the same instance left.
        /// </summary>
        public decimal CostoArticulo
        {
            get { return cCostoArticulo; }
        }
        /// <summary>
        /// Written only when ValidarCambioDePrecios rejects a price and never cleared, so after a
        /// later successful call it can still show an old rejection.
        /// </summary>
        public string MensajeDevuelto
        {
            get { return sMensajeDevuelto; }
        }

        #endregion

        #region Variables usadas

        // Miembros privados para las propiedades
        internal bool bImpuestoGravable = false;
        internal int iCodigoMonedaArticulo = 1;
        internal decimal cPrecioConImpuesto = Decimal.Zero;
        internal decimal cPrecioSinImpuesto = Decimal.Zero;
        internal decimal cImpuestoPorImporte = Decimal.Zero;
        internal decimal cPorcentajeImpuesto1 = Decimal.Zero;
        internal decimal cPorcentajeImpuesto2 = Decimal.Zero;
        internal decimal cCostoArticulo = Decimal.Zero;
        internal string sMensajeDevuelto = "";
        /// <summary>
        /// Fixed per-unit tax amounts after multiplication by the unit equivalence;
        /// cCuotaImpuestoBase1/2 keep the same amounts before that multiplication.
        /// </summary>
        internal decimal cCuotaImporImpuesto1 = Decimal.Zero;
        internal decimal cCuotaImporImpuesto2 = Decimal.Zero;
        internal decimal cCuotaImpuestoBase1 = Decimal.Zero;
        internal decimal cCuotaImpuestoBase2 = Decimal.Zero;
        /// <summary>
        /// Assigned only when the eight-argument overload takes its tax data from the article, that
        /// is when CodigoDeImpuesto1 is negative.
        /// </summary>
        internal decimal cEquivUnidad = Decimal.Zero;

        #endregion

        #region Métodos de la clase
        /// <summary>
        /// Loads the article, chooses which tax codes to use, and delegates to the eight-argument
        /// overload, whose result it returns unchanged.
        /// </summary>
        public bool RecalcularPrecioPorParametros(string CadenaDeConexion, string CodigoDeArticulo, decimal PrecioActualSinImpuesto, decimal PrecioActualConImpuesto, decimal ImpuestoActualEnImporte, decimal cEqiv_)
        {
            bool bRet = false;
            bool bImp1Grava = false;
            int iImp1 = 0;
            int iImp2 = 0;

            Articulo objArt = new Articulo();
            objArt.DefinicionArticulo(CadenaDeConexion, ref CodigoDeArticulo);

            bImp1Grava = objArt.Impuesto1Gravable;
            iImp1 = objArt.CodigoImpuesto1;
            iImp2 = objArt.CodigoImpuesto2;

            // In the override branch iImpto2_ is passed even if it is still -1; a code that is not
            // positive skips the second tax lookup, so tax 2 then contributes nothing.
            if (iImpto1_ == -1)
            {
                bRet = RecalcularPrecioPorParametros(CadenaDeConexion, CodigoDeArticulo, PrecioActualSinImpuesto, PrecioActualConImpuesto, ImpuestoActualEnImporte, iImp1, iImp2, cEqiv_);
            }
            else
            {
                bRet = RecalcularPrecioPorParametros(CadenaDeConexion, CodigoDeArticulo, PrecioActualSinImpuesto, PrecioActualConImpuesto, ImpuestoActualEnImporte, iImpto1_, iImpto2_, cEqiv_);
            }

            return bRet;
        }

        /// <summary>
        /// Tax code rules: a negative CodigoDeImpuesto1 takes the gravable flag, both percentages
        /// and both fixed amounts from the article. A positive code reads them from tblImpuestos.
        /// Zero loads nothing, so tax 1 stays at 0%. A positive CodigoDeImpuesto2 overwrites tax
        /// 2's percentage and fixed amount, even after the article branch has set them.
        /// </summary>
        public bool RecalcularPrecioPorParametros(string CadenaDeConexion, string CodigoDelArticulo, decimal PrecioActualSinImpuesto, decimal PrecioActualConImpuesto, decimal ImpuestoActualEnImporte, int CodigoDeImpuesto1, int CodigoDeImpuesto2, decimal equivalencia_)
        {
            bool bRet = false;
            bool bGrava = false;
            bool bTrunc = false;
            byte bDecimales = 0,
            bPrecioBase = 0;
            decimal cPorcImpto1 = 0,
                    cPorcImpto2 = 0,
                    cCuotaImpto1 = 0,
                    cCuotaImpto2 = 0;
            int ienImporte1 = 0,
                ienImporte2 = 0;

            Conexiones.Conexion(CadenaDeConexion);

            Articulo objArt = new Articulo();
            objArt.DefinicionArticulo(CadenaDeConexion, ref CodigoDelArticulo);

            string CodigoDelArticuloPrincipal = objArt.CodigoPrincipalArticulo;

            if (CodigoDeImpuesto1 < 0)
            {
                bGrava = objArt.Impuesto1Gravable;
                cPorcImpto1 = objArt.PorcentajeImpuesto1;
                cPorcImpto2 = objArt.PorcentajeImpuesto2;
                cCuotaImpto1 = objArt.CuotaBaseImpuesto1;
                cCuotaImpto2 = objArt.CuotaBaseImpuesto2;
                cEquivUnidad = equivalencia_;
            }

            if (CodigoDeImpuesto1 > 0)
            {
                DataTable _rsImpuestos1 = new DataTable();
                // Only the first matching row is read. A NULL column becomes an empty string
                // through ToString, and Convert rejects it with a FormatException that propagates
                // to the caller. If no row matches, tax 1 keeps its defaults or article values.
                _rsImpuestos1 = Conexiones.DevuelveDataTable(CadenaDeConexion, "SELECT POR_IMP,GRAVA_IMP, EN_IMPORTE, IMPTE_IMP FROM tblImpuestos WHERE COD_IMP=" + CodigoDeImpuesto1 + ";");
                if (_rsImpuestos1.Rows.Count != 0)
                {
                    cPorcImpto1 = Convert.ToDecimal(_rsImpuestos1.Rows[0]["POR_IMP"].ToString().Trim());
                    // Only a GRAVA_IMP of exactly 1 marks tax 1 as gravable, which makes tax 2
                    // apply on top of tax 1 in RecalcularPorParametros.
                    if (Convert.ToByte(_rsImpuestos1.Rows[0]["GRAVA_IMP"].ToString().Trim()) == 1)
                    {
                        bGrava = true;
                    }
                    else
                    {
                        bGrava = false;
                    }

                    cCuotaImpto1 = Convert.ToDecimal(_rsImpuestos1.Rows[0]["IMPTE_IMP"].ToString().Trim());

                    ienImporte1 = Convert.ToInt32(_rsImpuestos1.Rows[0]["EN_IMPORTE"].ToString().Trim());
                }
                _rsImpuestos1.Clear();
                _rsImpuestos1.Dispose();
            }

            if (CodigoDeImpuesto2 > 0)
            {
                DataTable _rsImpuestos2 = new DataTable();
                // This query does not read GRAVA_IMP, so whether taxes cascade is decided by tax 1
                // (or the article) alone.
                _rsImpuestos2 = Conexiones.DevuelveDataTable(CadenaDeConexion, "SELECT POR_IMP, EN_IMPORTE, IMPTE_IMP FROM tblImpuestos WHERE COD_IMP=" + CodigoDeImpuesto2 + ";");
                if (_rsImpuestos2.Rows.Count != 0)
                {
                    cPorcImpto2 = Convert.ToDecimal(_rsImpuestos2.Rows[0]["POR_IMP"].ToString().Trim());
                    cCuotaImpto2 = Convert.ToDecimal(_rsImpuestos2.Rows[0]["IMPTE_IMP"].ToString().Trim());
                    ienImporte2 = Convert.ToInt32(_rsImpuestos2.Rows[0]["EN_IMPORTE"].ToString().Trim());
                }
                _rsImpuestos2.Clear();
                _rsImpuestos2.Dispose();
            }

            DataTable rsComerc = new DataTable();
            // If the parameters table has no row, the base is 0 (price without tax), decimals are
            // 0 so the base price is rounded to a whole number, and truncation is off.
            rsComerc = Conexiones.DevuelveDataTable(CadenaDeConexion, "SELECT PRECIO_BASE,PRECIO_DECIMAL,PRECIO_TRUNCAR FROM tblParametrosGenerales;");
            if (rsComerc.Rows.Count != 0)
            {
                bPrecioBase = Convert.ToByte(rsComerc.Rows[0]["PRECIO_BASE"].ToString().Trim());
                bDecimales = Convert.ToByte(rsComerc.Rows[0]["PRECIO_DECIMAL"].ToString().Trim());

                if (Convert.ToByte(rsComerc.Rows[0]["PRECIO_TRUNCAR"].ToString().Trim()) == 1)
                {
                    bTrunc = true;
                }
                else
                {
                    bTrunc = false;
                }
            }
            rsComerc.Clear();
            rsComerc.Dispose();

            // Applied after the parameters table is read, so it takes precedence over PRECIO_BASE
            // for this instance.
            if (precioAntesImp != -1)
            {
                if (precioAntesImp == 0)
                {
                    bPrecioBase = 1;
                }
                else
                {
                    bPrecioBase = 0;
                }

            }

            // bRet is set to true unconditionally; a failure shows up only as an exception from
            // the database or a conversion.
            RecalcularPorParametros(bPrecioBase, bTrunc, bGrava, bDecimales, cPorcImpto1, cPorcImpto2, PrecioActualSinImpuesto, PrecioActualConImpuesto, ImpuestoActualEnImporte, equivalencia_, cCuotaImpto1, ienImporte1, cCuotaImpto2, ienImporte2);
            bRet = true;
            return bRet;
        }

        /// <summary>
        /// bBaseParaPrecio 0 starts from the price without tax and derives the price with tax; any
        /// other value works the other way round. Amount tax is removed before the percentages are
        /// applied and added back afterwards. Fixed amounts are scaled by the unit equivalence.
        /// Example with base 0, two decimals and no truncation, tax 1 at 16%, no tax 2 and no fixed
        /// amounts: 99.999 becomes 100.00 and the price with tax is 116.
        /// </summary>
        public void RecalcularPorParametros(byte bBaseParaPrecio, bool bTruncarPrecio, bool Impuesto1EsGravable, byte DecimalesParaPrecioBase, decimal PorcentajeDeImpuesto1, decimal PorcentajeDeImpuesto2, decimal PrecioActualSinImpuesto, decimal PrecioActualConImpuesto, decimal ImpuestoActualEnImporte, decimal equivalencia, decimal cCuotaBaseImp1, decimal enImporte1, decimal cCuotaBaseImp2, decimal enImporte2)
        {
            string _cFormatoDecimales = "";
            cPrecioSinImpuesto = Decimal.Zero;
            cPrecioConImpuesto = Decimal.Zero;
            decimal _Precio = Decimal.Zero;

            // The early return happens after both prices were reset to zero. A zero price
            // on the chosen base therefore leaves PrecioSinImpuesto and PrecioConImpuesto at zero
            // rather than at the result of an earlier call.
            if (bBaseParaPrecio == 0)
            {
                if (PrecioActualSinImpuesto == Decimal.Zero)
                {
                    return;
                }
            }
            else
            {
                if (PrecioActualConImpuesto == Decimal.Zero)
                {
                    return;
                }
            }

            // Both incoming prices are rounded to four places before formatting, so formatting or
            // truncation only ever reduces precision from there.
            PrecioActualSinImpuesto = Math.Round(PrecioActualSinImpuesto, 4);
            PrecioActualConImpuesto = Math.Round(PrecioActualConImpuesto, 4);

            // Any decimal setting above 4 falls back to two decimals.
            switch (DecimalesParaPrecioBase)
            {
                case 0:
                    _cFormatoDecimales = "F0";
                    break;
                case 1:
                    _cFormatoDecimales = "F1";
                    break;
                case 2:
                    _cFormatoDecimales = "F2";
                    break;
                case 3:
                    _cFormatoDecimales = "F3";
                    break;
                case 4:
                    _cFormatoDecimales = "F4";
                    break;
                default:
                    _cFormatoDecimales = "F2";
                    break;
            }


            cPrecioSinImpuesto = PrecioActualSinImpuesto;
            cPrecioConImpuesto = PrecioActualConImpuesto;
            cImpuestoPorImporte = ImpuestoActualEnImporte;
            cCuotaImpuestoBase1 = cCuotaBaseImp1;
            cCuotaImpuestoBase2 = cCuotaBaseImp2;

            //se multiplica por equivalencia, la de la unidad del movimiento para sacar la cuota del impuesto
            cCuotaBaseImp1 = cCuotaBaseImp1 * equivalencia;
            cCuotaBaseImp2 = cCuotaBaseImp2 * equivalencia;

            cCuotaImporImpuesto1 = cCuotaBaseImp1;
            cCuotaImporImpuesto2 = cCuotaBaseImp2;

            if (bBaseParaPrecio == 0)
            {
                // When truncation is off, the rounding is done by formatting with the chosen "F"
                // format and parsing the text back. Both steps use the current culture, so the
                // text converts back to the same number.
                cPrecioSinImpuesto = bTruncarPrecio ? TruncarImporte(cPrecioSinImpuesto, DecimalesParaPrecioBase) : Convert.ToDecimal(cPrecioSinImpuesto.ToString(_cFormatoDecimales));

                // Amount tax is kept out of the percentage base. Example: a price of 110 without
                // tax, amount tax 10 and 16% gives 100, plus 16, plus 10, which makes 126.
                _Precio = cPrecioSinImpuesto - cImpuestoPorImporte;

                // Non-gravable: both percentages apply to the same base. Gravable: tax 2 applies
                // to the price plus tax 1's fixed amount and tax 1's percentage amount. Example
                // with 10% and 5%: 100 gives 10, then 110 times 5% gives 5.5, so the price with
                // tax is 115.5.
                if (Impuesto1EsGravable == false)
                {
                    PorcentajeDeImpuesto1 = _Precio * (PorcentajeDeImpuesto1 / 100);
                    PorcentajeDeImpuesto2 = _Precio * (PorcentajeDeImpuesto2 / 100);
                }
                else
                {
                    PorcentajeDeImpuesto1 = _Precio * (PorcentajeDeImpuesto1 / 100);
                    PorcentajeDeImpuesto2 = (_Precio + cCuotaBaseImp1 + PorcentajeDeImpuesto1) * (PorcentajeDeImpuesto2 / 100);
                }

                // Only the base price was rounded; this derived price keeps all its decimals.
                _Precio = _Precio + PorcentajeDeImpuesto1 + PorcentajeDeImpuesto2 + cCuotaBaseImp1 + cCuotaBaseImp2;
                _Precio += cImpuestoPorImporte;
                cPrecioConImpuesto = _Precio;
            }
            else
            {
                // Truncation or rounding is applied to the price with tax, and the price without
                // tax is derived from it below.
                cPrecioConImpuesto = bTruncarPrecio ? TruncarImporte(cPrecioConImpuesto, DecimalesParaPrecioBase) : Convert.ToDecimal(cPrecioConImpuesto.ToString(_cFormatoDecimales));

                _Precio = cPrecioConImpuesto - cImpuestoPorImporte;

                // This undoes the forward formula in reverse order. Non-gravable example: 116 at
                // 16% becomes 116/1.16 = 100. Gravable example: 115.5 becomes 115.5/1.05 = 110,
                // then 110/1.10 = 100.
                if (Impuesto1EsGravable == false)
                {
                    _Precio = Math.Round(_Precio - cCuotaBaseImp1 - cCuotaBaseImp2, 4);
                    _Precio = Math.Round(_Precio / (Decimal.One + ((PorcentajeDeImpuesto1 + PorcentajeDeImpuesto2) / 100)), 4);
                }
                else
                {
                    _Precio -= cCuotaBaseImp2;
                    _Precio /= Decimal.One + (PorcentajeDeImpuesto2 / 100);
                    _Precio -= cCuotaBaseImp1;
                    _Precio /= Decimal.One + (PorcentajeDeImpuesto1 / 100);
                }

                _Precio += cImpuestoPorImporte;
                cPrecioSinImpuesto = _Precio;
            }
        }

        /// <summary>
        /// Example: 12.3456 with 2 decimals gives N = 100, 1234.56 truncates to 1234, so the result
        /// is 12.34. Math.Truncate cuts toward zero, so -12.3456 becomes -12.34. A Decimales above
        /// 28 makes the cast of the power of ten throw an OverflowException.
        /// </summary>
        public static decimal TruncarImporte(decimal Importe, byte Decimales)
        {
            decimal N = (decimal)Math.Pow(10, Decimales);
            return (Math.Truncate(Importe * N) / N);
        }

        //Calcula precios al Aplicar descuento desde una grilla por decimal en decimal
        public bool PrecioDescuentoConImpuesto(string CadenaDeConexion, string CodigoDeArticulo, string UnidadMovimiento, ref decimal PrecioActualSinImpuesto, decimal ImpuestoEnImporte, decimal PorcentajeDeDescuento, bool ValidarCosto, decimal cEquiv)
        {
            // The discount is applied to the price with tax when there is an amount tax, and to
            // the price without tax otherwise. Example with no amount tax, 16% tax and a 10%
            // discount: 100 becomes 90 without tax and 104.4 with tax. Only in that branch does
            // the caller's ref price receive the discounted value; the other branch leaves it only
            // rounded to four places.
            PrecioActualSinImpuesto = Math.Round(PrecioActualSinImpuesto, 4);
            bool bRet = false;
            int iMoneda = 1;
            decimal _Precio = Decimal.Zero;

            Articulo objArt = new Articulo();
            objArt.DefinicionArticulo(CadenaDeConexion, ref CodigoDeArticulo);

            bool _ImpGrava = objArt.Impuesto1Gravable;
            decimal _PorcImp1 = objArt.PorcentajeImpuesto1;
            decimal _PorcImp2 = objArt.PorcentajeImpuesto2;
            // The article's currency code is what CostoDelArticulo uses to look up the exchange
            // rate for the cost.
            iMoneda = objArt.CodigoDeMoneda;

            if (ImpuestoEnImporte > Decimal.Zero)
            {
                _Precio = PrecioActualSinImpuesto - ImpuestoEnImporte;

                // When tax 2 is zero the summed and the cascaded formulas agree, so the
                // single-factor form is used for every case except a gravable tax with a non-zero
                // tax 2. The article's fixed tax amounts are not applied here; the final
                // recalculation adds them.
                if (_ImpGrava == false || _PorcImp2 == Decimal.Zero)
                {
                    _Precio *= Decimal.One + ((_PorcImp1 + _PorcImp2) / 100);
                }
                else
                {
                    _Precio *= Decimal.One + (_PorcImp1 / 100);
                    _Precio *= Decimal.One + (_PorcImp2 / 100);
                }

                _Precio += ImpuestoEnImporte;
                cPrecioConImpuesto = _Precio;
                cPrecioSinImpuesto = PrecioActualSinImpuesto;

                // The discount here also reduces the amount tax share. Example: 110 with amount
                // tax 10 at 16% gives 126; a 10% discount gives 113.4; reverting gives 103.4/1.16
                // + 10, which is about 99.1379.
                cPrecioConImpuesto = cPrecioConImpuesto - (cPrecioConImpuesto * (PorcentajeDeDescuento / 100));

                //Revierte el calculo
                cPrecioSinImpuesto = cPrecioConImpuesto - ImpuestoEnImporte;

                // With both percentages at zero, the price without tax is simply the discounted
                // price with tax.
                if ((_PorcImp1 + _PorcImp2) > Decimal.Zero)
                {
                    if (_ImpGrava == false || _PorcImp2 == Decimal.Zero)
                    {
                        cPrecioSinImpuesto /= Decimal.One + ((_PorcImp1 + _PorcImp2) / 100);
                    }
                    else
                    {
                        cPrecioSinImpuesto /= Decimal.One + (_PorcImp2 / 100);
                        cPrecioSinImpuesto /= Decimal.One + (_PorcImp1 / 100);
                    }
                }
                cPrecioSinImpuesto = cPrecioSinImpuesto + ImpuestoEnImporte;

            }
            else
            {
                PrecioActualSinImpuesto = PrecioActualSinImpuesto - (PrecioActualSinImpuesto * (PorcentajeDeDescuento / 100));
                _Precio = PrecioActualSinImpuesto;

                if (_ImpGrava == false || _PorcImp2 == Decimal.Zero)
                {
                    _Precio *= Decimal.One + ((_PorcImp1 + _PorcImp2) / 100);
                }
                else
                {
                    _Precio *= Decimal.One + (_PorcImp1 / 100);
                    _Precio *= Decimal.One + (_PorcImp2 / 100);
                }

                cPrecioConImpuesto = _Precio;
                cPrecioSinImpuesto = PrecioActualSinImpuesto;
            }

            // Runs before the final recalculation; it changes only cCostoArticulo, never the
            // prices.
            if (ValidarCosto)
            {
                //Carga el costo de la unidad de movimiento 
                CostoDelArticulo(CadenaDeConexion, CodigoDeArticulo, UnidadMovimiento, iMoneda);
            }

            // This final recalculation overwrites the prices using the configured base,
            // decimals and truncation. The values computed above act only as its inputs.
            RecalcularPrecioPorParametros(CadenaDeConexion, CodigoDeArticulo, cPrecioSinImpuesto, cPrecioConImpuesto, ImpuestoEnImporte, cEquiv);
            bRet = true;
            return (bRet);
        }

        //Calcula Precios cuando se otorga un nuevo precio sin impuesto desde una grilla o un formulario en decimal de campo a campo
        public bool PrecioModificadoConImpuesto(string CadenaDeConexion, string CodigoDeUsuario, string CodigoDeArticulo, string UnidadMovimiento, decimal PrecioActualSinImpuesto, decimal ImpuestoEnImporte, decimal PrecioNuevoConImpuesto, bool ValidarDescuento, bool ValidarCosto, decimal cEqiv)
        {
            // Works back from a new price with tax: it is first multiplied by the article's
            // exchange rate, then the taxes are removed. Example with rate 1, 16% tax and no
            // amount tax: 116 gives a price of 100 without tax. Returns false only when the
            // discount check rejects the change.
            bool _ImpGrav = false,
                 bRet = false;

            int iMoneda = 0;
            decimal _PorcIM1 = Decimal.Zero,
                    _PorcIm2 = Decimal.Zero,
                    _Precio = Decimal.Zero,
                    _TipoCambio = Decimal.Zero;

            Articulo objArt = new Articulo();
            objArt.DefinicionArticulo(CadenaDeConexion, ref CodigoDeArticulo);

            _ImpGrav = objArt.Impuesto1Gravable;
            _PorcIM1 = objArt.PorcentajeImpuesto1;
            _PorcIm2 = objArt.PorcentajeImpuesto2;
            iMoneda = objArt.CodigoDeMoneda;
            _TipoCambio = objArt.TipoDeCambio;
            // An article exchange rate of zero turns the new price into zero, and the final
            // recalculation then ends at its zero-price check with both prices at zero.
            PrecioNuevoConImpuesto = PrecioNuevoConImpuesto * _TipoCambio;

            _Precio = PrecioNuevoConImpuesto - ImpuestoEnImporte;

            if (_ImpGrav == false || _PorcIm2 == Decimal.Zero)
            {
                _Precio /= Decimal.One + ((_PorcIM1 + _PorcIm2) / 100);
            }
            else
            {
                _Precio /= Decimal.One + (_PorcIm2 / 100);
                _Precio /= Decimal.One + (_PorcIM1 / 100);
            }

            // The price with tax is rounded to four places by formatting; the price without tax
            // keeps full precision until the final recalculation.
            cPrecioConImpuesto = Convert.ToDecimal(PrecioNuevoConImpuesto.ToString("F4"));
            cPrecioSinImpuesto = _Precio + ImpuestoEnImporte;

            bRet = true;

            //Validar Descuento máximo del Usuario Activo
            if (ValidarDescuento)
            {
                // A false result here skips both the cost lookup and the final recalculation. The
                // prices then hold the values computed in this method.
                bRet = ValidarCambioDePrecios(CadenaDeConexion, CodigoDeUsuario, PrecioActualSinImpuesto, cPrecioSinImpuesto);
            }

            if (bRet)
            {
                if (ValidarCosto)
                {
                    CostoDelArticulo(CadenaDeConexion, CodigoDeArticulo, UnidadMovimiento, iMoneda);
                }
            }

            if (bRet)
            {
                RecalcularPrecioPorParametros(CadenaDeConexion, CodigoDeArticulo, cPrecioSinImpuesto, cPrecioConImpuesto, ImpuestoEnImporte, cEqiv);
            }

            return (bRet);
        }

        /// <summary>
        /// Same forward calculation as PrecioDescuentoConImpuesto, without a discount, cost lookup
        /// or ref output. The returned value is read after the final recalculation, so it reflects
        /// the configured base, decimals and truncation.
        /// </summary>
        public decimal CalcularPrecioConImpuesto(string CadenaDeConexion, string CodigoDeArticulo, decimal PrecioNuevoSinImpuestos, decimal ImpuestoEnImporte, decimal Eqv)
        {
            bool _ImpGrav = false;
            decimal _Precio = Decimal.Zero;
            decimal _PorcIM1 = Decimal.Zero;
            decimal _PorcIm2 = Decimal.Zero;

            Articulo objArt = new Articulo();
            objArt.DefinicionArticulo(CadenaDeConexion, ref CodigoDeArticulo);

            _ImpGrav = objArt.Impuesto1Gravable;
            _PorcIM1 = objArt.PorcentajeImpuesto1;
            _PorcIm2 = objArt.PorcentajeImpuesto2;

            // With an amount tax, the price without tax is recomputed from the price with tax, so
            // it ends up equal to the input apart from decimal division rounding.
            if (ImpuestoEnImporte > Decimal.Zero)
            {
                _Precio = PrecioNuevoSinImpuestos - ImpuestoEnImporte;

                if (_ImpGrav == false || _PorcIm2 == Decimal.Zero)
                {
                    _Precio *= Decimal.One + ((_PorcIM1 + _PorcIm2) / 100);
                }
                else
                {
                    _Precio *= Decimal.One + (_PorcIM1 / 100);
                    _Precio *= Decimal.One + (_PorcIm2 / 100);
                }

                _Precio += ImpuestoEnImporte;

                cPrecioConImpuesto = _Precio;
                cPrecioSinImpuesto = PrecioNuevoSinImpuestos;
                cPrecioSinImpuesto = cPrecioConImpuesto - ImpuestoEnImporte;

                if ((_PorcIM1 + _PorcIm2) > Decimal.Zero)
                {
                    if (_ImpGrav == false || _PorcIm2 == Decimal.Zero)
                    {
                        cPrecioSinImpuesto /= Decimal.One + ((_PorcIM1 + _PorcIm2) / 100);
                    }
                    else
                    {
                        cPrecioSinImpuesto /= Decimal.One + (_PorcIm2 / 100);
                        cPrecioSinImpuesto /= Decimal.One + (_PorcIM1 / 100);
                    }
                }

                cPrecioSinImpuesto = cPrecioSinImpuesto + ImpuestoEnImporte;
            }
            else
            {
                _Precio = PrecioNuevoSinImpuestos;

                if (_ImpGrav == false || _PorcIm2 == Decimal.Zero)
                {
                    _Precio *= Decimal.One + ((_PorcIM1 + _PorcIm2) / 100);
                }
                else
                {
                    _Precio *= Decimal.One + (_PorcIM1 / 100);
                    _Precio *= Decimal.One + (_PorcIm2 / 100);
                }

                cPrecioConImpuesto = _Precio;
                cPrecioSinImpuesto = PrecioNuevoSinImpuestos;
            }

            RecalcularPrecioPorParametros(CadenaDeConexion, CodigoDeArticulo, cPrecioSinImpuesto, cPrecioConImpuesto, ImpuestoEnImporte, Eqv);
            return cPrecioConImpuesto;
        }

        private void CalcularPreciosRecepcionPorUnidad(string CadenaDeConexion, ref string[,] ArregloArticulos)
        {

        }

        /// <summary>
        /// Checks only price decreases; an equal or higher new price passes without a query.
        /// Example: current price 100 and MAX_DES 10 give a floor of 90.00, so 89.99 is rejected
        /// and 90 is accepted. Both sides are rounded to two decimals before the comparison.
        /// </summary>
        private bool ValidarCambioDePrecios(string CadenaDeConexion, string CodigoDeUsuario, decimal PrecioActual, decimal PrecioNuevo)
        {
            bool bRet = true;
            //Si exige validación 
            if (PrecioNuevo < PrecioActual)
            {
                Conexiones.Conexion(CadenaDeConexion);

                DataTable _rsU = new DataTable();
                // The user code goes through EscaparTexto before being placed inside the quoted
                // literal of the query.
                _rsU = Conexiones.DevuelveDataTable(CadenaDeConexion, "SELECT MAX_DES FROM tblUsuarios WHERE COD_USU='" + EscaparTexto(CodigoDeUsuario) + "';");
                if (_rsU.Rows.Count != 0)
                {
                    decimal Maximo = Decimal.Zero;
                    Maximo = Convert.ToDecimal(_rsU.Rows[0]["MAX_DES"].ToString());

                    //Control de Máximo descuento permitido según el Usuario Activo
                    if (Maximo > Decimal.Zero)
                    {
                        if ((Math.Round(PrecioActual - (PrecioActual * (Maximo / 100)), 2)) > Math.Round(PrecioNuevo, 2))
                        {
                            sMensajeDevuelto = "El descuento es mayor al permitido";
                            bRet = false;
                        }
                    }
                    else
                    {
                        sMensajeDevuelto = "El usuario no puede otorgar descuentos";
                        bRet = false;
                    }

                }
                else
                {
                    // When the user does not exist, the change is refused without setting
                    // MensajeDevuelto, so the previous message stays.
                    bRet = false;
                }

                _rsU.Clear();
                _rsU.Dispose();
            }
            return (bRet);
        }

        /// <summary>
        /// Loads the unit cost for the article and unit, then multiplies it by the exchange rate of
        /// the given currency. If the currency has no row, the cost stays unconverted.
        /// </summary>
        private void CostoDelArticulo(string CadenaDeConexion, string CodigoDeArticulo, string Unidad, int Moneda)
        {
            DataTable rsC = new DataTable();
            cCostoArticulo = Decimal.Zero;
            rsC = Conexiones.DevuelveDataTable(CadenaDeConexion, "SELECT COS_UCO FROM tblUndCosPreArt WHERE (COD1_ART='" + EscaparTexto(CodigoDeArticulo) + "' AND COD_UND='" + EscaparTexto(Unidad) + "');");
            if (rsC.Rows.Count != 0)
            {
                // If no cost row matches the article and unit, cCostoArticulo stays at zero.
                cCostoArticulo = Convert.ToDecimal(rsC.Rows[0]["COS_UCO"].ToString());
            }
            rsC.Clear();

            // The currency code is an int, so it is concatenated into the query without escaping.
            rsC = Conexiones.DevuelveDataTable(CadenaDeConexion, "SELECT TIP_CAM FROM tblMonedas WHERE COD_MON=" + Moneda + ";");
            if (rsC.Rows.Count != 0)
            {
                cCostoArticulo *= Convert.ToDecimal(rsC.Rows[0]["TIP_CAM"].ToString());
            }
            rsC.Clear();
            rsC.Dispose();
        }

        /// <summary>
        /// A null value becomes an empty string; otherwise MySqlHelper.EscapeString escapes quote
        /// and backslash characters so the value stays inside the quoted literal.
        /// </summary>
        private static string EscaparTexto(string valor)
        {
            return valor == null ? "" : MySqlHelper.EscapeString(valor);
        }

        #endregion
    }
    #endregion
}

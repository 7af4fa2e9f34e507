/*
 * Records sales notes and their payments by building MySQL SQL text, passing quoted text values
 * through MySqlHelper escaping. GeneraNotaVenta(xml, ...) reads Articulo and General elements into
 * a 34-column string DataTable and sums tax-stripped line totals with PrecioConImpuesto. It then
 * hands everything to the long GeneraNotaVenta overload, which reserves an unused folio, inserts
 * the note header, moves stock and cost layers row by row and writes the totals last.
 * PagoNotaVenta parses the same XML shape and passes the received amount, the caja and the note's
 * FOLIO_NV to GrabarPagoNotaDeVenta. Folios come from GeneraFolio and RegresaFolioGrl, which read
 * a stored counter and, when told to increment, advance it with SumaFolio. The FolioNV field
 * carries the folio from the overload back to the XML entry point that returns it.
 */
using System;
using System.IO;
using System.Xml;
using System.Data;
using System.Windows.Forms;
using System.Runtime.Serialization;
using MySql.Data.MySqlClient;

namespace PS_PagoCuenta
{
    /// <summary>
    /// Keeps the folio of the latest note and the latest validated article code in instance fields,
    /// so consecutive calls on one instance see what the previous call left there. The methods that
    /// touch the database splice values straight into SQL text: quoted strings through
    /// EscaparTexto, numbers and decimals through their default ToString form.
    /// </summary>
    public class Venta
    {
        private clsBaseDatos bd;
        /// <summary>
        /// Copied from the MostrarMensajes argument on every ValidarArticulo call except
        /// reserved-article checks; bMensajeGrande is copied from VentanaGrande in the same way.
        /// </summary>
        private bool bMostrarMensajes;
        private bool bMensajeGrande;

        private int iCodigoTipoArticulo;
        /// <summary>
        /// Last article code given to ValidarArticulo or resolved by SegmentableDelArticulo; each
        /// of those calls overwrites it.
        /// </summary>
        private string sCodigoArticulo;
        /// <summary>
        /// Main article code computed in ValidacionDeArticulo through CodigoPrincipalArticulo. It
        /// has already been through EscaparTexto, so the validation queries splice it in without
        /// escaping it again.
        /// </summary>
        private string sCodigoPpalArticulo;
        /// <summary>
        /// Folio of the note most recently inserted by the GeneraNotaVenta overload; it is assigned
        /// only after the header insert loop has succeeded.
        /// </summary>
        private string sFolioNotaVenta = "";
        /// <summary>
        /// Folio returned by GeneraNotaVenta(xml). The overload sets it right after a successful
        /// header insert, and PagoNotaVenta overwrites it with the FOLIO_NV attribute. When no
        /// insert happens it keeps its earlier value, which starts out empty.
        /// </summary>
        private string FolioNV = "";

        /// <summary>
        /// Selects which check ValidacionDeArticulo runs. Most members map to a COUNT(*) query
        /// whose non-zero result means true, and a few combine two counts. The EnumMember
        /// attributes only mark the members for data-contract serialization.
        /// </summary>
        private enum PSValidacionDeArticulo
        {
            [EnumMemberAttribute()]
            Ninguno = 0,
            [EnumMemberAttribute()]
            Existe = 1,
            [EnumMemberAttribute()]
            EsArticuloReservado = 2,
            [EnumMemberAttribute()]
            EstaCaducidadActiva = 3,
            [EnumMemberAttribute()]
            EsProducto = 4,
            [EnumMemberAttribute()]
            EsServicio = 5,
            [EnumMemberAttribute()]
            EsTiempoAire = 6,
            [EnumMemberAttribute()]
            EsPaquete = 7,
            [EnumMemberAttribute()]
            EstaEnPaquete = 8,
            [EnumMemberAttribute()]
            EsPaqueteDependiente = 9,
            [EnumMemberAttribute()]
            EstaEnPaqueteDependiente = 10,
            [EnumMemberAttribute()]
            EsRecetaBase = 11,
            [EnumMemberAttribute()]
            EsRecetaModificable = 12,
            [EnumMemberAttribute()]
            EsSegmento = 13,
            [EnumMemberAttribute()]
            EsSegmentable = 14,
            [EnumMemberAttribute()]
            VentaSoloUnidadBase = 15,
            [EnumMemberAttribute()]
            VentaPermitida = 16,
            [EnumMemberAttribute()]
            EsMercancia_y_Consignacion = 17,
            [EnumMemberAttribute()]
            EsMercancia = 18,
            [EnumMemberAttribute()]
            EsSoloMercancia = 19,
            [EnumMemberAttribute()]
            EnAgrupaBloqueada = 20,
            [EnumMemberAttribute()]
            EnAgrupaPermCambiaPrecio = 21,
            [EnumMemberAttribute()]
            EnAgrupacionLibre = 22,
            [EnumMemberAttribute()]
            EsPaquetePromocion = 23,
            [EnumMemberAttribute()]
            EstaEnPaquetePromo = 24
        }

        /// <summary>
        /// GrabarGeneralAlmacen casts the value to int and stores it in COD_STS of tblGralAlmacen,
        /// so the explicit numbers are what reach the database and must keep their values.
        /// </summary>
        private enum EstatusMovimientoAlmacen
        {
            [EnumMemberAttribute()]
            APLICADO = 1,
            [EnumMemberAttribute()]
            NOAPLICADO = 2,
            [EnumMemberAttribute()]
            CANCELADO = 3,
            [EnumMemberAttribute()]
            INV_SINAJUSTES = 4,
            [EnumMemberAttribute()]
            INV_ACUMULADO = 5
        }

        /// <summary>
        /// Parses the XML order and records it as a sale note through the overload below. Articulo
        /// elements supply quantity, code, seller (VEN_CAJ), warehouse and price, and the General
        /// element supplies the amount received in TOTAL. The method returns "" when anything
        /// inside the try throws. Otherwise it returns the FolioNV field as the overload leaves it,
        /// which is unchanged if the overload returns before inserting its header.
        /// </summary>
        public string GeneraNotaVenta(string xml, string tipoBD, string conexionBD)
        {

            bd = new clsBaseDatos();
            //Variables de encabezados
            string codigoCaja = "";
            string cveccli = "";
            string codemp = "";
            string noTerminal_ = "";
            string tipoCambio = "";
            decimal cRecibe_ = 0;
            decimal importeIVAFormaPago = 0;
            decimal totalArt = 0;
            decimal cambio = 0;

            //Encabezado de datatable
            DataTable articulosXMLDT = new DataTable();
            // The overload reads each row by zero-based position (0 CANT, 9 COD_ART, 24
            // NUM_PEDIMENTO, 31 PEDIMENTO_COSTO and so on), so the order of these 34 columns is
            // part of its contract; the #n markers count from 1. Every value is stored as a string
            // and converted where it is used.
            articulosXMLDT.Columns.Add("CANT", typeof(string));//#1
            articulosXMLDT.Columns.Add("UNIDAD", typeof(string));//
            articulosXMLDT.Columns.Add("PCIO_VEN", typeof(string));//#3
            articulosXMLDT.Columns.Add("IMP1_ART", typeof(string));//
            articulosXMLDT.Columns.Add("IMP2_ART", typeof(string));//#5
            articulosXMLDT.Columns.Add("VENDEDOR", typeof(string));//
            articulosXMLDT.Columns.Add("ALMACEN", typeof(string));//#7
            articulosXMLDT.Columns.Add("DESCUENTO", typeof(string));//
            articulosXMLDT.Columns.Add("CANCELAR", typeof(string));//#9
            articulosXMLDT.Columns.Add("COD_ART", typeof(string));//#10
            articulosXMLDT.Columns.Add("DES_ART", typeof(string));//
            articulosXMLDT.Columns.Add("DESC_ADI", typeof(string));//#12
            articulosXMLDT.Columns.Add("IMP_EXENTO", typeof(string));//
            articulosXMLDT.Columns.Add("IMP_GRAVABLE", typeof(string));//#14
            articulosXMLDT.Columns.Add("PRECIO_IVA", typeof(string));//
            articulosXMLDT.Columns.Add("RESTRINGE_PUNTO", typeof(string));//#16
            articulosXMLDT.Columns.Add("ALMACENMAT", typeof(string));//
            articulosXMLDT.Columns.Add("COD_OFERTA", typeof(string));//#18
            articulosXMLDT.Columns.Add("PROMO1", typeof(string));//
            articulosXMLDT.Columns.Add("PROMO2", typeof(string));//#20
            articulosXMLDT.Columns.Add("RENG_VALIDO", typeof(string));//
            articulosXMLDT.Columns.Add("COD_EMPRESA", typeof(string));//#22
            articulosXMLDT.Columns.Add("PRECIO_SIN_ IMP", typeof(string));//
            articulosXMLDT.Columns.Add("NUM_CEL", typeof(string));//#24
            articulosXMLDT.Columns.Add("NUM_PEDIMENTO", typeof(string));//
            articulosXMLDT.Columns.Add("ADUANA", typeof(string));//#26
            articulosXMLDT.Columns.Add("FECHA", typeof(string));//
            articulosXMLDT.Columns.Add("LOTE", typeof(string));//#28
            articulosXMLDT.Columns.Add("CADUCIDAD", typeof(string));//
            articulosXMLDT.Columns.Add("PAGO_SIN_IMPUESTO", typeof(string));//#30
            articulosXMLDT.Columns.Add("DESCRIP_MODIFICADA", typeof(string));//
            articulosXMLDT.Columns.Add("PEDIMENTO_COSTO", typeof(string));//#32
            articulosXMLDT.Columns.Add("PRECIO_PUNTO", typeof(string));//
            articulosXMLDT.Columns.Add("PRUEBA_MARBETE", typeof(string));//#34

            #region Leeo XML
            XmlDocument xmlDoc = new XmlDocument();
            // LoadXml runs before the try, so malformed XML throws an XmlException to the caller
            // instead of producing the empty-string result.
            xmlDoc.LoadXml(xml);
            // The reader walks the text re-serialized from the parsed document, so Articulo and
            // General elements are visited in document order in one forward pass.
            XmlTextReader xtr = new XmlTextReader(new System.IO.StringReader(xmlDoc.OuterXml));
            #endregion
            try
            {
                //Verifico si exixte el numero de caja
                codigoCaja = bd.stringValor("SELECT * FROM tblCajas WHERE VEN_CAJ = 0  order by COD_CAJ");

                // Element names are compared case-sensitively and only start tags match.
                // Attributes missing from an element come back as null from GetAttribute, and
                // EscaparTexto turns null into an empty string.
                while (xtr.Read())
                {
                    //Lee todos lo productos que vienen dentro de articulos
                    if ((xtr.Name == "Articulo") && (xtr.NodeType == XmlNodeType.Element))
                    {
                        string cantidad_ = "";
                        string codigoArt_ = "";
                        string des_art = "";
                        string prcio_ = "";
                        string impues2_ = "";
                        string impues1_ = "";
                        string impues2_gravable = "";
                        string nldev_ = "";
                        string codDepAlma = "";
                        string codUniMed = "";
                        string precUnidSin = "";
                        string impEntero = "";

                        cantidad_ = xtr.GetAttribute("CAN_ART");//
                        codigoArt_ = xtr.GetAttribute("COD1_ART");//
                        // Every Articulo overwrites cveccli, so the VEN_CAJ of the last article
                        // becomes the registering user passed to the overload, while each row
                        // keeps its own value in VENDEDOR.
                        cveccli = xtr.GetAttribute("VEN_CAJ");//
                        codDepAlma = xtr.GetAttribute("COD_ALM");//
                        prcio_ = xtr.GetAttribute("PREC_ART");//
                        DateTime fechaServer = DateTime.Now;
                        fechaServer.ToString("yyyyMMdd");
                        // Looked up from the article's warehouse; as with cveccli, the value left
                        // by the last article is what the overload receives as sCodSucu.
                        codemp = bd.stringValor("SELECT COD_SUCU FROM tblCatAlmacenes WHERE COD_ALM='" + EscaparTexto(codDepAlma) + "'");
                        // DESCUENTO is always "0" on this path, so even though bDesCli is passed
                        // as true, the overload reads a zero per-row discount.
                        nldev_ = "0";

                        DataTable caracteristicas_ = new DataTable();
                        DataTable MercA = new DataTable();

                        // Both lookups use the code exactly as sent. If several rows match, the
                        // foreach loops below keep the values of the last one; if none match, the
                        // strings stay empty.
                        caracteristicas_ = bd.datatableBD("SELECT * FROM tblCatArticulos WHERE COD1_ART ='" + EscaparTexto(codigoArt_) + "';");
                        MercA = bd.datatableBD("SELECT * FROM tblUndCosPreArt WHERE COD1_ART ='" + EscaparTexto(codigoArt_) + "' AND EQV_UND=1");
                        foreach (DataRow articulo in caracteristicas_.Rows) // Recorrer articulos
                        {
                            des_art = articulo["DES1_ART"].ToString();
                            // The COD_IMP and IMP2_ART values from the article row are spliced in
                            // unquoted, so these lookups expect numeric tax codes. IMP2_ART
                            // supplies both the second rate and the GRAVA_IMP flag that becomes
                            // IMP_GRAVABLE.
                            impues2_ = bd.stringValor("SELECT POR_IMP FROM tblImpuestos WHERE COD_IMP =" + articulo["IMP2_ART"].ToString() + "");
                            impues1_ = bd.stringValor("SELECT POR_IMP FROM tblImpuestos WHERE COD_IMP =" + articulo["COD_IMP"].ToString() + "");
                            impues2_gravable = bd.stringValor("SELECT GRAVA_IMP FROM tblImpuestos WHERE COD_IMP =" + articulo["IMP2_ART"].ToString() + "");
                        }
                        // Reads the base-unit row (EQV_UND=1). PRE_IVA fills PRECIO_IVA, COD_UND
                        // becomes the row's unit, and IMPTO_IMP is the per-unit amount carried in
                        // IMP_EXENTO.
                        foreach (DataRow MercItem in MercA.Rows) // Recorrer articulos
                        {
                            precUnidSin = MercItem["PRE_IVA"].ToString(); // en vez de precio - impuesto
                            codUniMed = MercItem["COD_UND"].ToString();
                            impEntero = MercItem["IMPTO_IMP"].ToString();
                        }
                        // Adds IMPTO_IMP times quantity; IMPTO_IMP 1.50 and CAN_ART 4 add 6. If no
                        // base-unit row was found, impEntero is still "", Convert.ToDecimal throws
                        // FormatException and the catch returns "".
                        importeIVAFormaPago += Convert.ToDecimal(impEntero) * Convert.ToDecimal(cantidad_);

                        #region Agregar a Datatable articulo
                        // COD_ART lands at position 9, and CANCELAR is "0", which is what bHayRen
                        // tests. NUM_PEDIMENTO, PAGO_SIN_IMPUESTO and PEDIMENTO_COSTO are "0" and
                        // DESCRIP_MODIFICADA is empty, so the overload records no pedimento, keeps
                        // the tax codes, skips the lot-return branch and writes no custom
                        // description. PREC_ART fills both PCIO_VEN and PRECIO_SIN_ IMP.
                        articulosXMLDT.Rows.Add(
                            cantidad_,//1 CANT
                            codUniMed,//#2 UNIDAD
                            prcio_,//3 PCIO_VEN
                            impues1_,//#4 IMP1_ART
                            impues2_,//5 IMP2_ART
                            cveccli, //6 VENDEDOR
                            codDepAlma,//7 ALMACEN
                            nldev_, //8 DESCUENTO
                            "0",//9 CANCELAR
                            codigoArt_,//#10 COD_ART
                            des_art,//#11 DES_ART
                            "0",//#12 DESC_ADI
                            impEntero,//#13 IMP_EXENTO
                            impues2_gravable,//14 IMP_GRAVABLE
                            precUnidSin,//15 PRECIO_IVA
                            bd.stringValor("SELECT REST_PTOS FROM tblCatArticulos WHERE COD1_ART='" + EscaparTexto(codigoArt_) + "'"),//16 RESTRINGE_PUNTO
                            "",//#17 ALMACENMAT
                            "",//#18 COD_OFERTA
                            "0",//#19 PROMO1
                            "0",//#20 PROMO2
                            "0",//#21 RENG_VALIDO
                            "1",//#22 COD_EMPRESA
                            prcio_,//#23 PRECIO_SIN_ IMP
                            "",//#24 NUM_CEL
                            "0",//#25 NUM_PEDIMENTO
                            "",//#26 ADUANA
                            "",//#27 FECHA
                            "",//#28 LOTE
                            "",//#29 CADUCIDAD
                            "0",//#30 PAGO_SIN_IMPUESTO
                            "",//#31 DESCRIP_MODIFICADA
                            "0",//#32 PEDIMENTO_COSTO
                            "",//#33 PRECIO_PUNTO
                            ""//#34 PRUEBA_MARBETE
                            );
                        #endregion
                        
                    }
                    // The General element may sit anywhere in the document; if it appears more
                    // than once, the last one wins. Without it, cRecibe_ stays 0.
                    if ((xtr.Name == "General") && (xtr.NodeType == XmlNodeType.Element))
                    {

                        // Convert.ToDecimal uses the current culture's number format, and a
                        // missing TOTAL attribute (null) converts to 0.
                        cRecibe_ = Convert.ToDecimal(xtr.GetAttribute("TOTAL"));
                        noTerminal_ = xtr.GetAttribute("NUM_TERMINAL");
                        tipoCambio = xtr.GetAttribute("MPS_TC");
                    }
                }
            }
            catch (Exception es)
            {
                // Any failure inside the loop ends the method with "", but the finally block below
                // still runs first; its total covers only the rows added so far and is then
                // dropped.
                string mensajeError = es.Message;
                return "";
            }
            finally
            {
                // totalArt sums the tax-stripped unit price from PrecioConImpuesto times quantity.
                // For a price of 116 with a single non-gravable 16% tax and IMPTO_IMP 0, each unit
                // counts 100, so CANT 2 adds 200. A conversion error here escapes the method,
                // because the finally block is not covered by the catch.
                foreach(DataRow items in articulosXMLDT.Rows)
                {
                    decimal PCIO_VEN = Convert.ToDecimal(items["PCIO_VEN"].ToString());
                    totalArt = totalArt + (PrecioConImpuesto(items["COD_ART"].ToString(), ref PCIO_VEN) * Convert.ToDecimal(items["CANT"].ToString()));                    
                }
                // With TOTAL 232 and totalArt 200 this gives 32; it is negative when less was
                // received than the tax-stripped total.
                cambio = cRecibe_ - totalArt;
                                
            }

            // Passed as ArrayCapasCaducidad. Having no columns is enough here: the overload reads
            // this table only for rows whose PEDIMENTO_COSTO is "1", and every row built above
            // carries "0".
            DataTable capasCaducidad = new DataTable();

            // Arguments bind by position. cRecibe_ becomes cTotNve (TOT_DOC), totalArt becomes
            // cSubTotal, cambio fills cIva (IVA_DOC), importeIVAFormaPago fills cImpInt, cveccli
            // is the registering user and codemp the sucursal. cTotCre 0 makes the note
            // non-credit, and sFolioVR "" lets the overload draw a new folio.
            GeneraNotaVenta("", 1, 1, false, "PUBLIC", DateTime.Now.ToString("yyyyMMdd"), cRecibe_, articulosXMLDT, Convert.ToInt32(codigoCaja), totalArt, cambio, importeIVAFormaPago, cveccli, "", codemp, 0, 0, true, "", "", capasCaducidad);
            
            // Holds the folio inserted by the overload; a failed or skipped insert leaves whatever
            // value the field already had.
            return FolioNV;
        }

        /// <summary>
        /// Parses the same XML shape as GeneraNotaVenta(xml), then records a payment of TOTAL
        /// against the note named by FOLIO_NV, using the first card-flagged payment type. The XML
        /// values that reach GrabarPagoNotaDeVenta are TOTAL, NUM_CAJ, VEN_CAJ, MPS_TC,
        /// NUM_TERMINAL and FOLIO_NV.
        /// </summary>
        public string PagoNotaVenta(string xml, string tipoBD, string conexionBD)
        {
            // No later statement assigns turno, so a call that completes returns an empty string.
            string turno = "";

            bd = new clsBaseDatos();
            //Variables de encabezados
            string cajaGeneral = "";
            string cveccli = "";
            string codemp = "";
            string tipoCambio = "";
            string noTerminal_ = "";
            decimal cRecibe_ = 0;
            decimal totalArt = 0;
            decimal importeIVAFormaPago = 0;

            //Encabezado de datatable
            DataTable articulosXMLDT = new DataTable();
            articulosXMLDT.Columns.Add("CANT", typeof(string));//#1
            articulosXMLDT.Columns.Add("UNIDAD", typeof(string));//
            articulosXMLDT.Columns.Add("PCIO_VEN", typeof(string));//#3
            articulosXMLDT.Columns.Add("IMP1_ART", typeof(string));//
            articulosXMLDT.Columns.Add("IMP2_ART", typeof(string));//#5
            articulosXMLDT.Columns.Add("VENDEDOR", typeof(string));//
            articulosXMLDT.Columns.Add("ALMACEN", typeof(string));//#7
            articulosXMLDT.Columns.Add("DESCUENTO", typeof(string));//
            articulosXMLDT.Columns.Add("CANCELAR", typeof(string));//#9
            articulosXMLDT.Columns.Add("COD_ART", typeof(string));//#10
            articulosXMLDT.Columns.Add("DES_ART", typeof(string));//
            articulosXMLDT.Columns.Add("DESC_ADI", typeof(string));//#12
            articulosXMLDT.Columns.Add("IMP_EXENTO", typeof(string));//
            articulosXMLDT.Columns.Add("IMP_GRAVABLE", typeof(string));//#14
            articulosXMLDT.Columns.Add("PRECIO_IVA", typeof(string));//
            articulosXMLDT.Columns.Add("RESTRINGE_PUNTO", typeof(string));//#16
            articulosXMLDT.Columns.Add("ALMACENMAT", typeof(string));//
            articulosXMLDT.Columns.Add("COD_OFERTA", typeof(string));//#18
            articulosXMLDT.Columns.Add("PROMO1", typeof(string));//
            articulosXMLDT.Columns.Add("PROMO2", typeof(string));//#20
            articulosXMLDT.Columns.Add("RENG_VALIDO", typeof(string));//
            articulosXMLDT.Columns.Add("COD_EMPRESA", typeof(string));//#22
            articulosXMLDT.Columns.Add("PRECIO_SIN_ IMP", typeof(string));//
            articulosXMLDT.Columns.Add("NUM_CEL", typeof(string));//#24
            articulosXMLDT.Columns.Add("NUM_PEDIMENTO", typeof(string));//
            articulosXMLDT.Columns.Add("ADUANA", typeof(string));//#26
            articulosXMLDT.Columns.Add("FECHA", typeof(string));//
            articulosXMLDT.Columns.Add("LOTE", typeof(string));//#28
            articulosXMLDT.Columns.Add("CADUCIDAD", typeof(string));//
            articulosXMLDT.Columns.Add("PAGO_SIN_IMPUESTO", typeof(string));//#30
            articulosXMLDT.Columns.Add("DESCRIP_MODIFICADA", typeof(string));//
            articulosXMLDT.Columns.Add("PEDIMENTO_COSTO", typeof(string));//#32
            articulosXMLDT.Columns.Add("PRECIO_PUNTO", typeof(string));//
            articulosXMLDT.Columns.Add("PRUEBA_MARBETE", typeof(string));//#34

            #region Leeo XML
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xml);
            XmlTextReader xtr = new XmlTextReader(new System.IO.StringReader(xmlDoc.OuterXml));
            #endregion
            try
            {
                while (xtr.Read())
                {
                    //Lee todos lo productos que vienen dentro de articulos
                    if ((xtr.Name == "Articulo") && (xtr.NodeType == XmlNodeType.Element))
                    {
                        string cantidad_ = "";
                        string codigoArt_ = "";
                        string des_art = "";
                        string impues2_ = "";
                        string impues1_ = "";
                        string impues2_gravable = "";
                        string nldev_ = "";
                        string codDepAlma = "";
                        string codUniMed = "";
                        string precUnidSin = "";
                        string impEntero = "";
                        string precUnitario = "";
                        // These three are cleared at each Articulo, so after the loop cajaGeneral
                        // holds the NUM_CAJ of the last article. Clearing noTerminal_ and
                        // tipoCambio means a General element placed before an Articulo loses
                        // NUM_TERMINAL and MPS_TC; General must follow the last Articulo for them
                        // to reach the payment.
                        cajaGeneral = "";
                        noTerminal_ = "";
                        tipoCambio = "";

                        // NUM_CAJ of the last article becomes the caja of the payment. With no
                        // Articulo at all, cajaGeneral stays "" and the Convert.ToInt32 before the
                        // payment call throws FormatException.
                        cajaGeneral = xtr.GetAttribute("NUM_CAJ");//
                        cantidad_ = xtr.GetAttribute("CAN_ART");//
                        codigoArt_ = xtr.GetAttribute("COD1_ART");//
                        cveccli = xtr.GetAttribute("VEN_CAJ");//
                        codDepAlma = xtr.GetAttribute("COD_ALM");//
                        precUnitario = xtr.GetAttribute("PREC_ART");//precUnitario
                        DateTime fechaServer = DateTime.Now;
                        fechaServer.ToString("yyyyMMdd");
                        codemp = bd.stringValor("SELECT COD_SUCU FROM tblCatAlmacenes WHERE COD_ALM='" + EscaparTexto(codDepAlma) + "'");
                        nldev_ = "0";

                        DataTable caracteristicas_ = new DataTable();
                        DataTable MercA = new DataTable();

                        caracteristicas_ = bd.datatableBD("SELECT * FROM tblCatArticulos WHERE COD1_ART ='" + EscaparTexto(codigoArt_) + "';");
                        MercA = bd.datatableBD("SELECT * FROM tblUndCosPreArt WHERE COD1_ART ='" + EscaparTexto(codigoArt_) + "' AND EQV_UND=1");
                        foreach (DataRow articulo in caracteristicas_.Rows) // Recorrer articulos
                        {
                            des_art = articulo["DES1_ART"].ToString();
                            impues2_ = bd.stringValor("SELECT POR_IMP FROM tblImpuestos WHERE COD_IMP =" + articulo["IMP2_ART"].ToString() + "");
                            impues1_ = bd.stringValor("SELECT POR_IMP FROM tblImpuestos WHERE COD_IMP =" + articulo["COD_IMP"].ToString() + "");
                            impues2_gravable = bd.stringValor("SELECT GRAVA_IMP FROM tblImpuestos WHERE COD_IMP =" + articulo["IMP2_ART"].ToString() + "");
                        }
                        foreach (DataRow MercItem in MercA.Rows) // Recorrer articulos
                        {
                            precUnidSin = MercItem["PRE_IVA"].ToString(); // en vez de precio - impuesto
                            codUniMed = MercItem["COD_UND"].ToString();
                            impEntero = MercItem["IMPTO_IMP"].ToString();
                        }
                        importeIVAFormaPago += Convert.ToDecimal(impEntero) * Convert.ToDecimal(cantidad_);

                        #region Agregar a Datatable articulo
                        // Unlike GeneraNotaVenta(xml), IMP_EXENTO here holds the line amount,
                        // IMPTO_IMP times quantity (1.50 × 4 = 6). PREC_ART fills both PCIO_VEN
                        // and PRECIO_SIN_ IMP.
                        articulosXMLDT.Rows.Add(
                            cantidad_,//1 CANT
                            codUniMed,//#2 UNIDAD
                            precUnitario,//3 PCIO_VEN
                            impues1_,//#4 IMP1_ART
                            impues2_,//5 IMP2_ART
                            cveccli, //6 VENDEDOR
                            codDepAlma,//7 ALMACEN
                            nldev_, //8 DESCUENTO
                            "0",//9 CANCELAR
                            codigoArt_,//#10 COD_ART
                            des_art,//#11 DES_ART
                            "0",//#12 DESC_ADI
                            (Convert.ToDecimal( impEntero) * Convert.ToDecimal(cantidad_)).ToString(),//#13 IMP_EXENTO
                            impues2_gravable,//14 IMP_GRAVABLE
                            precUnidSin,//15 PRECIO_IVA
                            bd.stringValor("SELECT REST_PTOS FROM tblCatArticulos WHERE COD1_ART='" + EscaparTexto(codigoArt_) + "'"),//16 RESTRINGE_PUNTO
                            "",//#17 ALMACENMAT
                            "",//#18 COD_OFERTA
                            "0",//#19 PROMO1
                            "0",//#20 PROMO2
                            "0",//#21 RENG_VALIDO
                            "1",//#22 COD_EMPRESA
                            precUnitario,//#23 PRECIO_SIN_ IMP
                            "",//#24 NUM_CEL
                            "0",//#25 NUM_PEDIMENTO
                            "",//#26 ADUANA
                            "",//#27 FECHA
                            "",//#28 LOTE
                            "",//#29 CADUCIDAD
                            "0",//#30 PAGO_SIN_IMPUESTO
                            "",//#31 DESCRIP_MODIFICADA
                            "0",//#32 PEDIMENTO_COSTO
                            "",//#33 PRECIO_PUNTO
                            ""//#34 PRUEBA_MARBETE
                            );
                        #endregion
                    }
                    if ((xtr.Name == "General") && (xtr.NodeType == XmlNodeType.Element))
                    {

                        cRecibe_ = Convert.ToDecimal(xtr.GetAttribute("TOTAL"));
                        noTerminal_ = xtr.GetAttribute("NUM_TERMINAL");
                        tipoCambio = xtr.GetAttribute("MPS_TC");
                        // FOLIO_NV names the existing note the payment applies to. It is stored in
                        // the shared FolioNV field, replacing any folio a previous GeneraNotaVenta
                        // call left there.
                        FolioNV = xtr.GetAttribute("FOLIO_NV");
                    }
                }
            }
            catch (Exception es)
            {
                // Unlike GeneraNotaVenta(xml), the catch does not return, so after a parse failure
                // the payment is still recorded with whatever attributes were read before the
                // error.
                string mensajeError = es.Message;
            }
            finally
            {
                // Same tax-stripped total as in GeneraNotaVenta(xml); an exception here leaves the
                // method before any payment row is written.
                foreach (DataRow items in articulosXMLDT.Rows)
                {
                    decimal PCIO_VEN = Convert.ToDecimal(items["PCIO_VEN"].ToString());
                    totalArt = totalArt + (PrecioConImpuesto(items["COD_ART"].ToString(), ref PCIO_VEN) * Convert.ToDecimal(items["CANT"].ToString()));
                }
                decimal cambio = cRecibe_ - totalArt;
            }

            #region Tarjeta
            string tipCompP_ = "";
            DataTable cvetBloq = new DataTable();
            // Picks the lowest COD_PAG among payment types with TARJ_BAN = 1. Rows[0] throws
            // IndexOutOfRangeException when no such type exists, and the code must be numeric for
            // the Convert.ToInt32 below.
            cvetBloq = bd.datatableBD("SELECT * FROM tblTiposPAgo WHERE TARJ_BAN = 1 order by COD_PAG");
            tipCompP_ = cvetBloq.Rows[0]["COD_PAG"].ToString();//Forma de Pago

            DataTable tipoCambioIs = new DataTable();
            tipoCambioIs = bd.datatableBD("SELECT ACP_CAM,COD_FRP FROM tblFormasPago WHERE COD_FRP=" + tipCompP_);

            #endregion

            // The payment uses currency 1 at exchange rate 1, with cRecibe_ as the base-currency
            // amount and the concept codes IVEN, NVEN and OCAJ. MPS_TC serves both as the card
            // reference and as sReferenciaAdicional, and FOLIO_NV serves both as the document and
            // as the general reference.
            string MPS_TC = tipoCambio;
            string MovTerminal = noTerminal_;
            string sFolioNotaDeVenta = FolioNV;
            string sCliente = "PUBLIC";
            string sReferenciaGeneral = FolioNV;
            string sReferenciaPago = "";
            string sReferenciaAdicional = tipoCambio;
            int iCodigoFormaDePago = Convert.ToInt32(tipCompP_);
            int iCodigoMoneda = 1;
            decimal cTipoDeCambio = 1;
            decimal cSaldoIngresoRetiro = 0;
            decimal cImporteMonedaExtranjera = 0;
            decimal cImporteMonedaBase = cRecibe_;
            string sCodigoConcepto = "IVEN";
            string sConcepto = "NVEN";
            int iCodCajaIngresoRetiro = Convert.ToInt32(cajaGeneral);
            string sUsuarioIngresoRetiro = cveccli;
            string sUsuarioAutorizaIngRet = "";
            // 24-hour clock (HH), stored as HORA_DOC.
            string dHoraIngresoRetiro = DateTime.Now.ToString("HH:mm:ss");
            string sConceptoGeneral = "OCAJ";
            string sFolioGeneral = "";
            decimal cImporteCargo = 0;
            decimal cPorcentajeCargo = 0;
            decimal cTCCambio = 1;
            int iMonedaCambio = 1;
            decimal cImporteMonedaExtranjeraCambio = 0;
            int iTurnoCaja = 1;
            string sNotaFormaDePago = "";
            string sReferenciaPagoFE = "";
            bool bValidarExisteFolio = false;
            bool bEsCorte = false;
            int iCodTerminalBanco = 0;
            int iPromocion = 0;
            string sRfcOrden = "";
            string sCuentaOrden = "";
            string sRfcBenef = "";
            string sCuentaBenef = "";
            string sTipCadPago = "";
            string sCertPago = "";
            string sCadPago = "";
            string sSelloPago = "";
            string sBancoOrden = "";
            GrabarPagoNotaDeVenta(MPS_TC, MovTerminal, sFolioNotaDeVenta, sCliente, sReferenciaGeneral, sReferenciaPago, sReferenciaAdicional, iCodigoFormaDePago, iCodigoMoneda, cTipoDeCambio, cSaldoIngresoRetiro, cImporteMonedaExtranjera, cImporteMonedaBase, sCodigoConcepto, sConcepto, iCodCajaIngresoRetiro, sUsuarioIngresoRetiro, sUsuarioAutorizaIngRet, dHoraIngresoRetiro, sConceptoGeneral, sFolioGeneral, cImporteCargo, cPorcentajeCargo, cTCCambio, iMonedaCambio, cImporteMonedaExtranjeraCambio, iTurnoCaja, sNotaFormaDePago, sReferenciaPagoFE, bValidarExisteFolio, bEsCorte, iCodTerminalBanco, iPromocion, sRfcOrden, sCuentaOrden, sRfcBenef, sCuentaBenef, sTipCadPago, sCertPago, sCadPago, sSelloPago, sBancoOrden);
            return turno;
        }

        /// <summary>
        /// Writes the card reference, then the cash-register movement in tblAuxCaja, then sets
        /// STS_DOC = 2 on the sale header, in that order. Several parameters take defaults and are
        /// written as given; the shift and the sucursal are read from the database instead of being
        /// passed in.
        /// </summary>
        private void GrabarPagoNotaDeVenta(string MPS_TC, string MovTerminal, string sFolioNotaDeVenta, string sCliente, string sReferenciaGeneral, string sReferenciaPago, string sReferenciaAdicional, int iCodigoFormaDePago, int iCodigoMoneda, decimal cTipoDeCambio, decimal cSaldoIngresoRetiro, decimal cImporteMonedaExtranjera, decimal cImporteMonedaBase, string sCodigoConcepto, string sConcepto, int iCodCajaIngresoRetiro, string sUsuarioIngresoRetiro, string sUsuarioAutorizaIngRet, string dHoraIngresoRetiro, string sConceptoGeneral, string sFolioGeneral, decimal cImporteCargo, decimal cPorcentajeCargo, decimal cTCCambio, int iMonedaCambio, decimal cImporteMonedaExtranjeraCambio, int iTurnoCaja, string sNotaFormaDePago, string sReferenciaPagoFE, bool bValidarExisteFolio = false, bool bEsCorte = false, int iCodTerminalBanco = 0, int iPromocion = 0, string sRfcOrden = "", string sCuentaOrden = "", string sRfcBenef = "", string sCuentaBenef = "", string sTipCadPago = "", string sCertPago = "", string sCadPago = "", string sSelloPago = "", string sBancoOrden = "")
        {
            decimal cCargosRetencion = 0;
            int iTurnoCajaIngresoRetiro = 0;
            string sSucursalReferencia = "";
            string sFolioCorteX = "";

            System.Data.DataTable rstLocal = new System.Data.DataTable();

            // For a cut (bEsCorte), the document folio fills FOL_VIR, FOL_PAR, FOL_FIN and
            // FOL_COR; otherwise all four are written as empty strings.
            if (bEsCorte)
            {
                sFolioCorteX = sFolioNotaDeVenta;
            }
            else
            {
                sFolioCorteX = "";
            }

            // The TUR_CAJ written comes from the caja of the payment, not from the iTurnoCaja
            // argument; a caja with no tblCajas row leaves 0.
            rstLocal = bd.datatableBD("SELECT TUR_CAJ FROM tblCajas WHERE COD_CAJ=" + iCodCajaIngresoRetiro + ";");
            if (rstLocal.Rows.Count > 0)
            {
                iTurnoCajaIngresoRetiro = Convert.ToInt32(rstLocal.Rows[0]["TUR_CAJ"].ToString());
            }
            // COD_SUCU is taken from the first row of tblParametrosGenerales; without a row the
            // sucursal stays empty.
            rstLocal = bd.datatableBD("SELECT COD_SUCU FROM tblParametrosGenerales;");
            if (rstLocal.Rows.Count > 0)
            {
                sSucursalReferencia = rstLocal.Rows[0]["COD_SUCU"].ToString();
            }
            string dHoraActual = DateTime.Now.ToString("hh:mm:ss");//Guarda referencias de tarjetas de credito

            // The card reference row is written before the cash movement, with renglon 1 and no
            // charge, using MPS_TC as the reference.
            GrabarReferenciasFoliosTC(iCodCajaIngresoRetiro, MPS_TC, sFolioNotaDeVenta, 1, cImporteMonedaBase, 0);
            // REF_DOC and REF_GRL both receive sFolioNotaDeVenta, FEC_DOC is today in yyyyMMdd,
            // and CONTAB and ENVIADO start at 0. Decimals are concatenated with their default
            // ToString, so the current culture decides the decimal separator that reaches the SQL
            // text.
            string sql = "INSERT INTO tblAuxCaja (REF_DOC,FEC_DOC,COD_CLI,REF_GRL,REF_PAG,REF_ADI,COD_FRP,COD_MON,TIP_CAM,SAL_DOC,IMP_EXT,IMP_MBA,COD_CON,CON_CEP,COD_CAJ,COD_USU,USU_AUT,HORA_DOC,CON_GRL,FOL_GRL,IMP_CAR,POR_CAR,FOL_VIR,FOL_PAR,FOL_FIN,FOL_COR,CONTAB,TC_CAMBIO,MON_CAMBIO,IMPE_CAMBIO,TUR_CAJ,NOTAS,ENVIADO,COD_SUCU,CTA_PAGO,COD_TERMINAL,COD_TCPROMO,RFC_ORDEN,CUENTA_ORDEN,RFC_BENEF,CUENTA_BENEF,TIPCAD_PAGO,CERT_PAGO,CAD_PAGO,SELLO_PAGO,BANCO_ORDEN) VALUES (" +
             "'" + EscaparTexto(sFolioNotaDeVenta) + "'," + "'" + DateTime.Now.ToString("yyyyMMdd") + "'," + "'" + EscaparTexto(sCliente) + "'," + "'" + EscaparTexto(sFolioNotaDeVenta) + "'," + "'" + EscaparTexto(sReferenciaPago) + "'," + "'" + EscaparTexto(sReferenciaAdicional) + "'," + iCodigoFormaDePago + "," + iCodigoMoneda + "," +
             cTipoDeCambio + "," + cSaldoIngresoRetiro + "," + cImporteMonedaExtranjera + "," + cImporteMonedaBase + ",'" + EscaparTexto(sCodigoConcepto) + "'," + "'" + EscaparTexto(sConcepto) + "'," + iCodCajaIngresoRetiro +
             ",'" + EscaparTexto(sUsuarioIngresoRetiro) + "'," + "'" + EscaparTexto(sUsuarioAutorizaIngRet) + "'," + "'" + EscaparTexto(dHoraIngresoRetiro) + "'," + "'" + EscaparTexto(sConceptoGeneral) + "'," + "'" + EscaparTexto(sFolioGeneral) + "'," + cImporteCargo +
             "," + cPorcentajeCargo + ",'" + EscaparTexto(sFolioCorteX) + "'," + "'" + EscaparTexto(sFolioCorteX) + "'," + "'" + EscaparTexto(sFolioCorteX) + "'," + "'" + EscaparTexto(sFolioCorteX) + "',0," + cTCCambio + "," + iMonedaCambio + "," +
             cImporteMonedaExtranjeraCambio + "," + iTurnoCajaIngresoRetiro + ",'" + EscaparTexto(sNotaFormaDePago) + "',0,'" + EscaparTexto(sSucursalReferencia) + "','" + EscaparTexto(sReferenciaPagoFE) + "'," + iCodTerminalBanco +
             "," + iPromocion + ",'" + EscaparTexto(sRfcOrden) + "','" + EscaparTexto(sCuentaOrden) + "','" + EscaparTexto(sRfcBenef) + "','" + EscaparTexto(sCuentaBenef) + "','" + EscaparTexto(sTipCadPago) + "','" + EscaparTexto(sCertPago) + "','" + EscaparTexto(sCadPago) + "','" + EscaparTexto(sSelloPago) + "','" + EscaparTexto(sBancoOrden) + "');";
            bd.ejecuta(sql);



            // For concepts IVEN, IEFE or COBR paid with form 1 in currency 1, cCargosRetencion
            // adds the balance and the base-currency amount; 0 + 250 gives 250.
            if (sCodigoConcepto == "IVEN" || sCodigoConcepto == "IEFE" || sCodigoConcepto == "COBR")
            {
                if (iCodigoFormaDePago == 1 && iCodigoMoneda == 1)//Forma de pago efectivo  y moneda 1 
                {
                    cCargosRetencion = cCargosRetencion + cSaldoIngresoRetiro + cImporteMonedaBase;
                }
            }

            // Runs after both inserts and sets STS_DOC = 2 on the note whose REF_DOC equals the
            // folio.
            bd.ejecuta("UPDATE tblGralVentas SET STS_DOC=2 WHERE REF_DOC='" + EscaparTexto(sFolioNotaDeVenta) + "';");
        }

        /// <summary>
        /// Inserts one tblFolioReferenciaTC row linking the card reference to the document folio.
        /// IMPORTE_MOVTC is cImportePagadoTC plus cTotalMismaTarjeta, which is 0 here, so a payment
        /// of 250 stores 250.
        /// </summary>
        private void GrabarReferenciasFoliosTC(int iCodigoDeCaja, string sReferenciaMovTC, string sFolioDocumentoPS, int iNumeroRenglon, decimal cImportePagadoTC, decimal cImporteCargoTC)
        {
            DataTable rstValidacion = new DataTable();
            decimal cTotalMismaTarjeta = 0;
            // Text values are escaped and numbers are concatenated directly, so the decimal
            // amounts follow the current culture's format.
            bd.ejecuta("INSERT INTO tblFolioReferenciaTC (REFER_MOVTC,FOLIO_PS,IMPORTE_MOVTC,CARGO_MOVTC,NUMERO_RENGLON) VALUES ('" + EscaparTexto(sReferenciaMovTC) + "','" + EscaparTexto(sFolioDocumentoPS) + "'," + (cImportePagadoTC + cTotalMismaTarjeta) + "," + cImporteCargoTC + "," + iNumeroRenglon + ")");
        }

        //Para el precio sin impuesto
        private decimal PrecioConImpuesto(string CodigoDelArticulo, ref decimal PrecioNuevoConImpuesto)
        {
            // Removes taxes from PrecioNuevoConImpuesto and returns the result. It subtracts the
            // article's IMPTO_IMP, then divides by the tax factors of COD_IMP and IMP2_ART. The
            // ref argument is only read. An article code with no catalog row leaves both rates at
            // 0 and not gravable, so only IMPTO_IMP is subtracted.
            bool bGravable = false;
            decimal cImporteImp = 0;
            decimal cImporteImp2 = 0;
            decimal cCodigoMoneda = 1;
            decimal cPreUnd = 0;
            decimal cImptoImp = 0;
            DataTable rstPrincipal = new DataTable();
            // If several catalog rows match, the rates of the last one are used.
            foreach (DataRow drDatos in bd.datatableBD("SELECT COD1_ART,DES1_ART,DES2_ART,COD_IMP,IMP2_ART,COD_MON,FEC_UCO,FEC_UCP,FEC_ING,PTO_MAR,REST_PTOS,ART_CAD FROM tblCatArticulos WHERE COD1_ART='" + EscaparTexto(CodigoDelArticulo) + "';").Rows)
            {
                DataTable rst = new DataTable();
                rst = bd.datatableBD("SELECT GRAVA_IMP, POR_IMP FROM tblImpuestos WHERE COD_IMP=" + drDatos["COD_IMP"].ToString() + ";");
                if (rst.Rows.Count > 0)
                {
                    // Any GRAVA_IMP other than "0" marks the first tax as gravable; a missing tax
                    // row means rate 0 and not gravable.
                    bGravable = (rst.Rows[0]["GRAVA_IMP"].ToString() != "0");
                    cImporteImp = Convert.ToDecimal(rst.Rows[0]["POR_IMP"].ToString());
                }
                else
                {
                    bGravable = false;
                    cImporteImp = 0;
                }
                rst = bd.datatableBD("SELECT POR_IMP FROM tblImpuestos WHERE COD_IMP=" + drDatos["IMP2_ART"].ToString() + ";");
                if (rst.Rows.Count > 0)
                {
                    cImporteImp2 = Convert.ToDecimal(rst.Rows[0]["POR_IMP"].ToString());
                }
                else
                {
                    cImporteImp2 = 0;
                }
                if (drDatos["COD_MON"].ToString().Length > 0)
                {
                    cCodigoMoneda = Convert.ToInt32(drDatos["COD_MON"].ToString());
                }
                else
                {
                    cCodigoMoneda = 1;
                }

                rst = bd.datatableBD("SELECT TIP_CAM FROM tblMonedas WHERE COD_MON=" + cCodigoMoneda + ";");
                if (drDatos["COD_MON"].ToString().Length > 0)
                {
                    Convert.ToDecimal(drDatos["COD_MON"].ToString());
                }
            }
            // A null result converts to 0, while any non-numeric text makes Convert.ToDecimal
            // throw.
            cImptoImp = Convert.ToDecimal(bd.stringValor("SELECT IMPTO_IMP FROM tblUndCosPreArt WHERE COD1_ART='" + EscaparTexto(CodigoDelArticulo) + "' AND EQV_UND=1"));
            cPreUnd = PrecioNuevoConImpuesto - cImptoImp;
            // When the tax is gravable and there is a second rate, the two rates apply one after
            // the other; otherwise they are added. Price 125.28, IMPTO_IMP 0, rates 16 and 8,
            // gravable: 125.28 / 1.08 = 116, then 116 / 1.16 = 100.
            if (bGravable)
            {
                // With no second rate, the formula reduces to dividing by 1 + cImporteImp/100, so
                // 116 / 1.16 = 100.
                if (cImporteImp2 == 0)
                {
                    cPreUnd = cPreUnd / (1 + (cImporteImp + cImporteImp2) / 100);
                }
                else
                {
                    cPreUnd = cPreUnd / (1 + cImporteImp2 / 100);
                    cPreUnd = cPreUnd / (1 + cImporteImp / 100);
                }
            }
            else
            {
                // Not gravable: the rates are summed, so 16 and 8 divide 124 by 1.24, giving 100.
                cPreUnd = cPreUnd / (1 + (cImporteImp + cImporteImp2) / 100);
            }
            
            return cPreUnd;
        }
        
        /// <summary>
        /// Wraps an already formatted date or time in single quotes after escaping it. The Grabar*
        /// helpers, ActualizarFechaDeUltimaVenta and the header inserts splice such values raw, so
        /// callers must pass them in this quoted form.
        /// </summary>
        private string GenerarFecha(string fecha)
        {
            return "'" + EscaparTexto(fecha) + "'";
        }

        /// <summary>
        /// Escapes quotes and other special characters with MySqlHelper.EscapeString so the value
        /// can sit inside a quoted SQL literal. Null becomes an empty string, so missing XML
        /// attributes turn into '' in the statements.
        /// </summary>
        private static string EscaparTexto(string valor)
        {
            return valor == null ? "" : MySqlHelper.EscapeString(valor);
        }

        /// <summary>
        /// Returns true as soon as one non-cancelled row is an article that moves stock or a
        /// dependent package. Non-cancelled means CANCELAR, at position 8, equals "0".
        /// GeneraNotaVenta uses the result to decide whether to create a warehouse exit header.
        /// </summary>
        private bool bHayRen(DataTable ArrayFlxDisplay)
        {
            bool bHaySAM = false;
            string sCod1Art = "";
            bool bServicio = false;
            foreach (DataRow NumRen in ArrayFlxDisplay.Rows)
            {
                // Position 9 is COD_ART in the layout built by GeneraNotaVenta(xml).
                if (NumRen[8].ToString() == "0")
                {
                    sCod1Art = NumRen[9].ToString();
                    bServicio = true;
                    // ES_SERVICIO "0" sets the flag and any other value clears it, so the
                    // assignment just above is always overridden.
                    if (bd.stringValor("SELECT ES_SERVICIO FROM tblCatArticulos WHERE COD1_ART='" + EscaparTexto(sCod1Art) + "';") == "0")
                    {//Si no es servicio
                        bServicio = true;
                    }
                    else
                    {
                        bServicio = false;
                    }
                    // A dependent package counts even when its own catalog row is flagged as a
                    // service, since the overload moves the stock of its component instead.
                    if (ValidarArticulo(sCod1Art, PSValidacionDeArticulo.EsPaqueteDependiente))//esPaqueteDependiente
                    {
                        bServicio = true;
                    }
                    if (bServicio)
                    {
                        bHaySAM = true;
                        break;
                    }
                }
            }
            return bHaySAM;
        }

        /// <summary>
        /// Stores the display flags and the code in fields and delegates to ValidacionDeArticulo.
        /// EsArticuloReservado returns false here without delegating, so the reserved-code list
        /// inside ValidacionDeArticulo is not reached through this method.
        /// </summary>
        private bool ValidarArticulo(string CodigoDeArticulo, PSValidacionDeArticulo OpcionDeValidacion, bool MostrarMensajes = false, bool VentanaGrande = false)
        {
            bool bResultado = false;
            if (OpcionDeValidacion != PSValidacionDeArticulo.EsArticuloReservado)
            {
                bMostrarMensajes = MostrarMensajes;
                bMensajeGrande = VentanaGrande;
                sCodigoArticulo = CodigoDeArticulo;
                bResultado = ValidacionDeArticulo(sCodigoArticulo, OpcionDeValidacion);
            }
            return bResultado;
        }

        /// <summary>
        /// Returns true when the chosen check finds at least one matching row. Most options only
        /// set sCampoValidacion to a COUNT(*) query and let the block at the end run it. Options
        /// that need two counts run their queries inline and clear sCampoValidacion, so the final
        /// block is skipped for them.
        /// </summary>
        private bool ValidacionDeArticulo(string CodigoDeArticulo, PSValidacionDeArticulo OpcionDeValidacion)
        {
            string sCampoValidacion = "";
            bool bResultadoDeValidacion = false;
            switch (OpcionDeValidacion)
            {
                case PSValidacionDeArticulo.EsArticuloReservado:
                    break;
                case PSValidacionDeArticulo.EstaCaducidadActiva:
                    break;
                case PSValidacionDeArticulo.EsProducto:
                    break;
                case PSValidacionDeArticulo.EsServicio:
                    break;
                case PSValidacionDeArticulo.EsTiempoAire:
                    break;
                case PSValidacionDeArticulo.EsPaquete:
                    break;
                case PSValidacionDeArticulo.EstaEnPaquete:
                    break;
                case PSValidacionDeArticulo.EsPaqueteDependiente:
                    break;
                case PSValidacionDeArticulo.EstaEnPaqueteDependiente:
                    break;
                case PSValidacionDeArticulo.EsRecetaBase:
                    break;
                case PSValidacionDeArticulo.EsRecetaModificable:
                    break;
                case PSValidacionDeArticulo.EsSegmento:
                    break;
                case PSValidacionDeArticulo.EsSegmentable:
                    break;
                case PSValidacionDeArticulo.VentaSoloUnidadBase:
                    break;
                case PSValidacionDeArticulo.VentaPermitida:
                    break;
                case PSValidacionDeArticulo.EsMercancia_y_Consignacion:
                    break;
                case PSValidacionDeArticulo.EsMercancia:
                    break;
                case PSValidacionDeArticulo.EsSoloMercancia:
                    break;
                case PSValidacionDeArticulo.EnAgrupaBloqueada:
                    break;
                case PSValidacionDeArticulo.EnAgrupaPermCambiaPrecio:
                    break;
                case PSValidacionDeArticulo.EnAgrupacionLibre:
                    break;
                case PSValidacionDeArticulo.EsPaquetePromocion:
                    break;
                case PSValidacionDeArticulo.EstaEnPaquetePromo:
                    break;
                default:
                    break;
            }
            sCampoValidacion = "";
            // Checks run against the main code: an alternate code found in tblCodArticuloExtra is
            // mapped to its COD_ART first, and the escaped result is kept in the
            // sCodigoPpalArticulo field.
            sCodigoPpalArticulo = EscaparTexto(CodigoPrincipalArticulo(CodigoDeArticulo));
            switch (OpcionDeValidacion)
            {
                case PSValidacionDeArticulo.Existe:
                    sCampoValidacion = "SELECT COUNT(*) AS CAMPO_VAL FROM tblCatArticulos WHERE COD1_ART='" + sCodigoPpalArticulo + "';";
                    break;
                case PSValidacionDeArticulo.EsArticuloReservado:
                    //Articulos que no se pueden usar en punto de venta
                    if (CodigoDeArticulo == "VTADIA" || CodigoDeArticulo == "DEPURADO" || CodigoDeArticulo == "PSECOMISION" || CodigoDeArticulo == "PS_CFDI33_GLOBAL_SAT")
                    {
                        bResultadoDeValidacion = true;
                    }
                    break;
                case PSValidacionDeArticulo.EstaCaducidadActiva:
                    sCampoValidacion = "SELECT COUNT(*) AS CAMPO_VAL FROM tblCatArticulos WHERE (COD1_ART='" + sCodigoPpalArticulo + "') AND (ART_CAD<>0);";
                    break;
                case PSValidacionDeArticulo.EsProducto:
                    sCampoValidacion = "SELECT COUNT(*) AS CAMPO_VAL FROM tblCatArticulos WHERE (COD1_ART='" + sCodigoPpalArticulo + "') AND (COD_TIPO=1);";
                    break;
                case PSValidacionDeArticulo.EsServicio:
                    sCampoValidacion = "SELECT COUNT(*) AS CAMPO_VAL FROM tblCatArticulos WHERE (COD1_ART='" + sCodigoPpalArticulo + "') AND (ES_SERVICIO<>0);";
                    break;
                case PSValidacionDeArticulo.EsTiempoAire:
                    sCampoValidacion = "SELECT COUNT(*) AS CAMPO_VAL FROM tblMontosTA WHERE CLAVE_TA='" + sCodigoPpalArticulo + "';";
                    break;
                case PSValidacionDeArticulo.EsPaquete:
                    sCampoValidacion = "SELECT COUNT(*) AS CAMPO_VAL FROM tblCatArticulos WHERE (COD1_ART='" + sCodigoPpalArticulo + "') AND (ART_PAQ<>0);";
                    break;
                case PSValidacionDeArticulo.EstaEnPaquete:
                    sCampoValidacion = "SELECT COUNT(*) AS CAMPO_VAL FROM tblRenPaquetes WHERE COD1_ART='" + sCodigoPpalArticulo + "';";
                    break;
                case PSValidacionDeArticulo.EsPaqueteDependiente:
                    sCampoValidacion = "SELECT COUNT(*) AS CAMPO_VAL FROM tblEncPaquetes WHERE (COD1_PAQ='" + sCodigoPpalArticulo + "') AND (ES_DEPEND=1);";
                    break;
                case PSValidacionDeArticulo.EsPaquetePromocion:
                    sCampoValidacion = "SELECT COUNT(*) AS CAMPO_VAL FROM tblEncPaquetes WHERE (COD1_PAQ='" + sCodigoPpalArticulo + "') AND (ES_DEPEND=2);";
                    break;
                case PSValidacionDeArticulo.EstaEnPaqueteDependiente:
                    sCampoValidacion = "SELECT COUNT(*) AS CAMPO_VAL FROM tblEncPaquetes INNER JOIN tblRenPaquetes ON tblEncPaquetes.COD1_PAQ=tblRenPaquetes.COD1_PAQ WHERE (COD1_ART='" + sCodigoPpalArticulo + "') AND (ES_DEPEND=1);";
                    break;
                case PSValidacionDeArticulo.EstaEnPaquetePromo:
                    sCampoValidacion = "SELECT COUNT(*) AS CAMPO_VAL FROM tblEncPaquetes INNER JOIN tblRenPaquetes ON tblEncPaquetes.COD1_PAQ=tblRenPaquetes.COD1_PAQ WHERE (COD1_ART='" + sCodigoPpalArticulo + "') AND (ES_DEPEND=2);";
                    break;
                case PSValidacionDeArticulo.EsRecetaBase:
                    sCampoValidacion = "SELECT COUNT(*) AS CAMPO_VAL FROM tblEncPaquetes WHERE (COD1_PAQ='" + sCodigoPpalArticulo + "') AND (REC_BASE<>0);";
                    break;
                case PSValidacionDeArticulo.EsRecetaModificable:
                    sCampoValidacion = "SELECT COUNT(*) AS CAMPO_VAL FROM tblEncPaquetes WHERE (COD1_PAQ='" + sCodigoPpalArticulo + "') AND (REC_MODIF<>0);";
                    break;
                case PSValidacionDeArticulo.EsSegmentable:
                    sCampoValidacion = "SELECT COUNT(*) AS CAMPO_VAL FROM tblCatArticulos WHERE (COD1_ART='" + sCodigoPpalArticulo + "') AND (COD_TIPO=2);";
                    break;
                case PSValidacionDeArticulo.EsSegmento:
                    sCampoValidacion = "SELECT COUNT(*) AS CAMPO_VAL FROM tblCatArticulos WHERE (COD1_ART='" + sCodigoPpalArticulo + "') AND (COD_TIPO=3);";
                    break;
                case PSValidacionDeArticulo.VentaSoloUnidadBase:
                    sCampoValidacion = "SELECT COUNT(*) AS CAMPO_VAL FROM tblCatArticulos WHERE (COD1_ART='" + sCodigoPpalArticulo + "') AND (VTA_SOLOBASE=1);";
                    break;
                case PSValidacionDeArticulo.VentaPermitida:
                    sCampoValidacion = "SELECT COUNT(*) AS CAMPO_VAL FROM tblCatArticulos WHERE (COD1_ART='" + sCodigoPpalArticulo + "') AND (VTA_SOLOBASE<>2);";
                    break;
                case PSValidacionDeArticulo.EsMercancia:
                    sCampoValidacion = "SELECT COUNT(*) AS CAMPO_VAL FROM tblArtTiposAlmacen WHERE (COD1_ART='" + sCodigoPpalArticulo + "') AND (COD_TIP = 1);";
                    break;
                case PSValidacionDeArticulo.EsMercancia_y_Consignacion:
                    sCampoValidacion = "SELECT COUNT(*) AS CAMPO_VAL FROM tblArtTiposAlmacen WHERE (COD1_ART='" + sCodigoPpalArticulo + "') AND (COD_TIP IN(1,4,5,6));";
                    break;
                case PSValidacionDeArticulo.EsSoloMercancia:
                    // EsSoloMercancia is true only when the article has a COD_TIP = 1 row in
                    // tblArtTiposAlmacen and no row with COD_TIP > 1. Counts of 2 and 0 give true,
                    // and 2 and 1 give false; a first count of "0" gives false without running the
                    // second query.
                    sCampoValidacion = bd.stringValor("SELECT COUNT(*) AS CAMPO_VAL FROM tblArtTiposAlmacen WHERE (COD1_ART='" + sCodigoPpalArticulo + "') AND (COD_TIP = 1);");
                    if (sCampoValidacion != "0")
                    {
                        bResultadoDeValidacion = true;
                    }
                    if (bResultadoDeValidacion)
                    {
                        sCampoValidacion = bd.stringValor("SELECT COUNT(*) AS CAMPO_VAL FROM tblArtTiposAlmacen WHERE (COD1_ART='" + sCodigoPpalArticulo + "') AND (COD_TIP>1);");
                    }
                    if (sCampoValidacion != "0")
                    {
                        bResultadoDeValidacion = false;
                    }
                    sCampoValidacion = "";
                    break;
                case PSValidacionDeArticulo.EnAgrupacionLibre:
                    // EnAgrupacionLibre starts true and turns false if any grouping of the article
                    // blocks either changes or price, so an article in no grouping counts as free.
                    bResultadoDeValidacion = true;
                    sCampoValidacion = bd.stringValor("SELECT COUNT(*) AS CAMPO_VAL FROM tblGpoArticulos INNER JOIN tblCatAgrupacionArt ON tblGpoArticulos.COD_AGR=tblCatAgrupacionArt.COD_AGR WHERE (COD1_ART='" + sCodigoPpalArticulo + "') AND ((BLOQ_CAMBIO<>0) OR (BLOQ_PCIO<>0));");
                    if (sCampoValidacion != "0")
                    {
                        bResultadoDeValidacion = false;
                    }
                    sCampoValidacion = "";
                    break;
                case PSValidacionDeArticulo.EnAgrupaBloqueada:
                    sCampoValidacion = "SELECT COUNT(*) AS CAMPO_VAL FROM tblGpoArticulos INNER JOIN tblCatAgrupacionArt ON tblGpoArticulos.COD_AGR=tblCatAgrupacionArt.COD_AGR WHERE (COD1_ART='" + sCodigoPpalArticulo + "') AND ((BLOQ_CAMBIO<>0) AND (BLOQ_PCIO<>0));";
                    break;
                case PSValidacionDeArticulo.EnAgrupaPermCambiaPrecio:
                    // EnAgrupaPermCambiaPrecio is true only when some grouping has BLOQ_PCIO = 0
                    // and none has a non-zero BLOQ_PCIO. With no groupings the first count is "0"
                    // and the result is false.
                    sCampoValidacion = bd.stringValor("SELECT COUNT(*) AS CAMPO_VAL FROM tblGpoArticulos INNER JOIN tblCatAgrupacionArt ON tblGpoArticulos.COD_AGR=tblCatAgrupacionArt.COD_AGR WHERE (COD1_ART='" + sCodigoPpalArticulo + "') AND (BLOQ_PCIO=0);");
                    if (sCampoValidacion != "0")
                    {
                        bResultadoDeValidacion = true;
                    }
                    if (bResultadoDeValidacion)
                    {
                        sCampoValidacion = bd.stringValor("SELECT COUNT(*) AS CAMPO_VAL FROM tblGpoArticulos INNER JOIN tblCatAgrupacionArt ON tblGpoArticulos.COD_AGR=tblCatAgrupacionArt.COD_AGR WHERE (COD1_ART='" + sCodigoPpalArticulo + "') AND (BLOQ_PCIO<>0);");
                    }
                    if (sCampoValidacion != "0")
                    {
                        bResultadoDeValidacion = false;
                    }
                    sCampoValidacion = "";
                    break;
                default:
                    break;
            }
            // Runs the COUNT query left by the switch; any result other than the text "0" counts
            // as true.
            if (sCampoValidacion.Length > 0)
            {
                sCampoValidacion = bd.stringValor(sCampoValidacion);
                if (sCampoValidacion != "0")
                {
                    bResultadoDeValidacion = true;
                }
            }
            return bResultadoDeValidacion;
        }
        
        /// <summary>
        /// Inserts one tblGralAlmacen header whose reference and general folio no existing header
        /// uses, retrying with fresh folios until a free pair is found, and then advances the folio
        /// counters. dFechaMov, dHoraMov and dFechaRegistro are spliced raw and must arrive already
        /// quoted by GenerarFecha. It returns false, with mensajeRegreso set, only after more than
        /// 30 rounds of incremented folios have all collided.
        /// </summary>
        private bool GrabarGeneralAlmacen(bool bSegundaVuelta, string sReferenciaMov, string dFechaMov, string dHoraMov, string sCodAlmMov, string sCodAlmRef, string sCodConceptoMov, string sConceptoGralMov, int iCodMonedaMov, decimal cTipoDeCambioMov, long iNumRenMov, decimal cCantidadTotal, decimal cCostoTotal, EstatusMovimientoAlmacen EstatusMovAlm, string sFolioGeneralMov, string sConceptoMov, string dFechaRegistro, string sReferenciaAdicional, string sFolioTransferencia, string sCodigoUsuario, string sSucursalReferencia, ref string sFolTraspaso, ref string sFolioPrincipal, ref string mensajeRegreso)
        {
            string mensajeFolio = "";
            bool bMovAlmacenValido = false;
            int Regresa = 0;
            int RegresaVueltas = 0;
            DataTable rstLocal = new DataTable();
            do
            {
                // For sale exits (sConceptoMov "NVEN") the caller's sale folio stays as REF_MOV;
                // other concepts draw a new reference folio from GeneraFolio on each pass.
                if (sConceptoMov != "NVEN")
                {
                    sReferenciaMov = GeneraFolio((Regresa > 50), sCodConceptoMov, ref mensajeFolio, 1,false);
                }
                sFolioGeneralMov = RegresaFolioGrl((Regresa > 50), sConceptoGralMov, ref mensajeFolio);
                // While Regresa is 50 or less the counters are only read, so a collision retries
                // the same folios. Once Regresa passes 50 the read also increments, the counter
                // restarts and one round is added to RegresaVueltas.
                if (Regresa > 50)
                {
                    Regresa = 0;
                    RegresaVueltas = RegresaVueltas + 1;
                }
                // After the 31st incremented round the method gives up without inserting anything.
                if (RegresaVueltas > 30)
                {
                    mensajeRegreso = "Revisa consecutivo de folios";
                    return false;
                }
                // The folios are free when neither the REF_MOV nor the FOL_GRL matches an existing
                // header.
                if (bd.datatableBD("SELECT * FROM tblGralAlmacen WHERE REF_MOV='" + EscaparTexto(sReferenciaMov) + "' OR FOL_GRL='" + EscaparTexto(sFolioGeneralMov) + "';").Rows.Count == 0)
                {
                    bMovAlmacenValido = true;
                    // COD_STS takes the numeric value of EstatusMovAlm, while CONTAB and ENVIADO
                    // start at 0.
                    bd.datatableBD("INSERT INTO tblGralAlmacen (REF_MOV,FEC_MOV,COD_ALM,ALM_REF,COD_CON,HORA_MOV,COD_MON,TIP_CAM,NUM_REN,SUM_CAN,COS_TOT,COD_STS,CON_GRL,FOL_GRL,CON_CEP,FEC_REG,REF_ADI,REF_TRA,COD_USU,SUC_REF,CONTAB,ENVIADO,USU_AUT) VALUES ('" +
                    EscaparTexto(sReferenciaMov) + "'," + dFechaMov + ",'" + EscaparTexto(sCodAlmMov) + "','" + EscaparTexto(sCodAlmRef) + "','" + EscaparTexto(sCodConceptoMov) + "'," + dHoraMov + "," + iCodMonedaMov + "," + cTipoDeCambioMov + "," + iNumRenMov + "," + cCantidadTotal + "," + cCostoTotal + "," + (int)EstatusMovAlm + ",'" + EscaparTexto(sConceptoGralMov) + "','" + EscaparTexto(sFolioGeneralMov) + "','" + EscaparTexto(sConceptoMov) + "'," + dFechaRegistro + ",'" + EscaparTexto(sReferenciaAdicional) + "','" + EscaparTexto(sFolioTransferencia) + "','" + EscaparTexto(sCodigoUsuario) + "','" + EscaparTexto(sSucursalReferencia) + "',0,0,'');");
                }
                Regresa = Regresa + 1;
                if (bMovAlmacenValido)
                {
                    // A TALM header hands its reference back through sFolTraspaso. A later RMER
                    // call with bSegundaVuelta links that transfer to itself by writing its own
                    // reference into the transfer's REF_TRA.
                    if (sCodConceptoMov == "TALM")
                    {
                        sFolTraspaso = sReferenciaMov;
                    }
                    else
                    {
                        if (sCodConceptoMov == "RMER" & bSegundaVuelta)
                        {
                            bd.ejecuta("UPDATE tblGralAlmacen SET REF_TRA='" + EscaparTexto(sReferenciaMov) + "' WHERE REF_MOV='" + EscaparTexto(sFolTraspaso) + "' AND COD_CON='TALM';");
                        }
                    }
                    // Only the first pass (bSegundaVuelta false) reports its reference as
                    // sFolioPrincipal.
                    if (!bSegundaVuelta)
                    {
                        sFolioPrincipal = sReferenciaMov;
                    }
                }
            } while (!bMovAlmacenValido);

            // The counters are advanced after the insert so the next movement does not reuse the
            // folios just written; for NVEN only the general concept is advanced.
            if (sConceptoMov != "NVEN")
            {
                GeneraFolio(true, sCodConceptoMov, ref mensajeRegreso, 1,false);
            }
            GeneraFolio(true, sConceptoGralMov, ref mensajeRegreso,1,false);
            return bMovAlmacenValido;
        }

        /// <summary>
        /// Writes a complete sale note. It reserves an unused folio, inserts the tblGralVentas
        /// header and creates a warehouse exit header when any row moves stock. For each row of
        /// ArrayFlxDisplay it then updates stock and cost layers and inserts into tblRenVentas, and
        /// it finally writes the discount, tax and warehouse totals. ArrayFlxDisplay is read by
        /// column position in the layout built by GeneraNotaVenta(xml). Early returns leave FolioNV
        /// unchanged.
        /// </summary>
        public void GeneraNotaVenta(string sCadenaDeConexionPS, int iCodEmpresa, int iTotalEmpresas, bool bFactPorEmp, string sCodigoDelCliente, string dFecha, decimal cTotNve, DataTable ArrayFlxDisplay, int iCodCaja, decimal cSubTotal, decimal cIva, decimal cImpInt, string sUsuReg, string sNota, string sCodSucu, decimal cCarVen, decimal cTotCre, bool bDesCli, string sFolioVR, string sFolioLiquida, DataTable ArrayCapasCaducidad)
        {
            string sFolTraspaso = "";
            string sFolioPrincipal = "";
            string mensaje = "";
            string mensajeRegreso = "";

            //Variables para el ciclo for/foreach
            bool bArtNuevoPaq;
            bool bRestrincionPunto;
            bool bPagoSinImp;
            bool bExiste;
            bool bCostoReposicion;
            bool bPaquetePromocion;
            bool bDescripcionModificada;
            bool bEsProducto;
            bool bManejaCaducidad;
            const byte UNAUNIDAD = 3;
            byte bCredito;
            byte bGravaImpuesto;
            long LongCapasDeCostos = 0;
            long TotCapas;
            int iCodMonedaArt = 0;
            int iTurnoCaja;
            int iCodImp1 = 0;
            int iCodImp2 = 0;
            int iNumeroPartida = 0;
            int iContador;
            int iPlazoCredito = 0;
            int iEstatusDocumento = 7;

            decimal cCanOrigUnidad;
            decimal cPrecioUnitario;
            decimal cPREUNIT;
            decimal cPorcentajeImpuesto1;
            decimal cPorcentajeImpuesto2;
            decimal cImporteImpuesto1 = 0;
            decimal cImporteImpuesto2 = 0;
            decimal cImporteDescuentoAdic;
            decimal cImptoImp;
            decimal cImporteSinDescuento;
            decimal cDescuentoGeneral;
            decimal cEquivalencia;
            decimal cTotalImptoImp = 0;
            decimal cTipoCambioArticulo = 0;
            decimal cPorComision = 0;
            decimal cCostoTotal = 0;
            decimal cTotPesos = 0;
            decimal cCos_Pra = 0;
            decimal cCosVenPaq = 0;
            decimal cCosUndBase = 0;
            decimal cCosPEPS = 0;
            decimal cCantidadSalidaLote = 0;
            decimal cCantidadDeDescuento;
            decimal cCantidadTotalXUnidad;
            decimal cCantidadPorUnidad;
            decimal cCantidadCapa;
            //-------------------------------

            string sFolioNV = "";
            string sFolioGeneralVta;
            string folCveTransSalida = "";
            string sCodigoArt_;
            string sClaveOferta;
            string sCodigoUnidad;
            string sCodigoUnidadPPal = "";
            string sVendedor;
            string sCodAlmMov;
            string sFecHoy;
            string fecReg;
            string sHoraReg;
            string sDescripcion;
            string sCodigoAux;
            string sCodigoUnidadAux;
            string sDependencia;
            string[,] cNumAsProducto;
            DateTime dFechaVencimiento;

            DataTable rstCaract = new DataTable();
            DataTable rstAuxiliarBD = new DataTable();

            bExiste = false;
            bCredito = 0;
            bEsProducto = true;
            // sFecHoy, fecReg and sHoraReg come back already quoted, so they are spliced into
            // every statement below as they are.
            sFecHoy = GenerarFecha(dFecha);
            fecReg = GenerarFecha(DateTime.Now.ToString("yyyyMMdd"));
            sHoraReg = GenerarFecha(DateTime.Now.ToString("HH:mm:ss"));
            // A non-empty sFolioVR fixes the folio: it is used as given, the NVEN document counter
            // is neither read nor advanced, and the method returns if a note with that folio
            // already exists.
            if (sFolioVR.Length > 0)
            {
                sFolioNV = sFolioVR;
            }
            // The client's credit term applies only when part of the note is on credit. With
            // cTotCre 0 the term is forced to 0, so FEC_VENC is today; otherwise CREDITO is 1, and
            // a term of 30 puts FEC_VENC 30 days ahead.
            rstAuxiliarBD = bd.datatableBD("SELECT PLA_CRE FROM tblCatClientes WHERE COD_CLI='" + EscaparTexto(sCodigoDelCliente) + "';");
            if (rstAuxiliarBD.Rows.Count > 0)
            {
                iPlazoCredito = Convert.ToInt32(rstAuxiliarBD.Rows[0]["PLA_CRE"].ToString());
            }
            if (cTotCre == 0)
            {
                iPlazoCredito = 0;
            }
            else
            {
                bCredito = 1;
            }
            // Reads the current NVEN folio without advancing it; the counter moves only after the
            // header insert has succeeded.
            if (sFolioVR.Length == 0)
            {
                sFolioNV = GeneraFolio(false, "NVEN", ref mensaje, iCodEmpresa, bFactPorEmp);
            }
            sFolioGeneralVta = RegresaFolioGrl(false, "NVEN", ref mensaje);
            // Convert.ToInt32 needs a numeric TUR_CAJ for the caja; a null result converts to 0.
            iTurnoCaja = Convert.ToInt32(bd.stringValor("SELECT TUR_CAJ FROM tblCajas WHERE COD_CAJ=" + iCodCaja + ";"));
            // Only the text "1" makes the row loop take costs from COS_REP instead of COS_PRO.
            bCostoReposicion = bd.stringValor("SELECT PV_COSTOREP FROM tblParametrosGenerales;") == "1";
            dFechaVencimiento = DateTime.Now.AddDays(iPlazoCredito);
            sDependencia = DependenciaCliente(sCodigoDelCliente);

            bool MovimientoValido = false;
            iContador = 0;
            // Repeats until a header insert succeeds. When the folio is already in tblGralVentas,
            // the loop re-reads the counters; after 40 such tries it forces an increment, so a
            // counter that points at a used folio eventually moves past it.
            do
            {
                if (bd.stringValor("SELECT REF_DOC FROM tblGralVentas WHERE REF_DOC='" + EscaparTexto(sFolioNV) + "';") == "")
                {
                    // SUB_DOC is cSubTotal minus cImpInt, TOT_PAG is cTotNve minus cTotCre, and
                    // SAL_DOC and IMPORTE_CRED are cTotCre; a total of 500 with 200 on credit
                    // stores 300 paid and 200 due. STS_DOC starts at iEstatusDocumento and DES_CLI
                    // at 0 until the final update.
                    if (bd.ejecuta("INSERT INTO tblGralVentas (REF_DOC,FEC_DOC,CAJA_DOC,CAJA_TUR,COD_CLI,FEC_REG,HORA_REG,SUB_DOC,IVA_DOC,TOT_DOC,TOT_PAG,SAL_DOC,PLA_PAG,STS_DOC,FOL_GRL,COD_USU,NOTA,DES_CLI,CAR1_VEN,FEC_VENC,COD_SUCU,CONTAB,CREDITO,IMPTO_IMPTOT,IMPTO_INT,COD_MESA,IMPORTE_CRED,COD_EMPRESA,FOL_LIQ,TOTAL_TIP,ENVIADO,DP_DESTINO,DP_ENTREGA,FACTWEB_STS,FACTWEB_CVE) VALUES ('" +
                    EscaparTexto(sFolioNV) + "'," + sFecHoy + "," + iCodCaja + "," + iTurnoCaja
                    + ",'" + EscaparTexto(sCodigoDelCliente) + "'," + fecReg + "," + sHoraReg + ","
                    + (cSubTotal - cImpInt) + "," + cIva + "," + cTotNve + "," + (cTotNve - cTotCre) + "," + cTotCre + "," + iPlazoCredito + "," + iEstatusDocumento + ",'" + EscaparTexto(sFolioGeneralVta) + "','"
                    + EscaparTexto(sUsuReg) + "','" + EscaparTexto(sNota) + "',0," + cCarVen + "," + (GenerarFecha(dFechaVencimiento.ToString("yyyyMMdd"))) + ",'" + EscaparTexto(sCodSucu) + "',0,"
                    + bCredito + ",0," + cImpInt + ",''," + cTotCre + "," + iCodEmpresa + ",'" + EscaparTexto(sFolioLiquida) + "',0,0,'" + EscaparTexto(sDependencia) + "',0,0,'');"))
                    {
                        MovimientoValido = true;
                    }
                    else
                    {
                        // A failed insert ends the method with nothing else written.
                        mensaje = "No se pudo grabar la nota de venta " + sFolioNV;
                        return;
                    }
                    // FolioNV is set only here, on a successful insert, and that is the value
                    // GeneraNotaVenta(xml) returns.
                    FolioNV = sFolioNV;
                }
                else if (sFolioVR.Length > 0)
                {
                    // A caller-supplied folio that already exists aborts the method before any
                    // write.
                    mensaje = "El folio " + sFolioVR + " ya existe";
                    return;
                }
                else if (iContador >= 40 && !MovimientoValido)
                {
                    // Forced increment after 40 collisions. The counter restarts, so another 40
                    // re-reads follow if the new folio is taken too.
                    if (sFolioVR.Length == 0)
                    {
                        sFolioNV = GeneraFolio(true, "NVEN", ref mensaje, iCodEmpresa, bFactPorEmp);
                    }
                    sFolioGeneralVta = RegresaFolioGrl(true, "NVEN", ref mensaje);
                    iContador = 0;
                }
                else
                {
                    // Plain retry: the counters are read again without advancing, so the folio
                    // only changes if the stored counter has moved in the meantime.
                    if (sFolioVR.Length == 0)
                    {
                        sFolioNV = GeneraFolio(false, "NVEN", ref mensaje, iCodEmpresa, bFactPorEmp);
                    }
                    sFolioGeneralVta = RegresaFolioGrl(false, "NVEN", ref mensaje);
                }
                iContador++;
            } while (!MovimientoValido);

            sFolioNotaVenta = sFolioNV;
            // Advances the NVEN document counter past the folio just used when it was drawn here;
            // the general NVEN counter is advanced in either case.
            if (sFolioVR.Length == 0)
            {
                GeneraFolio(true, "NVEN", ref mensaje, iCodEmpresa, bFactPorEmp);
            }
            RegresaFolioGrl(true, "NVEN", ref mensaje);

            #region Base de datos
            //Verificar si hay renglones que afectan almacen
            bArtNuevoPaq = bHayRen(ArrayFlxDisplay);

            //Crear folio de salida
            if (bArtNuevoPaq)
            {
                // bHayRen, called just above, decides whether any row moves stock. Only then is a
                // SALM general folio read and a warehouse header written, with the sale folio as
                // REF_MOV and NUM_REN provisionally set to the row count plus one.
                folCveTransSalida = RegresaFolioGrl(false, "SALM", ref mensaje);

                //Cabecera de salidas
                if (!GrabarGeneralAlmacen(false, sFolioNV, sFecHoy, sHoraReg, "", "", "SALM", "SALM", 1, 1, (ArrayFlxDisplay.Rows.Count + 1), 0, 0, EstatusMovimientoAlmacen.APLICADO, folCveTransSalida, "NVEN", fecReg, "", "", sUsuReg, "", ref sFolTraspaso, ref sFolioPrincipal, ref mensajeRegreso))
                {
                    // If the warehouse header cannot be written, the sale header is deleted, and
                    // processing still continues with the rows below.
                    bd.ejecuta("DELETE FROM tblGralVentas WHERE REF_DOC='" + EscaparTexto(sFolioNV) + "';");
                }
                // NUM_MOV of the header found by this general folio becomes the NUM_MOV of the
                // tblRenAlmacen rows written below; with no match it stays 0.
                string sNumMov = bd.stringValor("SELECT NUM_MOV FROM tblGralAlmacen WHERE FOL_GRL='" + EscaparTexto(folCveTransSalida) + "';");
                if (sNumMov.Length > 0)
                {
                    LongCapasDeCostos = Convert.ToInt32(sNumMov);
                }
            }
            #endregion

            //creacion de renglones de salida
            sCodigoAux = "";
            sCodigoUnidadAux = "";
            cCantidadTotalXUnidad = 0;
            cCantidadPorUnidad = 0;
            // Layer array filled by SalidaPromedioLote. It starts as a 1×1 placeholder and is
            // replaced by an n×4 array (quantity, lot, expiry, partida) on each lot exit.
            cNumAsProducto = new string[1, 1];
            bManejaCaducidad = false;
            TotCapas = 0;
            cCantidadCapa = 0;
            
            // Each row is one partida; iNumeroPartida counts from 0 and is stored as NUM_REN =
            // partida + 1.
            foreach (DataRow drLocal in ArrayFlxDisplay.Rows)
            {
                string PedCosto = "";
                string sAduana_ = "";
                string iFecha_ = "";
                string lote = "";
                string caducidad_ = "18000101";
                // NUM_PEDIMENTO (position 24) must be numeric. A value above 0 turns on pedimento
                // capture, with aduana and date from positions 25 and 26, and lot capture, with
                // LOTE and CADUCIDAD from positions 27 and 28.
                if (Convert.ToInt32(drLocal[24].ToString()) > 0)
                {
                    PedCosto = drLocal[24].ToString();
                    sAduana_ = drLocal[25].ToString();
                    iFecha_ = drLocal[26].ToString();
                    iFecha_ = GenerarFecha(iFecha_);
                }
                if (Convert.ToInt32(drLocal[24].ToString()) > 0)
                {
                    lote = drLocal[27].ToString();
                    caducidad_ = drLocal[28].ToString();
                }
                // PAGO_SIN_IMPUESTO (position 29) equal to "1" zeroes the tax codes written to the
                // row; an empty value means false.
                if (drLocal[29].ToString().Length > 0)
                {
                    bPagoSinImp = drLocal[29].ToString() == "1";
                }
                else
                {
                    bPagoSinImp = false;
                }
                // Position 31 is PEDIMENTO_COSTO in the table built by GeneraNotaVenta(xml); the
                // value "1" selects the lot-return exit path further down.
                if (drLocal[31].ToString().Length > 0)
                {
                    bRestrincionPunto = drLocal[31].ToString() == "1";
                }
                else
                {
                    bRestrincionPunto = false;
                }
                // Positions used: 0 quantity, 1 unit, 2 sale price, 3 and 4 tax rates, 5 seller, 6
                // warehouse, 9 code, 10 description, 11 additional discount, 12 IMPTO_IMP amount,
                // 13 gravable flag, 17 offer code.
                cCanOrigUnidad = Convert.ToDecimal(drLocal[0].ToString());
                sCodigoArt_ = drLocal[9].ToString();
                bDescripcionModificada = drLocal[30].ToString() == "1";
                sDescripcion = drLocal[10].ToString();
                cPREUNIT = Convert.ToDecimal(drLocal[2].ToString());
                sCodigoUnidad = drLocal[1].ToString();
                cPorcentajeImpuesto1 = Convert.ToDecimal(drLocal[3].ToString());
                cPorcentajeImpuesto2 = Convert.ToDecimal(drLocal[4].ToString());
                sVendedor = drLocal[5].ToString();
                sCodAlmMov = drLocal[6].ToString();
                // The per-row discount at position 7 counts only when bDesCli is true.
                if (bDesCli)
                {
                    cCantidadDeDescuento = Convert.ToDecimal(drLocal[7].ToString());
                }
                else
                {
                    cCantidadDeDescuento = 0;
                }
                cImporteDescuentoAdic = Convert.ToDecimal(drLocal[11].ToString());
                cImptoImp = Convert.ToDecimal(drLocal[12].ToString());
                sClaveOferta = drLocal[17].ToString();
                // Convert.ToByte needs a number from 0 to 255; an empty value throws
                // FormatException.
                bGravaImpuesto = Convert.ToByte(drLocal[13].ToString());
                // Accumulates quantity times IMPTO_IMP for IMPTO_IMPTOT; 4 units at 1.50 add 6.
                cTotalImptoImp += cCanOrigUnidad * cImptoImp;
                // Costs, equivalence and price are reset for each row. Tax codes, currency,
                // exchange rate, the caducidad flag and the base unit code are not reset, so a row
                // whose characteristics lookup finds nothing reuses the previous row's values.
                cCos_Pra = 0;
                cEquivalencia = 1;
                cPrecioUnitario = 0;
                cCosUndBase = 0;
                cCosPEPS = 0;
                bEsProducto = true;
                bPaquetePromocion = false;
                // A promotion package is handled as a whole by MovPaquetesPromocion further down;
                // here it only makes the package itself the aux code.
                if (ValidarArticulo(sCodigoArt_, PSValidacionDeArticulo.EsPaquetePromocion))
                {
                    sCodigoAux = sCodigoArt_;
                    cCantidadPorUnidad = 1;
                    cCantidadTotalXUnidad = cCanOrigUnidad;
                    sCodigoUnidadAux = sCodigoUnidad;
                    bPaquetePromocion = true;
                }
                // For a dependent package the stock movement goes to its component. Each component
                // row overwrites the aux code, the per-unit quantity and the unit, so after the
                // loop the last row returned is in effect. With CAN_ART 3 and 2 packages sold,
                // cCantidadTotalXUnidad is 6.
                if (ValidarArticulo(sCodigoArt_, PSValidacionDeArticulo.EsPaqueteDependiente))
                {
                    foreach (DataRow drRenPaquete in bd.datatableBD("SELECT COD1_ART,CAN_ART,COD_UND FROM tblRenPaquetes WHERE COD1_PAQ='" + EscaparTexto(sCodigoArt_) + "';").Rows)
                    {
                        sCodigoAux = drRenPaquete["COD1_ART"].ToString();
                        cCantidadPorUnidad = Convert.ToDecimal(drRenPaquete["CAN_ART"].ToString());
                        cCantidadTotalXUnidad = Convert.ToDecimal(drRenPaquete["CAN_ART"].ToString()) * cCanOrigUnidad;
                        sCodigoUnidadAux = drRenPaquete["COD_UND"].ToString();
                    }
                }
                else if (ValidarArticulo(sCodigoArt_, PSValidacionDeArticulo.EsSegmento))
                {
                    // A segment moves the stock of the article it belongs to, found with
                    // SegmentableDelArticulo; an empty result is used as the aux code as it is.
                    sCodigoAux = SegmentableDelArticulo(sCodigoArt_);
                    cCantidadPorUnidad = 1;
                    cCantidadTotalXUnidad = cCanOrigUnidad;
                    sCodigoUnidadAux = sCodigoUnidad;
                }
                else
                {
                    sCodigoAux = sCodigoArt_;
                    cCantidadPorUnidad = 1;
                    cCantidadTotalXUnidad = cCanOrigUnidad;
                    sCodigoUnidadAux = sCodigoUnidad;
                }

                // Characteristics come from the aux code in the aux unit. The joins bring TIP_CAM
                // from the article's currency, and EQV_UND, PRE_UND and the costs from the unit
                // row.
                rstCaract = bd.datatableBD("SELECT COD_IMP,IMP2_ART,COS_PRO,COS_REP,EQV_UND,PRE_UND,TIP_CAM,ES_SERVICIO,tblMonedas.COD_MON,ART_CAD FROM (tblCatArticulos INNER JOIN tblMonedas ON tblCatArticulos.COD_MON=tblMonedas.COD_MON) INNER JOIN tblUndCosPreArt ON tblCatArticulos.COD1_ART=tblUndCosPreArt.COD1_ART WHERE (tblCatArticulos.COD1_ART='" + EscaparTexto(sCodigoAux) + "' AND tblUndCosPreArt.COD_UND='" + EscaparTexto(sCodigoUnidadAux) + "');");
                if (rstCaract.Rows.Count > 0)
                {
                    if (bPagoSinImp == false)
                    {
                        iCodImp1 = Convert.ToInt32(rstCaract.Rows[0]["COD_IMP"].ToString());
                        iCodImp2 = Convert.ToInt32(rstCaract.Rows[0]["IMP2_ART"].ToString());
                    }
                    else
                    {
                        iCodImp1 = 0;
                        iCodImp2 = 0;
                    }
                    iCodMonedaArt = Convert.ToInt32(rstCaract.Rows[0]["COD_MON"].ToString());
                    cTipoCambioArticulo = Convert.ToDecimal(rstCaract.Rows[0]["TIP_CAM"].ToString());
                    bEsProducto = rstCaract.Rows[0]["ES_SERVICIO"].ToString() == "0";
                    // Only ART_CAD "1" turns on lot and expiry handling; an empty or any other
                    // value turns it off.
                    bManejaCaducidad = rstCaract.Rows[0]["ART_CAD"].ToString().Length > 0 ? rstCaract.Rows[0]["ART_CAD"].ToString() == "1" : false;
                    cCos_Pra = Convert.ToDecimal(rstCaract.Rows[0]["COS_PRO"].ToString());
                    if (bCostoReposicion)
                    {
                        cCos_Pra = Convert.ToDecimal(rstCaract.Rows[0]["COS_REP"].ToString());
                    }
                    // cEquivalencia converts the aux unit into base units; a box of 12 gives 12.
                    cEquivalencia = Convert.ToDecimal(rstCaract.Rows[0]["EQV_UND"].ToString());
                }
                // For caducidad articles, the base-unit code and cost come from the EQV_UND = 1
                // row of the sold code, using COS_REP when replacement cost is on.
                if (bManejaCaducidad)
                {
                    rstCaract = bd.datatableBD("SELECT COD_UND,COS_PRO,COS_REP FROM tblUndCosPreArt WHERE COD1_ART='" + EscaparTexto(sCodigoArt_) + "' AND EQV_UND=1;");
                    if (rstCaract.Rows.Count > 0)
                    {
                        sCodigoUnidadPPal = rstCaract.Rows[0]["COD_UND"].ToString();
                        cCosUndBase = Convert.ToDecimal(rstCaract.Rows[0]["COS_PRO"].ToString());
                        if (bCostoReposicion)
                        {
                            cCosUndBase = Convert.ToDecimal(rstCaract.Rows[0]["COS_REP"].ToString());
                        }
                    }
                }
                // cPrecioUnitario is the catalog price of the sold code in the sold unit. It is
                // stored as PCIO_UNI and used to derive the discount, and it stays 0 when no row
                // matches.
                rstCaract = bd.datatableBD("SELECT PRE_UND FROM tblUndCosPreArt WHERE COD1_ART='" + EscaparTexto(sCodigoArt_) + "' AND COD_UND='" + EscaparTexto(sCodigoUnidad) + "';");
                if (rstCaract.Rows.Count > 0)
                {
                    cPrecioUnitario = Convert.ToDecimal(rstCaract.Rows[0]["PRE_UND"].ToString());
                }
                // An exchange rate of 0 would zero every cost computed below, so it is treated as
                // 1.
                if (cTipoCambioArticulo == 0)
                {
                    cTipoCambioArticulo = 1;
                }
                // Quantity and cost totals for the exit header. Caducidad: 2 boxes of 12 at base
                // cost 3.50 and rate 1 add 24 to cTotPesos and 84 to cCostoTotal. Otherwise 2
                // units at unit cost 40 add 2 and 80.
                if (bManejaCaducidad)
                {
                    cTotPesos = cTotPesos + cCantidadTotalXUnidad * cEquivalencia;
                    cCostoTotal += cCosUndBase * cTipoCambioArticulo * (cCantidadTotalXUnidad * cEquivalencia);
                }
                else
                {
                    cTotPesos = cTotPesos + cCantidadTotalXUnidad;
                    cCostoTotal += cCos_Pra * cTipoCambioArticulo * cCantidadTotalXUnidad;
                }
                // FEC_VEN is stamped on the sold code and also on the component or parent code
                // when stock moves through that other code.
                ActualizarFechaDeUltimaVenta(sCodigoArt_, sFecHoy);
                if (sCodigoAux != sCodigoArt_)
                {
                    ActualizarFechaDeUltimaVenta(sCodigoAux, sFecHoy);
                }
                // Promotion packages write their component exits through MovPaquetesPromocion,
                // which returns in cCos_Pra the cost later stored as COS_VEN. COS_PEPS is 0 for
                // them, and the tax and commission block below is skipped, so those values carry
                // over from the previous row.
                if (bPaquetePromocion)
                {
                    MovPaquetesPromocion(sFolioNV, folCveTransSalida, sUsuReg, sCodAlmMov, UNAUNIDAD, sCodigoAux, cCantidadTotalXUnidad, ref cCos_Pra, ref cCosVenPaq, ref sFecHoy);
                    cCosPEPS = 0;
                }
                else
                {
                    if (bEsProducto)
                    {
                        // Stock drops in base units: 2 boxes of 12 subtract 24 from EXI_ACT and
                        // from the warehouse's EXI_ALM.
                        ActualizarExistencia(-(cCantidadTotalXUnidad * cEquivalencia), sCodigoAux, sCodAlmMov);
                        if (!bManejaCaducidad)
                        {
                            // Lot-return path: the exit row is written in sCodigoUnidadPPal with
                            // equivalence 1, and AplicarSalidasLotesDevueltos consumes matching
                            // layers from ArrayCapasCaducidad. cCosUndBase is 0 on this path, and
                            // sCodigoUnidadPPal holds whatever an earlier caducidad row set.
                            if (bRestrincionPunto)
                            {
                                GrabarRenglonAlmacen(LongCapasDeCostos, sFolioNV, sCodAlmMov, "", sCodigoAux, cCantidadTotalXUnidad * cEquivalencia, sCodigoUnidadPPal, cCosUndBase * cTipoCambioArticulo, sUsuReg, folCveTransSalida, 1, "", cTipoCambioArticulo, lote, GenerarFecha(caducidad_));
                                AplicarSalidasLotesDevueltos(ArrayCapasCaducidad, sFolioNV, DateTime.Now.ToString("yyyyMMdd"), sCodAlmMov, sCodigoAux, lote, sCadenaDeConexionPS, cCantidadTotalXUnidad * cEquivalencia, PedCosto);
                            }
                            else
                            {
                                // Regular path: the exit row is written in the aux unit with its
                                // equivalence, and an open SALM cost layer is added whose
                                // existence equals the quantity in base units. SalidaPromedioNET
                                // then covers that layer from the oldest EALM entry layers and
                                // adds their cost to cCosPEPS.
                                GrabarRenglonAlmacen(LongCapasDeCostos, sFolioNV, sCodAlmMov, "", sCodigoAux, cCantidadTotalXUnidad, sCodigoUnidadAux, cCos_Pra * cTipoCambioArticulo, sUsuReg, folCveTransSalida, cEquivalencia, "", cTipoCambioArticulo, "", GenerarFecha("18000101"));
                                GrabarCapaDeCostos(sFolioNV, sFecHoy, "SALM", sCodigoAux, cCantidadTotalXUnidad * cEquivalencia, sCodigoUnidadAux, cEquivalencia, cCos_Pra, iCodMonedaArt, cTipoCambioArticulo, sCodAlmMov, 0, cCantidadTotalXUnidad * cEquivalencia, "", GenerarFecha("1800/01/01"), "");
                                SalidaPromedioNET(sCodAlmMov, sFolioNV, ref cCosPEPS, sCodigoAux);
                            }
                        }
                        else if (!bExiste)
                        {
                            // bExiste is set to false before the loop and never changed, so every
                            // caducidad product takes this branch. SalidaPromedioLote consumes
                            // entry layers by earliest expiry and lists the pieces in
                            // cNumAsProducto, tagged with this partida.
                            TotCapas = 0;
                            SalidaPromedioLote(sCodAlmMov, sFolioNV, sCodigoAux, cCantidadTotalXUnidad * cEquivalencia, ref cCosPEPS, ref cNumAsProducto, ref TotCapas, iNumeroPartida);
                            cCantidadSalidaLote = 0;
                            if (TotCapas > 0)
                            {
                                // One tblRenAlmacen row per consumed layer, carrying that layer's
                                // lot and expiry; layers of 6 and 3 give rows of 6 and 3.
                                for (int i = 0; i < cNumAsProducto.GetLength(0); i++)
                                {
                                    if (cNumAsProducto[i, 3] == iNumeroPartida.ToString())
                                    {
                                        cCantidadCapa = Convert.ToDecimal(cNumAsProducto[i, 0]);
                                        cCantidadSalidaLote += cCantidadCapa;
                                        lote = cNumAsProducto[i, 1];
                                        caducidad_ = cNumAsProducto[i, 2];
                                        GrabarRenglonAlmacen(LongCapasDeCostos, sFolioNV, sCodAlmMov, "", sCodigoAux, cCantidadCapa, sCodigoUnidadPPal, cCosUndBase * cTipoCambioArticulo, sUsuReg, folCveTransSalida, 1, "", cTipoCambioArticulo, lote, GenerarFecha(caducidad_));
                                    }
                                }
                            }
                            // Any quantity the layers could not cover is written as an "S/L" layer
                            // and row dated today; needing 10 after consuming 9 leaves 1.
                            if (cCantidadSalidaLote < cCantidadTotalXUnidad * cEquivalencia)
                            {
                                GrabarCapaDeCostos(sFolioNV, sFecHoy, "SALM", sCodigoAux, cCantidadTotalXUnidad * cEquivalencia - cCantidadSalidaLote, sCodigoUnidadPPal, 1, cCosUndBase, iCodMonedaArt, cTipoCambioArticulo, sCodAlmMov, 0, cCantidadTotalXUnidad * cEquivalencia - cCantidadSalidaLote, "S/L", GenerarFecha(DateTime.Now.ToString("yyyyMMdd")), "");
                                GrabarRenglonAlmacen(LongCapasDeCostos, sFolioNV, sCodAlmMov, "", sCodigoAux, cCantidadTotalXUnidad * cEquivalencia - cCantidadSalidaLote, sCodigoUnidadPPal, cCosUndBase * cTipoCambioArticulo, sUsuReg, folCveTransSalida, 1, "", cTipoCambioArticulo, "S/L", GenerarFecha(DateTime.Now.ToString("yyyyMMdd")));
                            }
                            // Resets lot and expiry before the tblRenVentas insert, so the sale
                            // row of a caducidad article carries an empty lot and the default
                            // expiry.
                            lote = "";
                            caducidad_ = "18000101";
                        }
                    }
                    else
                    {
                        // Services move no stock and carry no PEPS cost.
                        cCosPEPS = 0;
                    }
                    // Taxes apply to the price net of IMPTO_IMP and are rounded to 4 decimals with
                    // Math.Round's default to-even rule. With 2 units at 58, IMPTO_IMP 8 and a 16%
                    // rate, the base is 100 and the first tax is 16.
                    cImporteImpuesto1 = Math.Round(cCanOrigUnidad * (cPREUNIT - cImptoImp) * (cPorcentajeImpuesto1 / 100), 4);
                    if (bGravaImpuesto == 0 || cPorcentajeImpuesto2 == 0)
                    {
                        cImporteImpuesto2 = Math.Round(cCanOrigUnidad * (cPREUNIT - cImptoImp) * (cPorcentajeImpuesto2 / 100), 4);
                    }
                    else
                    {
                        // When the second tax is gravable it also applies to the first tax: 8% on
                        // the example above gives (100 + 16) × 0.08 = 9.28, against 100 × 0.08 = 8
                        // otherwise.
                        cImporteImpuesto2 = Math.Round((cCanOrigUnidad * (cPREUNIT - cImptoImp) + cImporteImpuesto1) * (cPorcentajeImpuesto2 / 100), 4);
                    }
                    // Commission percentage comes from the seller's COM_VEN, and is 0 when the
                    // seller is not found.
                    rstAuxiliarBD = bd.datatableBD("SELECT COM_VEN FROM tblVendedores WHERE COD_VEN='" + EscaparTexto(sVendedor) + "'");
                    if (rstAuxiliarBD.Rows.Count > 0)
                    {
                        cPorComision = Convert.ToDecimal(rstAuxiliarBD.Rows[0]["COM_VEN"].ToString());
                    }
                    else
                    {
                        cPorComision = 0;
                    }
                }
                // With any discount, IMP_SINDESC is the catalog price times quantity, and
                // DCTO_GRAL is the percentage by which the sale price falls below it. Catalog 120,
                // sold 108, quantity 3 gives 100 − 324 × 100 / 360 = 10. A zero catalog price
                // gives 0.
                if (cCantidadDeDescuento > 0 || cImporteDescuentoAdic > 0)
                {
                    cImporteSinDescuento = cPrecioUnitario * cCanOrigUnidad;
                    cDescuentoGeneral = cPrecioUnitario * cCanOrigUnidad;
                    if (cDescuentoGeneral != 0)
                    {
                        cDescuentoGeneral = 100 - cPREUNIT * cCanOrigUnidad * 100 / cDescuentoGeneral;
                    }
                    else
                    {
                        cDescuentoGeneral = 0;
                    }
                    // If only one of the two discounts is non-zero, DCTO_GRAL becomes that
                    // discount (5 and 0 give 5); with both non-zero, the derived percentage stays.
                    if (cCantidadDeDescuento == 0 || cImporteDescuentoAdic == 0)
                    {
                        cDescuentoGeneral = cCantidadDeDescuento + cImporteDescuentoAdic;
                    }
                }
                else
                {
                    // Without discounts, IMP_SINDESC uses the sale price and DCTO_GRAL is 0.
                    cImporteSinDescuento = cPREUNIT * cCanOrigUnidad;
                    cDescuentoGeneral = 0;
                }
                
                // COS_VEN is the unit cost times the per-package quantity, which is 1 except for
                // dependent packages. POR_DES is the row discount and DECTO_ADI the additional
                // one. NUM_REN is partida + 1, the same number used for descriptions and
                // pedimentos.
                bd.ejecuta("INSERT INTO tblRenVentas (REF_DOC,FOL_GRL,COD1_ART,COD_VEN,CAN_ART,COD_UND,CAN_DEV,PCIO_UNI,IMP1_ART,IMP2_ART,PCIO_VEN,COD_ALM,COS_VEN,POR_DES,DECTO_ADI,EQV_UND,COD_MON,IMP1_REG,IMP2_REG,TIP_CAM,COD1_IMP,COD2_IMP,COS_PEPS,IMPTO_IMP,POR_COM,IMP_SINDESC,DCTO_GRAL,NUM_LOT,FEC_CAD,CLAVE_OFR,NUM_REN) VALUES ('" + EscaparTexto(sFolioNV) + "','" + EscaparTexto(sFolioGeneralVta) + "','" + EscaparTexto(sCodigoArt_) + "','" + EscaparTexto(sVendedor) + "'," + cCanOrigUnidad + ",'" + EscaparTexto(sCodigoUnidad) + "',0," + cPrecioUnitario + "," + cPorcentajeImpuesto1 + "," + cPorcentajeImpuesto2 + "," + cPREUNIT + ",'" + EscaparTexto(sCodAlmMov) + "'," + (cCos_Pra * cCantidadPorUnidad) + "," + cCantidadDeDescuento + "," + cImporteDescuentoAdic + "," + cEquivalencia + "," + iCodMonedaArt + "," + Math.Round(cImporteImpuesto1, 4) + "," + Math.Round(cImporteImpuesto2, 4) + "," + cTipoCambioArticulo + "," + iCodImp1 + "," + iCodImp2 + "," + cCosPEPS + "," + cImptoImp + "," + cPorComision + "," + cImporteSinDescuento + "," + cDescuentoGeneral + ",'" + EscaparTexto(lote) + "'," + (GenerarFecha(caducidad_)) + ",'" + EscaparTexto(sClaveOferta) + "'," + (iNumeroPartida + 1) + ");");
                if (bDescripcionModificada)
                {//Descripcion modificada
                    // Custom descriptions go to tblNVDescripciones, keyed by folio, code and
                    // NUM_MOV = partida + 1.
                    bd.ejecuta("INSERT INTO tblNVDescripciones (FOLIO_NV,COD_ART,NUM_MOV,DESC_ART,FOL_DEV,NUMMOV_DEV) VALUES ('" + EscaparTexto(sFolioNV) + "','" + EscaparTexto(sCodigoArt_) + "'," + (iNumeroPartida + 1) + ",'" + EscaparTexto(sDescripcion) + "','',0);");
                }

                // Pedimento rows are written only when NUM_PEDIMENTO was above 0; iFecha_ is
                // already quoted.
                if (PedCosto.Length > 0)
                {
                    bd.ejecuta("INSERT INTO tblPedimentosVtas (FOLIO, TIPO, FECHA, ADUANA, COD1_ART, CANT, PEDIMENTO, NUM_MOV) VALUES ('" + EscaparTexto(sFolioNV) + "','NVEN',"
                        + iFecha_ + ",'" + EscaparTexto(sAduana_) + "','" + EscaparTexto(sCodigoArt_)
                        + "'," + cCanOrigUnidad + ",'" + EscaparTexto(PedCosto) + "'," + (iNumeroPartida + 1) + ");");
                }
                // Advanced after all inserts of the row, so the row, its description and its
                // pedimento share one number.
                iNumeroPartida++;
            } //end for each

            //---------------------------------------------------------------------------------

            #region numero de renglones
            if (bArtNuevoPaq)
            {
                // Replaces the provisional NUM_REN with the actual count of tblRenAlmacen rows
                // whose REF_MOV is the sale folio, including the extra rows written per lot layer
                // and per package component.
                rstAuxiliarBD = bd.datatableBD("SELECT COUNT(REF_MOV) AS NUM_REN FROM tblRenAlmacen WHERE REF_MOV = '" + EscaparTexto(sFolioNV) + "';");
                if (rstAuxiliarBD.Rows.Count > 0)
                {
                    bd.ejecuta("UPDATE tblGralAlmacen SET NUM_REN=" + rstAuxiliarBD.Rows[0]["NUM_REN"].ToString() + " WHERE REF_MOV='" + EscaparTexto(sFolioNV) + "';");
                }
            }
            #endregion

            #region Calculo final
            decimal cImp1_Final = 0;
            decimal cImp2_Final = 0;
            decimal cImp1Reg_Final = 0;
            decimal cImp2Reg_Final = 0;
            decimal cTotalVta_Final = 0;
            // DES_CLI is recomputed from the stored rows as qty × price × rate × POR_DES/100 plus
            // qty × (price × rate − that per-unit discount) × DECTO_ADI/100. Price 100, rate 1,
            // POR_DES 10, DECTO_ADI 5, qty 2: 2 × 10 + 2 × 4.5 = 29.
            rstAuxiliarBD = bd.datatableBD("SELECT CAN_ART,PCIO_UNI,TIP_CAM,POR_DES,DECTO_ADI FROM tblRenVentas WHERE tblRenVentas.REF_DOC='" + EscaparTexto(sFolioNV) + "';");
            foreach (DataRow drLocal in rstAuxiliarBD.Rows)
            {
                cImp1_Final = Convert.ToDecimal(drLocal["PCIO_UNI"].ToString()) * Convert.ToDecimal(drLocal["TIP_CAM"].ToString()) * (Convert.ToDecimal(drLocal["POR_DES"].ToString()) / 100);
                cImp2_Final = Convert.ToDecimal(drLocal["CAN_ART"].ToString()) * cImp1_Final;
                cImp1Reg_Final = (Convert.ToDecimal(drLocal["PCIO_UNI"].ToString()) * Convert.ToDecimal(drLocal["TIP_CAM"].ToString()) - cImp1_Final) * (Convert.ToDecimal(drLocal["DECTO_ADI"].ToString()) / 100);
                cImp2Reg_Final = Convert.ToDecimal(drLocal["CAN_ART"].ToString()) * cImp1Reg_Final;
                cTotalVta_Final += cImp2_Final + cImp2Reg_Final;
            }
            // IMPTO_IMPTOT receives the IMPTO_IMP total accumulated in the row loop.
            bd.ejecuta("UPDATE tblGralVentas SET DES_CLI=" + cTotalVta_Final + ",IMPTO_IMPTOT=" + cTotalImptoImp + " WHERE REF_DOC='" + EscaparTexto(sFolioNV) + "';");
            // SUM_CAN and COS_TOT of the exit header receive the quantity and cost totals from the
            // row loop.
            bd.ejecuta("UPDATE tblGralAlmacen SET SUM_CAN=" + cTotPesos + ",COS_TOT=" + cCostoTotal + " WHERE FOL_GRL='" + EscaparTexto(folCveTransSalida) + "';");
            #endregion
        }

        /// <summary>
        /// Consumes cCantidadSalida base units from the article's EALM entry layers in the
        /// warehouse, ordered by earliest expiry, then oldest date, then NUM_MOV. Each piece is
        /// added to cCosPEPS at unit cost over equivalence, recorded in tblAdicionalCapas and
        /// appended to sArregloCapas. Exhausted layers are deleted at the end, and any quantity
        /// left when layers run out stays for the caller to cover.
        /// </summary>
        private void SalidaPromedioLote(string CodigoAlmacen, string FolioDeSalida, string sCod1Art, decimal cCantidadSalida, ref decimal cCosPEPS, ref string[,] sArregloCapas, ref long iTotalCapasLote, int iNumeroDePartida)
        {
            long iNumMov = 0;
            int iCapas = 0;
            decimal cExiArt;
            string sRefMov = "";
            string sNumeroLote = "";
            string dFechaCaducidad = "";
            decimal cEqvUnd;
            decimal cCosUnd = 0;
            decimal cCantidadSalidaCapa;
            decimal CosRef;
            string dFechaRef = "";
            //Rutina para una salida en particular, que depende si existe el lote tambien
            DataTable rstLocal = new DataTable();
            DataTable rstConsulta = new DataTable();
            DataTable rstPadreEliminados = new DataTable();
            rstPadreEliminados.Columns.Add("NUM_ES", typeof(long));
            // Only layers with stock above zero are read, so exhausted ones from earlier exits are
            // never revisited.
            foreach (DataRow drLocal in bd.datatableBD("SELECT NUM_MOV,EXI_ART,COS_UNI,REF_MOV,EQV_UND,NUM_LOT,FEC_CAD FROM tblCostos WHERE (COD1_ART='" + EscaparTexto(sCod1Art) + "' AND TIP_MOV='EALM' AND COD_ALM='" + EscaparTexto(CodigoAlmacen) + "' AND EXI_ART>0) ORDER BY FEC_CAD,FEC_MOV,NUM_MOV;").Rows)
            {
                iNumMov = Convert.ToInt64(drLocal["NUM_MOV"].ToString());
                cExiArt = Convert.ToDecimal(drLocal["EXI_ART"].ToString());
                sRefMov = drLocal["REF_MOV"].ToString();
                cEqvUnd = Convert.ToDecimal(drLocal["EQV_UND"].ToString());
                cCosUnd = Convert.ToDecimal(drLocal["COS_UNI"].ToString());
                CosRef = 0;
                CosRef = Convert.ToDecimal(drLocal["COS_UNI"].ToString());
                sNumeroLote = drLocal["NUM_LOT"].ToString();
                // A layer without FEC_CAD reports today's date as its expiry.
                if (drLocal["FEC_CAD"] != DBNull.Value)
                {
                    dFechaCaducidad = drLocal["FEC_CAD"].ToString();
                }
                else
                {
                    dFechaCaducidad = DateTime.Now.ToString("yyyyMMdd");
                }

                // Once the quantity is covered, the remaining layers are read but not touched.
                if (cCantidadSalida > 0)
                {
                    iCapas++;
                    cCantidadSalidaCapa = cCantidadSalida;
                    // Takes the smaller of what is left and the layer's stock; needing 10 from
                    // layers of 6 and 8 takes 6 from the first, then the remaining 4 from the
                    // second.
                    if (cCantidadSalidaCapa >= cExiArt)
                    {
                        cCantidadSalidaCapa = cExiArt;
                        cCantidadSalida = cCantidadSalida - cExiArt;
                        cExiArt = 0;
                    }
                    else
                    {
                        cExiArt = 0;
                        cCantidadSalida = 0;
                    }
                    // Cost per base unit is COS_UNI / EQV_UND; 6 at 12 plus 4 at 15 adds 132.
                    cCosPEPS = cCosPEPS + cCantidadSalidaCapa * (cCosUnd / cEqvUnd);
                    // Grows the array by one row. Array.Copy between two rank-2 arrays with the
                    // same column count copies in row-major order, so the first (iCapas − 1) × 4
                    // elements are the previous rows. Each call rebuilds the array from its first
                    // layer, so rows from an earlier call are dropped.
                    string[,] sCapasAnteriores = sArregloCapas;
                    sArregloCapas = new string[iCapas, 4];
                    Array.Copy(sCapasAnteriores, sArregloCapas, (iCapas - 1) * 4);
                    sArregloCapas[iCapas - 1, 0] = cCantidadSalidaCapa.ToString();
                    sArregloCapas[iCapas - 1, 1] = sNumeroLote;
                    sArregloCapas[iCapas - 1, 2] = dFechaCaducidad;
                    sArregloCapas[iCapas - 1, 3] = iNumeroDePartida.ToString();
                    iTotalCapasLote = iCapas;
                    dFechaRef = DateTime.Now.ToString("yyyyMMdd");
                    // FEC_SAL uses the FEC_MOV of the warehouse header whose REF_MOV is the exit
                    // folio, falling back to today.
                    rstConsulta = bd.datatableBD("SELECT FEC_MOV FROM tblGralAlmacen WHERE(REF_MOV = '" + EscaparTexto(FolioDeSalida) + "');");
                    if (rstConsulta.Rows.Count > 0)
                    {
                        dFechaRef = rstConsulta.Rows[0]["FEC_MOV"].ToString();
                    }
                    // SAL_ART grows and EXI_ART shrinks by the same amount, so their sum on the
                    // layer stays unchanged.
                    bd.ejecuta("UPDATE tblCostos SET SAL_ART=SAL_ART + " + cCantidadSalidaCapa + ",EXI_ART=EXI_ART - " + cCantidadSalidaCapa + " WHERE NUM_MOV=" + iNumMov + ";");
                    bd.ejecuta("INSERT INTO tblAdicionalCapas (NUM_ENT,REF_ENT,CAN_SAL,REF_SAL,COD1_ART,FEC_SAL,COS_REF) VALUES (" +
                        iNumMov + ",'" + EscaparTexto(sRefMov) +
                        "'," + cCantidadSalidaCapa + ",'" + EscaparTexto(FolioDeSalida) +
                        "','" + EscaparTexto(sCod1Art) + "'," + (GenerarFecha(dFechaRef)) +
                        "," + CosRef + ");");


                    // Layers at zero or below are collected here and deleted only after the loop.
                    rstConsulta = bd.datatableBD("SELECT EXI_ART FROM tblCostos WHERE (NUM_MOV=" + iNumMov + ");");
                    if (rstConsulta.Rows.Count > 0)
                    {
                        if (Convert.ToDecimal(rstConsulta.Rows[0]["EXI_ART"].ToString()) <= 0)
                        {
                            rstPadreEliminados.Rows.Add(iNumMov);
                        }
                    }
                }
            }
            foreach (DataRow drLocal in rstPadreEliminados.Rows)
            {
                bd.ejecuta("DELETE FROM tblCostos WHERE (NUM_MOV=" + drLocal["NUM_ES"].ToString() + ");");
            }
        }

        /// <summary>
        /// Consumes cCantidadSalida from caller-supplied layers, not from a query. Rows of
        /// rstCapasDeCostos for the article are taken in COD1_ART, NUM_MOV order and matched by lot
        /// when sNumeroDeLote is non-empty, or else by pedimento. Each consumption is recorded in
        /// tblAdicionalCapas; a partly used layer also gets a tblCostos row with its remainder. The
        /// table needs COD1_ART, NUM_MOV, NUM_LOT, NUM_PEDIM, REF_MOV, EXI_ART and COS_UNI columns.
        /// </summary>
        private void AplicarSalidasLotesDevueltos(DataTable rstCapasDeCostos, string sReferenciaSalida, string dFechaDeSalida, string CodigoAlmacen, string sCod1Art, string sNumeroDeLote, string sCadenaDeConexionPS, decimal cCantidadSalida, string sPedimentoCapa = "")
        {
            string sRefMov = "";
            decimal cCosUnd = 0;
            decimal cCantidadSalidaCapa = 0;
            decimal cCantidadAcumulada = 0;
            DataTable rstAuxiliar = new DataTable();
            cCantidadSalidaCapa = 0;
            cCantidadAcumulada = 0;
            //Procesar capas
            rstCapasDeCostos.DefaultView.Sort = "COD1_ART, NUM_MOV";

            // The sort is set on the table's DefaultView, which the caller shares. Iteration stops
            // once the accumulated quantity reaches the exit quantity.
            foreach (DataRowView drLocal in rstCapasDeCostos.DefaultView)
            {
                if (cCantidadAcumulada >= cCantidadSalida)
                {
                    break;
                }
                // A lot match takes precedence; the pedimento branch sees only rows that fail the
                // lot test.
                if (drLocal["COD1_ART"].ToString() == sCod1Art && drLocal["NUM_LOT"].ToString() == sNumeroDeLote && sNumeroDeLote.Length > 0)
                {
                    sRefMov = drLocal["REF_MOV"].ToString();
                    cCantidadAcumulada = cCantidadAcumulada + Convert.ToDecimal(drLocal["EXI_ART"].ToString());
                    cCosUnd = Convert.ToDecimal(drLocal["COS_UNI"].ToString());
                    // Partial layer: with 5 to cover and layers of 3 and 4, the first is used
                    // whole (total 3). The second brings the total to 7, so 5 − (7 − 4) = 2 of it
                    // is used, and a tblCostos row is inserted with EXI_ART 2 and SAL_ART CAN_ART
                    // − 2.
                    if (cCantidadAcumulada > cCantidadSalida)
                    {
                        cCantidadSalidaCapa = cCantidadSalida - (cCantidadAcumulada - Convert.ToDecimal(drLocal["EXI_ART"].ToString()));
                        bd.ejecuta("INSERT INTO tblAdicionalCapas (NUM_ENT,REF_ENT,CAN_SAL,REF_SAL,COD1_ART,FEC_SAL,COS_REF) VALUES (" +
                            drLocal["NUM_MOV"].ToString() + ",'" + EscaparTexto(sRefMov) +
                            "'," + cCantidadSalidaCapa + ",'" + EscaparTexto(sReferenciaSalida) + "'," +
                            "'" + EscaparTexto(sCod1Art) + "'," + GenerarFecha(dFechaDeSalida) +
                            "," + cCosUnd + ");");
                        rstAuxiliar = bd.datatableBD("SELECT * FROM tblCostos WHERE NUM_MOV=" + drLocal["NUM_MOV"].ToString() + " AND REF_MOV='" + EscaparTexto(drLocal["REF_MOV"].ToString()) + "' AND COD1_ART='" + EscaparTexto(drLocal["COD1_ART"].ToString()) + "'");
                        if (rstAuxiliar.Rows.Count > 0)
                        {
                            // The inserted row copies the matched tblCostos row, including
                            // NUM_MOV, but takes COS_UNI from the caller's table and uses the new
                            // split of SAL_ART and EXI_ART.
                            bd.ejecuta("INSERT INTO tblCostos (REF_MOV,FEC_MOV,COD1_ART,CAN_ART,COS_UNI,SAL_ART,EXI_ART,COD_MON,TIP_CAM,TIP_MOV,COD_ALM,COD_UND,EQV_UND,NUM_LOT,FEC_CAD,NUM_MOV,NUM_PEDIM) VALUES ('" +
                                EscaparTexto(rstAuxiliar.Rows[0]["REF_MOV"].ToString()) + "'," + GenerarFecha(rstAuxiliar.Rows[0]["FEC_MOV"].ToString()) + ",'" + EscaparTexto(rstAuxiliar.Rows[0]["COD1_ART"].ToString()) + "'," + rstAuxiliar.Rows[0]["CAN_ART"].ToString() + "," + cCosUnd +
                                "," + (Convert.ToDecimal(rstAuxiliar.Rows[0]["CAN_ART"].ToString()) - (cCantidadAcumulada - cCantidadSalida)) + "," + (cCantidadAcumulada - cCantidadSalida) +
                                "," + rstAuxiliar.Rows[0]["COD_MON"].ToString() + "," + rstAuxiliar.Rows[0]["TIP_CAM"].ToString() + "," +
                                "'" + EscaparTexto(rstAuxiliar.Rows[0]["TIP_MOV"].ToString()) + "','" + EscaparTexto(rstAuxiliar.Rows[0]["COD_ALM"].ToString()) + "'," +
                                "'" + EscaparTexto(rstAuxiliar.Rows[0]["COD_UND"].ToString()) + "'," + rstAuxiliar.Rows[0]["EQV_UND"].ToString() +
                                ",'" + EscaparTexto(rstAuxiliar.Rows[0]["NUM_LOT"].ToString()) + "'," + GenerarFecha(rstAuxiliar.Rows[0]["FEC_CAD"].ToString()) +
                                "," + rstAuxiliar.Rows[0]["NUM_MOV"].ToString() + ",'" + EscaparTexto(rstAuxiliar.Rows[0]["NUM_PEDIM"].ToString()) + "');");
                        }
                    }
                    else
                    {
                        // Whole layer: its full EXI_ART is recorded, and tblCostos is not changed
                        // on this path; with exactly 5 from layers of 2 and 3, both are taken
                        // whole and the loop stops.
                        cCantidadSalidaCapa = Convert.ToDecimal(drLocal["EXI_ART"].ToString());
                        bd.ejecuta("INSERT INTO tblAdicionalCapas (NUM_ENT,REF_ENT,CAN_SAL,REF_SAL,COD1_ART,FEC_SAL,COS_REF) VALUES (" +
                            drLocal["NUM_MOV"].ToString() + ",'" + EscaparTexto(sRefMov) +
                        "'," + cCantidadSalidaCapa + ",'" + EscaparTexto(sReferenciaSalida) + "'," +
                        "'" + EscaparTexto(sCod1Art) + "'," + GenerarFecha(dFechaDeSalida) +
                        "," + cCosUnd + ");");
                    }
                }
                // para pedimento
                else if (drLocal["COD1_ART"].ToString() == sCod1Art && drLocal["NUM_PEDIM"].ToString() == sPedimentoCapa && sPedimentoCapa.Length > 0)
                {
                    // Mirrors the lot branch, matching NUM_PEDIM against sPedimentoCapa.
                    sRefMov = drLocal["REF_MOV"].ToString();
                    cCantidadAcumulada = cCantidadAcumulada + Convert.ToDecimal(drLocal["EXI_ART"].ToString());
                    cCosUnd = Convert.ToDecimal(drLocal["COS_UNI"].ToString());
                    if (cCantidadAcumulada > cCantidadSalida)
                    {
                        cCantidadSalidaCapa = cCantidadSalida - (cCantidadAcumulada - Convert.ToDecimal(drLocal["EXI_ART"].ToString()));
                        bd.ejecuta("INSERT INTO tblAdicionalCapas (NUM_ENT,REF_ENT,CAN_SAL,REF_SAL,COD1_ART,FEC_SAL,COS_REF) VALUES (" +
                            drLocal["NUM_MOV"].ToString() + ",'" + EscaparTexto(sRefMov) +
                        "'," + cCantidadSalidaCapa + ",'" + EscaparTexto(sReferenciaSalida) + "'," +
                        "'" + EscaparTexto(sCod1Art) + "'," + GenerarFecha(dFechaDeSalida) +
                        "," + cCosUnd + ");");
                        rstAuxiliar = bd.datatableBD("SELECT * FROM tblCostos WHERE NUM_MOV=" + drLocal["NUM_MOV"].ToString() + " AND REF_MOV='" + EscaparTexto(drLocal["REF_MOV"].ToString()) + "' AND COD1_ART='" + EscaparTexto(drLocal["COD1_ART"].ToString()) + "'");
                        if (rstAuxiliar.Rows.Count > 0)
                        {
                            bd.ejecuta("INSERT INTO tblCostos (REF_MOV,FEC_MOV,COD1_ART,CAN_ART,COS_UNI,SAL_ART,EXI_ART,COD_MON,TIP_CAM,TIP_MOV,COD_ALM,COD_UND,EQV_UND,NUM_LOT,FEC_CAD,NUM_MOV,NUM_PEDIM) VALUES ('" +
                                EscaparTexto(rstAuxiliar.Rows[0]["REF_MOV"].ToString()) + "'," + GenerarFecha(rstAuxiliar.Rows[0]["FEC_MOV"].ToString()) + ",'" + EscaparTexto(rstAuxiliar.Rows[0]["COD1_ART"].ToString()) + "'," + rstAuxiliar.Rows[0]["CAN_ART"].ToString() + "," + cCosUnd +
                                "," + (Convert.ToDecimal(rstAuxiliar.Rows[0]["CAN_ART"].ToString()) - (cCantidadAcumulada - cCantidadSalida)) + "," + (cCantidadAcumulada - cCantidadSalida) +
                                "," + rstAuxiliar.Rows[0]["COD_MON"].ToString() + "," + rstAuxiliar.Rows[0]["TIP_CAM"].ToString() + "," +
                                "'" + EscaparTexto(rstAuxiliar.Rows[0]["TIP_MOV"].ToString()) + "','" + EscaparTexto(rstAuxiliar.Rows[0]["COD_ALM"].ToString()) + "'," +
                                "'" + EscaparTexto(rstAuxiliar.Rows[0]["COD_UND"].ToString()) + "'," + rstAuxiliar.Rows[0]["EQV_UND"].ToString() +
                                ",'" + EscaparTexto(rstAuxiliar.Rows[0]["NUM_LOT"].ToString()) + "'," + GenerarFecha(rstAuxiliar.Rows[0]["FEC_CAD"].ToString()) +
                                "," + rstAuxiliar.Rows[0]["NUM_MOV"].ToString() + ",'" + EscaparTexto(rstAuxiliar.Rows[0]["NUM_PEDIM"].ToString()) +
                                "');");
                        }
                    }
                    else
                    {
                        cCantidadSalidaCapa = Convert.ToDecimal(drLocal["EXI_ART"].ToString());
                        bd.ejecuta("INSERT INTO tblAdicionalCapas (NUM_ENT,REF_ENT,CAN_SAL,REF_SAL,COD1_ART,FEC_SAL,COS_REF) VALUES (" +
                            drLocal["NUM_MOV"].ToString() + ",'" + EscaparTexto(sRefMov) +
                        "'," + cCantidadSalidaCapa + ",'" + EscaparTexto(sReferenciaSalida) + "'," +
                        "'" + EscaparTexto(sCod1Art) + "'," + GenerarFecha(dFechaDeSalida) + "," + cCosUnd + ");");
                    }
                }
            }
        }

        /// <summary>
        /// Adds a signed amount in base units to the article's total stock and to its stock in one
        /// warehouse; sale exits pass a negative amount. If the article has no tblExiPorAlmacen row
        /// for that warehouse, only the total changes.
        /// </summary>
        private void ActualizarExistencia(decimal cCantidadAgregadaEnUnidadBase, string sCod1Art, string sCodAlmPrincipal)
        {
            bd.ejecuta("UPDATE tblCatArticulos SET EXI_ACT=EXI_ACT + " +
                cCantidadAgregadaEnUnidadBase + " WHERE COD1_ART='" + EscaparTexto(sCod1Art) + "';");
            bd.ejecuta("UPDATE tblExiPorAlmacen SET EXI_ALM=EXI_ALM + " +
                cCantidadAgregadaEnUnidadBase + " WHERE COD1_ART='" + EscaparTexto(sCod1Art) + "' AND COD_ALM='" +
                EscaparTexto(sCodAlmPrincipal) + "';");
        }

        /// <summary>
        /// Breaks a promotion package into base components with DesglosarPaquetePromo. For each
        /// component with a stock row in the sale warehouse, it lowers stock, writes a warehouse
        /// row and a SALM cost layer, and covers the layer with SalidaPromedioNET. cCosPro returns
        /// the cost of the components that moved stock and cCosVen the cost of all components; the
        /// caller stores cCosPro as COS_VEN.
        /// </summary>
        private void MovPaquetesPromocion(string sFolConVta, string sGrlAlmVta, string sUsuReg, string sAlmacen, byte ManejaBD, string sCodigoPaq, decimal cCantidadPaq, ref decimal cCosPro, ref decimal cCosVen, ref string sFecHoy)
        {
            DataTable rstAuxBD = new DataTable();
            int iCodMonedaOrg = 0;
            long iNumMov = 0;
            string sAlmOrg = "";
            string sCod1Art = "";
            decimal cCantidadOrg;
            decimal cCosOrg;
            decimal cEquivalenciaOrg;
            decimal cTipoCambioOrg;
            string sFechaActual = "";
            string sFolioGeneral = "";
            string sCodUndOrg = "";
            string sMovPaq = "";
            decimal cCosOrgVen = 0;
            DataTable rstDesglosaPaq = new DataTable();

            sFechaActual = DateTime.Now.ToString("yyyyMMdd");
            string sFecHora = DateTime.Now.ToString("hh:mm:ss");
            sMovPaq = sFolConVta;
            sFolioGeneral = sGrlAlmVta;
            // Warehouse rows use the NUM_MOV of the exit header found by its general folio, or 0
            // if none is found.
            rstAuxBD = bd.datatableBD("SELECT NUM_MOV FROM tblGralAlmacen WHERE FOL_GRL='" + EscaparTexto(sFolioGeneral) + "';");
            if (rstAuxBD.Rows.Count > 0)
            {
                iNumMov = Convert.ToInt64(rstAuxBD.Rows[0]["NUM_MOV"].ToString());
            }
            cCosPro = 0;
            cCosVen = 0;
            // Quantities in the breakdown are already in base units, tagged with the base unit
            // code. COD_ALM is empty for components without a stock row in sAlmacen.
            DesglosarPaquetePromo(sCodigoPaq, cCantidadPaq, ref rstDesglosaPaq, sAlmacen);
            foreach (DataRow drPaq in rstDesglosaPaq.Rows)
            {
                sCod1Art = drPaq["COD1_ART"].ToString();
                cCantidadOrg = Convert.ToDecimal(drPaq["CAN_ART"].ToString());
                sCodUndOrg = drPaq["COD_UND"].ToString();
                cCosOrg = Convert.ToDecimal(drPaq["COS_PRO"].ToString());
                sAlmOrg = drPaq["COD_ALM"].ToString();
                iCodMonedaOrg = Convert.ToInt32(drPaq["MON_ART"].ToString());
                cTipoCambioOrg = 1;
                ActualizarFechaDeUltimaVenta(sCod1Art, sFecHoy);
                // The equivalence of the breakdown's unit is normally 1, and it defaults to 1 when
                // no unit row matches.
                rstAuxBD = bd.datatableBD("SELECT EQV_UND,COS_PRO FROM tblUndCosPreArt WHERE (COD1_ART='" + EscaparTexto(sCod1Art) + "' AND COD_UND='" + EscaparTexto(sCodUndOrg) + "');");
                if (rstAuxBD.Rows.Count > 0)
                {
                    cEquivalenciaOrg = Convert.ToDecimal(rstAuxBD.Rows[0]["EQV_UND"].ToString());
                }
                else
                {
                    cEquivalenciaOrg = 1;
                }
                // Currency 1 keeps rate 1; other currencies take TIP_CAM from tblMonedas when a
                // row exists.
                if (iCodMonedaOrg != 1)
                {
                    rstAuxBD = bd.datatableBD("SELECT TIP_CAM FROM tblMonedas WHERE COD_MON=" + iCodMonedaOrg + ";");
                    if (rstAuxBD.Rows.Count > 0)
                    {
                        cTipoCambioOrg = Convert.ToDecimal(rstAuxBD.Rows[0]["TIP_CAM"].ToString());
                    }
                }
                // Components A (2 at cost 10, with a stock row) and B (1 at cost 5, without one)
                // give cCosPro 20 and cCosVen 25.
                if (sAlmOrg.Length > 0)
                {//Conversion
                    bd.ejecuta("UPDATE tblCatArticulos SET EXI_ACT=EXI_ACT-" +
                        cCantidadOrg * cEquivalenciaOrg + " WHERE COD1_ART='" + EscaparTexto(sCod1Art) + "';");
                    bd.ejecuta("UPDATE tblExiPorAlmacen SET EXI_ALM=EXI_ALM-" +
                        cCantidadOrg * cEquivalenciaOrg + " WHERE COD1_ART='" + EscaparTexto(sCod1Art) + "' AND COD_ALM='" + EscaparTexto(sAlmOrg) + "';");

                    GrabarRenglonAlmacen(iNumMov, sMovPaq, sAlmOrg, "", sCod1Art, cCantidadOrg, sCodUndOrg, cCosOrg * cTipoCambioOrg, sUsuReg, sFolioGeneral, cEquivalenciaOrg, "", cTipoCambioOrg, "", GenerarFecha("18000101"));
                    GrabarCapaDeCostos(sMovPaq, GenerarFecha(sFechaActual), "SALM", sCod1Art, cCantidadOrg * cEquivalenciaOrg, sCodUndOrg, cEquivalenciaOrg, cCosOrg, iCodMonedaOrg, cTipoCambioOrg, sAlmOrg, 0, cCantidadOrg * cEquivalenciaOrg, "", GenerarFecha("18000101"), "");
                    cCosPro = cCosPro + Convert.ToDecimal(drPaq["COS_PRO"].ToString()) * cCantidadOrg;
                    SalidaPromedioNET(drPaq["COD_ALM"].ToString(), sMovPaq, ref cCosOrgVen, sCod1Art);
                }
                cCosVen = cCosVen + Convert.ToDecimal(drPaq["COS_PRO"].ToString()) * cCantidadOrg;
            }
        }

        /// <summary>
        /// Covers the open exit layer written under FolioDeSalida for the article, whose EXI_ART
        /// holds the quantity still to cover. Entry layers come from the warehouse's EALM layers in
        /// FEC_MOV, NUM_MOV order. Each step subtracts the same amount from an entry layer and from
        /// the exit layer, logs it in tblAdicionalCapas and adds its cost to cCosPEPS. Layers that
        /// reach zero, including the exit layer, are deleted at the end.
        /// </summary>
        private void SalidaPromedioNET(string CodigoAlmacen, string FolioDeSalida, ref decimal cCosPEPS, string sCod1Art)
        {
            long iNumMov = 0;
            decimal cExiArt = 0;
            string sRefMov = "";
            decimal cEqvUnd = 0;
            decimal cCanPeps;
            decimal cExi;
            decimal cCosUnd = 0;
            decimal cCosRef = 0;
            string dFechaRef = "";
            //Rutina para una salida en particular
            DataTable rstLocal = new DataTable();
            DataTable rstConsulta = new DataTable();
            DataTable rstPadreEliminados = new DataTable();
            rstPadreEliminados.Columns.Add("NUM_ES", typeof(long));
            // The exit layer has type SALM, so it never appears among these entry layers.
            foreach (DataRow drLocal in bd.datatableBD("SELECT NUM_MOV,EXI_ART,COS_UNI,REF_MOV,EQV_UND FROM tblCostos WHERE (COD1_ART='" + EscaparTexto(sCod1Art) + "' AND TIP_MOV='EALM' AND COD_ALM='" + EscaparTexto(CodigoAlmacen) + "' AND EXI_ART>0) ORDER BY FEC_MOV,NUM_MOV;").Rows)
            {
                iNumMov = Convert.ToInt64(drLocal["NUM_MOV"].ToString());
                cExiArt = Convert.ToDecimal(drLocal["EXI_ART"].ToString());
                sRefMov = drLocal["REF_MOV"].ToString();
                cEqvUnd = Convert.ToDecimal(drLocal["EQV_UND"].ToString());
                cCosUnd = Convert.ToDecimal(drLocal["COS_UNI"].ToString());
                cCosRef = 0;
                cCosRef = Convert.ToDecimal(drLocal["COS_UNI"].ToString());

                // Re-reads the exit layer for each entry layer, so it sees EXI_ART already reduced
                // by earlier steps; once that reaches 0, the remaining entry layers are left
                // alone.
                foreach (DataRow drDatas in bd.datatableBD("SELECT NUM_MOV,EXI_ART,COS_UNI,EQV_UND FROM tblCostos WHERE (REF_MOV='" + EscaparTexto(FolioDeSalida) + "' AND COD1_ART='" + EscaparTexto(sCod1Art) + "');").Rows)
                {
                    if (Convert.ToDecimal(drDatas["EXI_ART"].ToString()) > 0)
                    {
                        cExi = Convert.ToDecimal(drDatas["EXI_ART"].ToString());
                        // Takes the smaller of what the exit still needs and the entry layer's
                        // stock. With an exit of 10 and entries of 4 and 8, it takes 4 from the
                        // first (exit left 6), then 6 from the second (entry left 2, exit 0).
                        if (cExi >= cExiArt)
                        {
                            cCanPeps = cExiArt;
                            cExiArt = 0;
                        }
                        else
                        {
                            cCanPeps = cExi;
                            cExiArt = 0;
                        }
                        cCosPEPS = cCosPEPS + cCanPeps * (cCosUnd / cEqvUnd);
                        DateTime fechaServer = DateTime.Now;
                        dFechaRef = fechaServer.ToString("yyyyMMdd");
                        rstConsulta = bd.datatableBD("SELECT FEC_MOV FROM tblGralAlmacen WHERE(REF_MOV = '" + EscaparTexto(FolioDeSalida) + "');");
                        if (rstConsulta.Rows.Count > 0)
                        {
                            dFechaRef = rstConsulta.Rows[0]["FEC_MOV"].ToString();
                        }

                        // The entry layer is reduced first, then the exit layer by the same
                        // amount.
                        bd.ejecuta("UPDATE tblCostos SET SAL_ART=SAL_ART + " +
                        cCanPeps + ",EXI_ART=EXI_ART - " + cCanPeps + " WHERE NUM_MOV=" +
                        iNumMov + ";");
                        bd.ejecuta("INSERT INTO tblAdicionalCapas (NUM_ENT,REF_ENT,CAN_SAL,REF_SAL,COD1_ART,FEC_SAL,COS_REF) VALUES (" +
                        iNumMov + ",'" + EscaparTexto(sRefMov) +
                        "'," + cCanPeps + ",'" + EscaparTexto(FolioDeSalida) +
                        "','" + EscaparTexto(sCod1Art) + "'," + (GenerarFecha(dFechaRef)) +
                        "," + cCosRef + ");");
                        rstConsulta = bd.datatableBD("SELECT EXI_ART FROM tblCostos WHERE (NUM_MOV=" + iNumMov + ");");
                        if (rstConsulta.Rows.Count > 0)
                        {
                            if (Convert.ToDecimal(rstConsulta.Rows[0]["EXI_ART"].ToString()) <= 0)
                            {
                                rstPadreEliminados.Rows.Add(iNumMov);
                            }
                        }

                        // iNumMov switches to the exit layer's NUM_MOV for the second update, and
                        // the outer loop reloads it from the next entry layer.
                        iNumMov = Convert.ToInt64(drDatas["NUM_MOV"].ToString());
                        bd.ejecuta("UPDATE tblCostos SET SAL_ART=SAL_ART + " +
                        cCanPeps + ",EXI_ART=EXI_ART - " + cCanPeps + " WHERE NUM_MOV=" +
                        iNumMov + ";");
                        rstConsulta = bd.datatableBD("SELECT EXI_ART FROM tblCostos WHERE (NUM_MOV=" + iNumMov + ");");
                        if (rstConsulta.Rows.Count > 0)
                        {
                            if (Convert.ToDecimal(rstConsulta.Rows[0]["EXI_ART"].ToString()) <= 0)
                            {
                                rstPadreEliminados.Rows.Add(iNumMov);
                            }
                        }
                    }
                }
            }

            // Deferred deletes of every layer that reached zero or below.
            foreach (DataRow drLocal in rstPadreEliminados.Rows)
            {
                bd.ejecuta("DELETE FROM tblCostos WHERE (NUM_MOV=" + drLocal["NUM_ES"].ToString() + ");");
            }
        }

        /// <summary>
        /// Inserts one tblCostos layer; the two branches differ only in whether NUM_LOT gets the
        /// escaped lot or ''. sFechaMov and dFechaCaducidad are spliced raw, so callers quote them
        /// with GenerarFecha. Sale exits pass cSalidaArticulo 0 and cExistenciaCapa equal to the
        /// quantity, so the layer starts fully open.
        /// </summary>
        private void GrabarCapaDeCostos(string sReferenciaMov, string sFechaMov, string sTipoDeMovimiento, string sCod1Articulo, decimal cCantidadArt, string sCodigoUnidad, decimal cEquivalenciaArt, decimal cCostoUnitario, int iCodMonedaMov, decimal cTipoDeCambioArticulo, string sCodAlmPrincipal, decimal cSalidaArticulo, decimal cExistenciaCapa, string sNumeroDeLote = "", string dFechaCaducidad = "18000101", string sNumeroDePedimento = "")
        {
            if (sNumeroDeLote.Length > 0)
            {
                bd.ejecuta("INSERT INTO tblCostos (REF_MOV,FEC_MOV,COD1_ART,CAN_ART,COD_UND,EQV_UND,COS_UNI,COD_MON,TIP_CAM,COD_ALM,SAL_ART,EXI_ART,TIP_MOV,NUM_LOT,FEC_CAD,NUM_PEDIM) VALUES ('" +
                    EscaparTexto(sReferenciaMov) + "'," + sFechaMov + ",'" + EscaparTexto(sCod1Articulo) +
                    "'," + cCantidadArt + ",'" + EscaparTexto(sCodigoUnidad) + "'," +
                    cEquivalenciaArt + "," + cCostoUnitario + "," + iCodMonedaMov + "," + cTipoDeCambioArticulo +
                    ",'" + EscaparTexto(sCodAlmPrincipal) + "'," + cSalidaArticulo + "," + cExistenciaCapa +
                    ",'" + EscaparTexto(sTipoDeMovimiento) + "','" + EscaparTexto(sNumeroDeLote) + "'," + dFechaCaducidad +
                    ",'" + EscaparTexto(sNumeroDePedimento) + "');");
            }
            else
            {//Sin lote
                bd.ejecuta("INSERT INTO tblCostos (REF_MOV,FEC_MOV,COD1_ART,CAN_ART,COD_UND,EQV_UND,COS_UNI,COD_MON,TIP_CAM,COD_ALM,SAL_ART,EXI_ART,TIP_MOV,NUM_LOT,FEC_CAD,NUM_PEDIM) VALUES ('" +
                    EscaparTexto(sReferenciaMov) + "'," + sFechaMov + ",'" + EscaparTexto(sCod1Articulo) +
                    "'," + cCantidadArt + ",'" + EscaparTexto(sCodigoUnidad) + "'," +
                    cEquivalenciaArt + "," + cCostoUnitario + "," + iCodMonedaMov + "," + cTipoDeCambioArticulo +
                    ",'" + EscaparTexto(sCodAlmPrincipal) + "'," + cSalidaArticulo + "," + cExistenciaCapa +
                    ",'" + EscaparTexto(sTipoDeMovimiento) + "','',"
                    + dFechaCaducidad + ",'" +
                    EscaparTexto(sNumeroDePedimento) + "');");
            }
        }

        /// <summary>
        /// Inserts one tblRenAlmacen row under movement lNumMovimientoAlm. NUM_LOT gets the lot or
        /// '', and dFechaCaducidad is spliced raw, so callers pass a value from GenerarFecha.
        /// </summary>
        private void GrabarRenglonAlmacen(long lNumMovimientoAlm, string sReferenciaMov, string sCodAlmPrincipal, string sCodAlmReferencia, string sCod1Articulo, decimal cCantidadArt, string sCodigoUnidad, decimal cCostoUnitario, string sCodigoUsuario, string sFolioGeneralMov, decimal cEquivalenciaArt, string sSucursalReferencia, decimal cTipoDeCambioArticulo, string sNumeroDeLote = "", string dFechaCaducidad = "")
        {
            if (sNumeroDeLote.Length > 0)
            {
                bd.ejecuta("INSERT INTO tblRenAlmacen (NUM_MOV,REF_MOV,COD_ALM,ALM_REF,COD1_ART,CAN_REN,COD_UND,COS_UNI,COD_USU,FOL_GRL,EQV_UND,SUC_REF,TC_ART,NUM_LOT,FEC_CAD) VALUES (" +
                    lNumMovimientoAlm + ",'" + EscaparTexto(sReferenciaMov) + "','" + EscaparTexto(sCodAlmPrincipal) + "','" + EscaparTexto(sCodAlmReferencia) + "','" + EscaparTexto(sCod1Articulo) + "'," + cCantidadArt +
                    ",'" + EscaparTexto(sCodigoUnidad) + "'," + cCostoUnitario + ",'" + EscaparTexto(sCodigoUsuario) + "','" + EscaparTexto(sFolioGeneralMov) + "'," + cEquivalenciaArt +
                    ",'" + EscaparTexto(sSucursalReferencia) + "'," + cTipoDeCambioArticulo +
                    ",'" + EscaparTexto(sNumeroDeLote) + "'," + dFechaCaducidad + ");");
            }
            else
            {
                bd.ejecuta("INSERT INTO tblRenAlmacen (NUM_MOV,REF_MOV,COD_ALM,ALM_REF,COD1_ART,CAN_REN,COD_UND,COS_UNI,COD_USU,FOL_GRL,EQV_UND,SUC_REF,TC_ART,NUM_LOT,FEC_CAD) VALUES (" +
                    lNumMovimientoAlm + ",'" + EscaparTexto(sReferenciaMov) + "','" + EscaparTexto(sCodAlmPrincipal) + "','" + EscaparTexto(sCodAlmReferencia) + "','" + EscaparTexto(sCod1Articulo) + "'," + cCantidadArt +
                    ",'" + EscaparTexto(sCodigoUnidad) + "'," + cCostoUnitario + ",'" + EscaparTexto(sCodigoUsuario) + "','" + EscaparTexto(sFolioGeneralMov) + "'," + cEquivalenciaArt +
                    ",'" + EscaparTexto(sSucursalReferencia) + "'," + cTipoDeCambioArticulo +
                    ",''," + dFechaCaducidad + ");");
            }
        }

        /// <summary>
        /// Flattens a promotion package into base components. DesglosePromocion fills
        /// rstRenPaquetes with direct components and rstApuntador with sub-packages. The for loop
        /// re-reads Rows.Count on each pass, so sub-packages appended while it runs are expanded
        /// too, level by level, until no pointers remain.
        /// </summary>
        private void DesglosarPaquetePromo(string codPaq, decimal canPaq, ref DataTable rstNuevosRenglones, string sCodAlmBase)
        {
            int iIndexColeccion = 0;

            DataTable rstApuntador = new DataTable();
            rstApuntador.Columns.Add("PRI_PAQ", typeof(string));
            rstApuntador.Columns.Add("CAN_PRI", typeof(decimal));
            rstApuntador.Columns.Add("SUB_PAQ", typeof(string));
            rstApuntador.Columns.Add("CAN_SUB", typeof(decimal));

            DataTable rstRenPaquetes = new DataTable();
            rstRenPaquetes.Columns.Add("COD1_PAQ", typeof(string));
            rstRenPaquetes.Columns.Add("COD1_ART", typeof(string));
            rstRenPaquetes.Columns.Add("CAN_ART", typeof(decimal));
            rstRenPaquetes.Columns.Add("COD_UND", typeof(string));
            rstRenPaquetes.Columns.Add("EQV_UND", typeof(decimal));
            rstRenPaquetes.Columns.Add("COD_ALM", typeof(string));
            rstRenPaquetes.Columns.Add("COS_PRO", typeof(decimal));
            rstRenPaquetes.Columns.Add("MON_ART", typeof(int));
            
            if (DesglosePromocion(codPaq, canPaq, codPaq, ref rstApuntador, ref rstRenPaquetes, sCodAlmBase))
            {
                iIndexColeccion = 0;
                for (int iApuntador = 0; iApuntador < rstApuntador.Rows.Count; iApuntador++)
                {
                    DataRow drDatos = rstApuntador.Rows[iApuntador];
                    codPaq = drDatos["PRI_PAQ"].ToString();
                    // Each sub-package is expanded with its total quantity CAN_SUB, and its
                    // components are tagged with the parent from PRI_PAQ. Package P sold 2
                    // containing 3 of Q gives the pointer (P, 2, Q, 6), and Q's components are
                    // then multiplied by 6.
                    if (DesglosePromocion(codPaq, Convert.ToDecimal(drDatos["CAN_SUB"].ToString()), drDatos["SUB_PAQ"].ToString(), ref rstApuntador, ref rstRenPaquetes, sCodAlmBase))
                    {
                        iIndexColeccion++;
                    }
                    else
                    {
                        iIndexColeccion = rstApuntador.Rows.Count - 1;
                    }
                }
            }
            // The caller gets a copy, independent of the working table.
            rstNuevosRenglones = rstRenPaquetes.Copy();
        }

        /// <summary>
        /// Reads the components of package Codigo with their catalog package flag and unit cost.
        /// Sub-packages become pointer rows in rstApuntador, and plain components are merged into
        /// rstRenPaquetes in base units at base-unit cost. Returns true when at least one component
        /// is itself a package.
        /// </summary>
        private bool DesglosePromocion(string codPaq, decimal CantPri, string Codigo, ref DataTable rstApuntador, ref DataTable rstRenPaquetes, string sCodAlmBase)
        {
            DataTable rstConsulta = new DataTable();
            DataTable rstUndBase = new DataTable();
            bool bEsPadre = false;
            bool bCostoReposicion = false;
            string codUndBase = "";
            decimal cCosPro = 0;
            decimal cCantidad = 0;

            DataTable rst = new DataTable();
            // Any PV_COSTOREP other than "0" switches the costs below to COS_REP.
            rstConsulta = bd.datatableBD("SELECT PV_COSTOREP FROM tblParametrosGenerales;");
            bCostoReposicion = false;
            if (rstConsulta.Rows.Count > 0)
            {
                bCostoReposicion = rstConsulta.Rows[0]["PV_COSTOREP"].ToString() != "0";
            }
            rstConsulta = bd.datatableBD("SELECT COD1_PAQ,tblRenPaquetes.COD1_ART,CAN_ART,tblRenPaquetes.COD_UND,ART_PAQ,EQV_UND,COS_PRO,COS_REP FROM (tblRenPaquetes INNER JOIN tblCatArticulos ON tblRenPaquetes.COD1_ART = tblCatArticulos.COD1_ART) INNER JOIN tblUndCosPreArt ON (tblRenPaquetes.COD_UND= tblUndCosPreArt.COD_UND AND tblRenPaquetes.COD1_ART=tblUndCosPreArt.COD1_ART) WHERE tblRenPaquetes.COD1_PAQ='" + EscaparTexto(Codigo) + "';");
            bEsPadre = false;
            foreach (DataRow drRows in rstConsulta.Rows)
            {
                int Index_;
                if (drRows["ART_PAQ"].ToString() != "0")
                {
                    // Pointer row: parent, quantity of the parent, sub-package, and sub-package
                    // quantity CAN_ART × CantPri.
                    rstApuntador.Rows.Add(drRows["COD1_PAQ"].ToString(), CantPri, drRows["COD1_ART"].ToString(), Convert.ToDecimal(drRows["CAN_ART"].ToString()) * CantPri);
                    bEsPadre = true;
                }
                else
                {
                    cCantidad = Convert.ToDecimal(drRows["CAN_ART"].ToString());
                    if (rstApuntador.Rows.Count > 0)
                    {
                        // A plain component is multiplied by the CAN_SUB of the first pointer
                        // whose SUB_PAQ is this package, or by CantPri when there is none; 2 per
                        // package with CAN_SUB 6 gives 12.
                        Index_ = dtBuscaIdRenglon(rstApuntador, "SUB_PAQ", drRows["COD1_PAQ"].ToString());
                        if (Index_ >= 0)
                        {
                            cCantidad = cCantidad * Convert.ToDecimal(rstApuntador.Rows[Index_]["CAN_SUB"].ToString());
                        }
                        else
                        {
                            cCantidad = cCantidad * CantPri;
                        }
                    }
                    else
                    {
                        cCantidad = cCantidad * CantPri;
                    }
                }
                cCosPro = 0;
                // Cost per base unit comes from the EQV_UND = 1 row. Without one, the component
                // unit's cost is divided by its equivalence (24 for a box of 12 gives 2), or taken
                // undivided when that equivalence is 0.
                rstUndBase = bd.datatableBD("SELECT COD_UND,COS_PRO,COS_REP FROM tblUndCosPreArt WHERE EQV_UND=1 AND COD1_ART='" + EscaparTexto(drRows["COD1_ART"].ToString()) + "';");
                if (rstUndBase.Rows.Count > 0)
                {
                    codUndBase = rstUndBase.Rows[0]["COD_UND"].ToString();
                    cCosPro = Convert.ToDecimal(rstUndBase.Rows[0]["COS_PRO"].ToString());
                    if (bCostoReposicion)
                    {
                        cCosPro = Convert.ToDecimal(rstUndBase.Rows[0]["COS_REP"].ToString());
                    }
                }
                else
                {
                    codUndBase = "";
                    if (drRows["EQV_UND"].ToString() != "0")
                    {
                        cCosPro = Convert.ToDecimal(drRows["COS_PRO"].ToString()) / Convert.ToDecimal(drRows["EQV_UND"].ToString());
                        if (bCostoReposicion)
                        {
                            cCosPro = Convert.ToDecimal(drRows["COS_REP"].ToString()) / Convert.ToDecimal(drRows["EQV_UND"].ToString());
                        }
                    }
                    else
                    {
                        cCosPro = Convert.ToDecimal(drRows["COS_PRO"].ToString());
                        if (bCostoReposicion)
                        {
                            cCosPro = Convert.ToDecimal(drRows["COS_REP"].ToString());
                        }
                    }
                }
                // Quantities not in the base unit are converted with that unit's EQV_UND; 6 boxes
                // of 12 become 72.
                if (drRows["COD_UND"].ToString() != codUndBase)
                {
                    rstUndBase = bd.datatableBD("SELECT EQV_UND FROM tblUndCosPreArt WHERE COD_UND='" + EscaparTexto(drRows["COD_UND"].ToString()) + "' AND COD1_ART='" + EscaparTexto(drRows["COD1_ART"].ToString()) + "';");
                    if (rstUndBase.Rows.Count > 0)
                    {
                        cCantidad = cCantidad * Convert.ToDecimal(rstUndBase.Rows[0]["EQV_UND"].ToString());
                    }
                }
                // A component already present from another branch of the package has its quantity
                // added to the existing row instead of getting a second row.
                Index_ = dtBuscaIdRenglon(rstRenPaquetes, "COD1_ART", drRows["COD1_ART"].ToString());
                if (Index_ >= 0)
                {
                    rstRenPaquetes.Rows[Index_]["CAN_ART"] = Convert.ToDecimal(rstRenPaquetes.Rows[Index_]["CAN_ART"].ToString()) + cCantidad;
                }
                else
                {
                    // New components take their currency from the catalog (1 when empty), and take
                    // COD_ALM only if the article has a tblExiPorAlmacen row in sCodAlmBase; the
                    // row is stored in the base unit with equivalence 1.
                    int _iCodMon = 1;
                    string sValidaMon = bd.stringValor("SELECT COD_MON FROM tblCatArticulos WHERE COD1_ART='" + EscaparTexto((drRows["COD1_ART"]).ToString()) + "';");
                    if (sValidaMon.Length > 0)
                    {
                        _iCodMon = Convert.ToInt32(sValidaMon);
                    }
                    string sCodAlm = "";
                    rstUndBase = bd.datatableBD("SELECT COD_ALM FROM tblExiPorAlmacen WHERE COD1_ART='" + EscaparTexto(drRows["COD1_ART"].ToString()) + "' AND (COD_ALM= '" + EscaparTexto(sCodAlmBase) + "');");
                    if (rstUndBase.Rows.Count > 0)
                    {
                        sCodAlm = rstUndBase.Rows[0]["COD_ALM"].ToString();
                    }
                    rstRenPaquetes.Rows.Add(codPaq, drRows["COD1_ART"].ToString(), cCantidad, codUndBase, 1, sCodAlm, cCosPro, _iCodMon);
                }
            }
            return bEsPadre;
        }

        /// <summary>
        /// Linear search for the first row whose column, compared as text, equals registro; returns
        /// its index, or -1 when none matches or the table is empty.
        /// </summary>
        private int dtBuscaIdRenglon(DataTable tabla, string columna, string registro)
        {
            int indice = -1;
            int i = 0;
            while (i < tabla.Rows.Count)
            {
                if (tabla.Rows[i][columna].ToString() == registro)
                {
                    indice = i;
                    break;
                }
                i = i + 1;
            }
            return indice;
        }

        private void ActualizarFechaDeUltimaVenta(string sCod1Art, string sFecha)
        {
            // sFecha is spliced raw, so callers pass a date already quoted by GenerarFecha.
            bd.ejecuta("UPDATE tblCatArticulos SET FEC_VEN=" + sFecha + "  WHERE COD1_ART='" + EscaparTexto(sCod1Art) + "';");
        }

        /// <summary>
        /// Maps an alternate code from tblCodArticuloExtra to its COD_ART. When the lookup yields
        /// an empty string, the code itself is returned.
        /// </summary>
        private string CodigoPrincipalArticulo(string sCodigoDelArticulo)
        {
            string sPrincipalArticulo = bd.stringValor("SELECT COD_ART FROM tblCodArticuloExtra WHERE CODART_EXTRA='" + EscaparTexto(sCodigoDelArticulo) + "';");
            if (sPrincipalArticulo.Length == 0)
            {
                sPrincipalArticulo = sCodigoDelArticulo;
            }
            return sPrincipalArticulo;
        }

        /// <summary>
        /// Finds the article a segment belongs to by matching the main code against COD_SEG in
        /// tblSegmentables. Returns "" when no row matches, and leaves the main code in the
        /// sCodigoArticulo field.
        /// </summary>
        private string SegmentableDelArticulo(string CodigoDelArticulo, bool MostrarMensajes = false)
        {
            string sSegmentable = "";
            sCodigoArticulo = CodigoPrincipalArticulo(CodigoDelArticulo);
            DataTable dtDatos = bd.datatableBD("SELECT COD_ART,COD_SEG FROM tblSegmentables WHERE COD_SEG='" + EscaparTexto(sCodigoArticulo) + "';");
            if (dtDatos.Rows.Count > 0)
            {
                sSegmentable = dtDatos.Rows[0]["COD_ART"].ToString();
            }
            return sSegmentable;
        }

        /// <summary>
        /// Increments the trailing digits of a folio by one, keeping the prefix and the digit
        /// width. Putting "1" in front before parsing preserves leading zeros: "A0099" gives 10099
        /// + 1 = 10100, hence "0100" and "A0100". When every digit rolls over, the leading 2 is
        /// replaced by 1, so "A99" becomes "A100".
        /// </summary>
        private string SumaFolio(string Folio, int AddValue)
        {
            int FiLast = 0;
            string PNFolio;
            string sFolioNuevo = "";

            PNFolio = ParteNumericaDelFolio(Folio, ref FiLast);
            // Without trailing digits FiLast becomes 1, so only the first character of Folio is
            // kept in front of the new number.
            if (PNFolio.Length == 0)
            {
                FiLast = 1;
            }
            long sRes = Convert.ToInt64("1" + PNFolio) + 1;
            if (sRes.ToString().Substring(0, 1) == "2")
            {
                sFolioNuevo = "1" + sRes.ToString().Substring(1);
            }
            else
            {
                sFolioNuevo = sRes.ToString().Substring(1);
            }
            sFolioNuevo = Folio.Substring(0, FiLast) + sFolioNuevo;
            return sFolioNuevo;
        }

        /// <summary>
        /// Returns the trailing digits of Folio and sets PosicionNumeros to where they start.
        /// Suffixes are tried from the last character leftward until one fails long.TryParse:
        /// "NV00123" fails at "V00123", giving position 2 and "00123". An all-digit folio gives
        /// position 0 and the whole string, and a folio ending in a letter gives "" at position
        /// Length.
        /// </summary>
        private string ParteNumericaDelFolio(string Folio, ref int PosicionNumeros)
        {
            string sResult = "";
            PosicionNumeros = 0;
            for (int i = Folio.Length; i >= 1; i += -1)
            {
                long tempLong;
                if (!long.TryParse(Folio.Substring(i - 1), out tempLong))
                {
                    PosicionNumeros = i;
                    break;
                }
            }
            if (PosicionNumeros == 0)
            {
                sResult = Folio;
            }
            else
            {
                sResult = Folio.Substring(PosicionNumeros);
            }
            return sResult;
        }

        /// <summary>
        /// Reports whether the stored folio can grow without gaining a digit, that is, whether "1"
        /// + digits + 1 still starts with 1. "0999" gives 11000 (true), "999" gives 2000 (false),
        /// and a concept with no row gives false. On false the callers switch to FOL_EXTRA or mark
        /// the series exhausted.
        /// </summary>
        private bool RevisaFolioyConcepto(string CodConcepto, string sCampo1, string sCampo2, string sTabla)
        {
            string sFolio = "";
            bool Update = false;
            DataTable dtRevisa = bd.datatableBD("SELECT (" + sCampo1 + ") AS COD_FOL,(" + sCampo2 + ") AS FOL_FOL FROM " + sTabla + " WHERE " + sCampo1 + "='" + CodConcepto + "';");
            if (dtRevisa.Rows.Count > 0) //Verifica concepto
            {
                sFolio = dtRevisa.Rows[0]["FOL_FOL"].ToString();
                int sPunto = 0;
                string sFolioC = ParteNumericaDelFolio(sFolio, ref sPunto);
                long sRes = Convert.ToInt64("1" + sFolioC) + 1;
                if (sRes.ToString().Substring(0, 1) == "2")
                {
                    Update = false;
                }
                else
                {
                    Update = true;
                }
            }
            return Update;
        }

        /// <summary>
        /// Returns series + concept + folio, where the series is COD_SUCU of
        /// tblParametrosGenerales; with COD_SUCU "01" and stored folio "000125", NVEN gives
        /// "01NVEN000125". With bIncrementa false it only reads the stored folio; with true it
        /// stores the next folio and returns it. NVEN, and FACT with bFacturaPorEmpresa, use
        /// per-company counters in tblEmpresa, while other concepts use FOL_CON of tblConceptos.
        /// </summary>
        private string GeneraFolio(bool bIncrementa, string CodConcepto, ref string mensaje, int iCodigoEmpresa = 1, bool bFacturaPorEmpresa = false)
        {
            string Tipo = "";
            string Nombre = "";
            string Serie_ = "";
            string Folio_ = "";
            string FolioNotaVenta = "";
            Serie_ = bd.stringValor("SELECT COD_SUCU FROM tblParametrosGenerales;");
            
            // Company 0 is treated as company 1.
            if (iCodigoEmpresa == 0)
            {
                iCodigoEmpresa = 1;
            }
            // && binds tighter than ||, so NVEN always takes this branch, and FACT takes it only
            // when bFacturaPorEmpresa is true.
            if (CodConcepto == "NVEN" || CodConcepto == "FACT" && bFacturaPorEmpresa) //Controla el folio de las empresas
            {
                string sCampoFolio = "";
                if (CodConcepto == "NVEN")
                {
                    sCampoFolio = "FOLIO_NV";
                }
                else
                {
                    sCampoFolio = "FOLIO_FACT";
                }
                DataTable dtTemporal = bd.datatableBD("SELECT FOLIO_NV,FOLIO_FACT FROM tblEmpresa WHERE COD_EMPRESA=" + iCodigoEmpresa + ";");
                if (dtTemporal.Rows.Count > 0)
                {
                    if (CodConcepto == "NVEN")
                    {
                        Folio_ = dtTemporal.Rows[0]["FOLIO_NV"].ToString();
                    }
                    else
                    {
                        Folio_ = dtTemporal.Rows[0]["FOLIO_FACT"].ToString();
                    }
                    if (bIncrementa)
                    {
                        Folio_ = SumaFolio(Folio_, 1);
                        // Company 1 copies its new folio into tblConceptos and into the
                        // COD_EMPRESA = 0 row, keeping those counters in step with it.
                        if (iCodigoEmpresa == 1)
                        {
                            bd.ejecuta("UPDATE tblConceptos SET FOL_CON='" + Folio_ + "' WHERE COD_CON='" + CodConcepto + "';");
                            bd.ejecuta("UPDATE tblEmpresa SET " + sCampoFolio + "='" + Folio_ + "' WHERE COD_EMPRESA=0;");
                        }
                        bd.ejecuta("UPDATE tblEmpresa SET " + sCampoFolio + "='" + Folio_ + "' WHERE COD_EMPRESA=" + iCodigoEmpresa + ";");
                    }
                    FolioNotaVenta = Folio_;
                }
                else
                {
                    // A company without a tblEmpresa row falls back to company 1's counter and,
                    // when incrementing, writes it to every row with COD_EMPRESA up to 1.
                    dtTemporal = bd.datatableBD("SELECT FOLIO_NV,FOLIO_FACT FROM tblEmpresa WHERE COD_EMPRESA=1;");
                    if (dtTemporal.Rows.Count > 0)
                    {
                        if (CodConcepto == "NVEN")
                        {
                            Folio_ = dtTemporal.Rows[0]["FOLIO_NV"].ToString();
                        }
                        else
                        {
                            Folio_ = dtTemporal.Rows[0]["FOLIO_FACT"].ToString();
                        }
                        if (bIncrementa)
                        {
                            Folio_ = SumaFolio(Folio_, 1);
                            if (iCodigoEmpresa == 1)
                            {
                                bd.ejecuta("UPDATE tblConceptos SET FOL_CON='" + Folio_ + "' WHERE COD_CON='" + CodConcepto + "';");
                                bd.ejecuta("UPDATE tblEmpresa SET " + sCampoFolio + "='" + Folio_ + "' WHERE COD_EMPRESA=0;");
                            }
                            bd.ejecuta("UPDATE tblEmpresa SET " + sCampoFolio + "='" + Folio_ + "' WHERE COD_EMPRESA <=1;");
                        }
                        FolioNotaVenta = Folio_;
                    }
                }
            }
            else
            {
                DataTable dtTemporal = bd.datatableBD("SELECT * FROM tblConceptos WHERE COD_CON='" + CodConcepto + "';");
                if (dtTemporal.Rows.Count > 0)
                {
                    if (dtTemporal.Rows[0]["FOL_CON"].ToString().Length > 0) //Tiene folio
                    {
                        Folio_ = dtTemporal.Rows[0]["FOL_CON"].ToString();
                        if (bIncrementa)
                        {
                            // When the digits would overflow, FOL_EXTRA becomes the next folio if
                            // it is set; otherwise the concept is marked AGOTADO = 1 and the folio
                            // part stays empty.
                            if (RevisaFolioyConcepto(CodConcepto, "COD_CON", "FOL_CON", "tblConceptos"))
                            {
                                Folio_ = SumaFolio(Folio_, 1);
                            }
                            else
                            {
                                if (dtTemporal.Rows[0]["FOL_EXTRA"].ToString().Length > 0)
                                {
                                    Folio_ = dtTemporal.Rows[0]["FOL_EXTRA"].ToString();
                                }
                                else
                                {
                                    Folio_ = "";
                                }
                            }
                            if (Folio_.Length > 0)
                            {
                                FolioNotaVenta = Folio_;
                                bd.ejecuta("UPDATE tblConceptos SET FOL_CON='" + Folio_ + "' WHERE COD_CON='" + CodConcepto + "';");
                                if (CodConcepto == "FACT" && iCodigoEmpresa == 1)
                                {
                                    bd.ejecuta("UPDATE tblEmpresa SET FOLIO_FACT='" + Folio_ + "' WHERE COD_EMPRESA=0;");
                                    bd.ejecuta("UPDATE tblEmpresa SET FOLIO_FACT='" + Folio_ + "' WHERE COD_EMPRESA=" + iCodigoEmpresa + ";");
                                }
                            }
                            else
                            {
                                bd.ejecuta("UPDATE tblConceptos SET AGOTADO=1 WHERE COD_CON='" + CodConcepto + "';");
                            }
                        }
                        else
                        {
                            FolioNotaVenta = Folio_;
                        }
                        Nombre = dtTemporal.Rows[0]["DES_CON"].ToString();
                        Tipo = dtTemporal.Rows[0]["TIP_MOV"].ToString();
                    }
                }
            }
            // With an empty folio part the result is just series plus concept. The AGOTADO = 0
            // reset and the message below run only when all three parts are empty.
            FolioNotaVenta = Serie_ + CodConcepto + FolioNotaVenta;
            if (FolioNotaVenta.Length == 0)
            {
                bd.ejecuta("UPDATE tblConceptos SET AGOTADO=0 WHERE COD_CON='" + CodConcepto + "';");
                if (Tipo == "FACT")
                {
                    mensaje = "La serie de facturas " + Nombre + Environment.NewLine + "se ha agotado. Favor de avisar al supervisor";
                }
                else
                {
                    mensaje = "El folio para el concepto " + Nombre + Environment.NewLine + "no es válido. Favor de avisar al supervisor";
                }
            }
            return FolioNotaVenta;
        }

        /// <summary>
        /// Same read-or-advance scheme as GeneraFolio for the general folio of a concept type,
        /// using FOL_TIP and FOL_EXTRA of tblTipoConcepto with no per-company counters. The result
        /// is series + concept + folio, and the overflow check and AGOTADO handling follow
        /// GeneraFolio's.
        /// </summary>
        private string RegresaFolioGrl(bool bIncrementa, string CodConcepto, ref string mensaje)
        {
            string Nombre = "";
            string Serie_ = "";
            string Folio_ = "";
            string FolioNotaVenta = "";
            DataTable dtSerieFolios = new DataTable();
            Serie_ = bd.stringValor("SELECT COD_SUCU FROM tblParametrosGenerales;");
            dtSerieFolios = bd.datatableBD("SELECT * FROM tblTipoConcepto WHERE COD_TIP='" + CodConcepto + "';");
            if (dtSerieFolios.Rows.Count > 0)
            {
                if (dtSerieFolios.Rows[0]["FOL_TIP"].ToString().Length > 0)
                {
                    Folio_ = dtSerieFolios.Rows[0]["FOL_TIP"].ToString();
                    if (bIncrementa)
                    {
                        if (RevisaFolioyConcepto(CodConcepto, "COD_TIP", "FOL_TIP", "tblTipoConcepto"))
                        {
                            Folio_ = SumaFolio(Folio_, 1);
                        }
                        else
                        {
                            if (dtSerieFolios.Rows[0]["FOL_EXTRA"].ToString().Length > 0)
                            {
                                Folio_ = dtSerieFolios.Rows[0]["FOL_EXTRA"].ToString();
                            }
                            else
                            {
                                Folio_ = "";
                            }
                        }
                        if (Folio_.Length > 0)
                        {
                            bd.ejecuta("UPDATE tblTipoConcepto SET FOL_TIP='" + Folio_ + "' WHERE COD_TIP='" + CodConcepto + "';");
                        }
                        else
                        {
                            bd.ejecuta("UPDATE tblTipoConcepto SET AGOTADO=1 WHERE COD_TIP='" + CodConcepto + "';");
                        }
                    }
                    FolioNotaVenta = Folio_;
                }
                Nombre = dtSerieFolios.Rows[0]["DES_TIP"].ToString();
            }
            FolioNotaVenta = Serie_ + CodConcepto + FolioNotaVenta;
            if (FolioNotaVenta.Length == 0)
            {
                bd.ejecuta("UPDATE tblTipoConcepto SET AGOTADO=0 WHERE COD_TIP='" + CodConcepto + "';");
                mensaje = "El folio para el concepto " + Nombre + Environment.NewLine + "no es válido. Favor de avisar al supervisor";
            }
            return FolioNotaVenta;
        }

        /// <summary>
        /// Returns DP_CLI of the client, which the note header stores as DP_DESTINO.
        /// </summary>
        private string DependenciaCliente(string CodigoDeCliente)
        {
            return bd.stringValor("SELECT DP_CLI FROM tblCatClientes WHERE COD_CLI='" + EscaparTexto(CodigoDeCliente) + "';");
        }
    }
}

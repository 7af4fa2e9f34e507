/*
 * Describes an order as it passes to and from the service: a clsComandas header with table, user
 * and warehouse codes, a list of ListaComandaArticulos lines, and a list of Modificadores for each
 * line. rstArregloTicket is a separate flat row of ticket fields. Each property has matching
 * DataMember and XmlElement names, so DataContractSerializer and XmlSerializer write the same
 * element names.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace PS_PagoCuenta.Comandas
{
    [DataContract(Name = "clsComandas")]
    public class clsComandas
    {
        [DataMember(Name = "COD_MESA")]
        [XmlElement("COD_MESA")]
        public string COD_MESA { get; set; }
        [DataMember(Name = "COD_USU")]
        [XmlElement("COD_USU")]
        public string COD_USU { get; set; }
        [DataMember(Name = "COD_ALM")]
        [XmlElement("COD_ALM")]
        public string COD_ALM { get; set; }
        [DataMember(Name = "ALM_MP")]
        [XmlElement("ALM_MP")]
        public string ALM_MP { get; set; }
        [DataMember(Name = "MES_ADJUNTA")]
        [XmlElement("MES_ADJUNTA")]
        public string MES_ADJUNTA { get; set; }
        /// <summary>
        /// The outer array and each item share the name Listas, and the item class's data contract
        /// is also named Listas, so the same name appears at two levels.
        /// </summary>
        [DataMember(Name = "Listas")]
        [XmlArray(ElementName = "Listas")]
        [XmlArrayItem(ElementName = "Listas")]
        public List<ListaComandaArticulos> Listas { get; set; }
    }


    /// <summary>
    /// DataContractSerializer writes the contract name Listas, not the class name, for this type,
    /// so renaming the class leaves the data shape unchanged.
    /// </summary>
    [DataContract(Name = "Listas")]
    public class ListaComandaArticulos
    {
        [DataMember(Name = "COD_ART")]
        [XmlElement("COD_ART")]
        public string COD_ART { get; set; }
        [DataMember(Name = "DES_PRO")]
        [XmlElement("DES_PRO")]
        public string DES_PRO { get; set; }
        /// <summary>
        /// The quantity is a decimal while the price PRE_ART is a string, so callers must format or
        /// parse the price themselves.
        /// </summary>
        [DataMember(Name = "CAN_PRO")]
        [XmlElement("CAN_PRO")]
        public decimal CAN_PRO { get; set; }
        [DataMember(Name = "NOTA")]
        [XmlElement("NOTA")]
        public string NOTA { get; set; }
        [DataMember(Name = "NUM_CTA")]
        [XmlElement("NUM_CTA")]
        public string NUM_CTA { get; set; }
        [DataMember(Name = "PRE_ART")]
        [XmlElement("PRE_ART")]
        public string PRE_ART { get; set; }
        /// <summary>
        /// RENGLON is an int here but a string in rstArregloTicket, so mapping between the two
        /// types needs a conversion.
        /// </summary>
        [DataMember(Name = "RENGLON")]
        [XmlElement("RENGLON")]
        public int RENGLON { get; set; }
        [DataMember(Name = "Modificadores")]
        [XmlArray(ElementName = "Modificadores")]
        [XmlArrayItem(ElementName = "Modificadores")]
        public List<Modificadores> Modificadores { get; set; }
    }
    /// <summary>
    /// A modifier chosen for one order line: its id, a decimal quantity and an int list code.
    /// </summary>
    [DataContract(Name = "Modificadores")]
    public class Modificadores
    {
        [DataMember(Name = "id")]
        [XmlElement("id")]
        public string id { get; set; }
        [DataMember(Name = "cantidad")]
        [XmlElement("cantidad")]
        public decimal cantidad { get; set; }
        [DataMember(Name = "codlista")]
        [XmlElement("codlista")]
        public int codlista { get; set; }
    }
    /// <summary>
    /// Every field is a string except CAN_PRO, which is a decimal, so amounts such as PREC_UNI,
    /// PCIO_VEN and IMPO_REN are held as text. The type's data contract name is Arreglo.
    /// </summary>
    [DataContract(Name = "Arreglo")]
    public class rstArregloTicket
    {
        [DataMember(Name = "COD1_PAQ")]
        [XmlElement("COD1_PAQ")]
        public string COD1_PAQ { get; set; }
        /// <summary>
        /// CANT_ART holds a quantity as text alongside the decimal CAN_PRO below; nothing in this
        /// type keeps the two in step.
        /// </summary>
        [DataMember(Name = "CANT_ART")]
        [XmlElement("CANT_ART")]
        public string CANT_ART { get; set; }
        [DataMember(Name = "COD1_ART")]
        [XmlElement("COD1_ART")]
        public string COD1_ART { get; set; }
        [DataMember(Name = "CAN_PRO")]
        [XmlElement("CAN_PRO")]
        public decimal CAN_PRO { get; set; }
        [DataMember(Name = "DES_ART")]
        [XmlElement("DES_ART")]
        public string DES_ART { get; set; }
        [DataMember(Name = "COD_UNI")]
        [XmlElement("COD_UNI")]
        public string COD_UNI { get; set; }
        [DataMember(Name = "PREC_UNI")]
        [XmlElement("PREC_UNI")]
        public string PREC_UNI { get; set; }
        [DataMember(Name = "PCIO_VEN")]
        [XmlElement("PCIO_VEN")]
        public string PCIO_VEN { get; set; }
        [DataMember(Name = "POR_DES")]
        [XmlElement("POR_DES")]
        public string POR_DES { get; set; }
        [DataMember(Name = "IMPO_REN")]
        [XmlElement("IMPO_REN")]
        public string IMPO_REN { get; set; }
        [DataMember(Name = "RENGLON")]
        [XmlElement("RENGLON")]
        public string RENGLON { get; set; }
        [DataMember(Name = "IMPTO_IMP")]
        [XmlElement("IMPTO_IMP")]
        public string IMPTO_IMP { get; set; }
        [DataMember(Name = "COD_AIMP")]
        [XmlElement("COD_AIMP")]
        public string COD_AIMP { get; set; }
        [DataMember(Name = "COMANDA")]
        [XmlElement("COMANDA")]
        public string COMANDA { get; set; }
        [DataMember(Name = "NOTAS")]
        [XmlElement("NOTAS")]
        public string NOTAS { get; set; }
        [DataMember(Name = "VENDEDOR")]
        [XmlElement("VENDEDOR")]
        public string VENDEDOR { get; set; }
        [DataMember(Name = "COD_AGR")]
        [XmlElement("COD_AGR")]
        public string COD_AGR { get; set; }
        [DataMember(Name = "COD1_IMP")]
        [XmlElement("COD1_IMP")]
        public string COD1_IMP { get; set; }
        [DataMember(Name = "COD2_IMP")]
        [XmlElement("COD2_IMP")]
        public string COD2_IMP { get; set; }
    }
}

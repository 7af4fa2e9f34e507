/*
 * Models an order request with payment. It holds the codes COD_MESA, COD_USU, COD_ALM, ALM_MP,
 * MES_ADJUNTA and numCaj, the article lists, and a Pago block with total, tip and the individual
 * payment entries. The order class is mapped for both DataContract and XmlSerializer. Pago and
 * clsFormas carry no attributes and serialize under their property names.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PS_PagoCuenta.Comandas
{
    /// <summary>
    /// The contract name is clsComandas rather than the class name, so DataContract data uses
    /// clsComandas.
    /// </summary>
    [DataContract(Name = "clsComandas")]
    public class clsComandasNV
    {
        [DataMember(Name = "COD_MESA")]
        [System.Xml.Serialization.XmlElement("COD_MESA")]
        public string COD_MESA { get; set; }
        [DataMember(Name = "COD_USU")]
        [System.Xml.Serialization.XmlElement("COD_USU")]
        public string COD_USU { get; set; }
        [DataMember(Name = "COD_ALM")]
        [System.Xml.Serialization.XmlElement("COD_ALM")]
        public string COD_ALM { get; set; }
        [DataMember(Name = "ALM_MP")]
        [System.Xml.Serialization.XmlElement("ALM_MP")]
        public string ALM_MP { get; set; }
        [DataMember(Name = "MES_ADJUNTA")]
        [System.Xml.Serialization.XmlElement("MES_ADJUNTA")]
        public string MES_ADJUNTA { get; set; }
        /// <summary>
        /// As with FormasPagos, each item element reuses the wrapper name Listas.
        /// </summary>
        [DataMember(Name = "Listas")]
        [System.Xml.Serialization.XmlArray(ElementName = "Listas")]
        [System.Xml.Serialization.XmlArrayItem(ElementName = "Listas")]
        public List<ListaComandaArticulos> Listas { get; set; }
        [DataMember(Name = "numCaj")]
        [System.Xml.Serialization.XmlElement("numCaj")]
        public string numCaj { get; set; }

        [DataMember(Name = "Pago")]
        [System.Xml.Serialization.XmlElement("Pago")]
        public Pago Pago { get; set; }
    }
    public class Pago
    {
        public decimal total { get; set; }
        public decimal propina { get; set; }
        public List<clsFormas> formasPago { get; set; }
    }
    /// <summary>
    /// One payment entry holds an id, the amount applied and a reference string. clsEnvioNV and
    /// clsEnvio reuse this type for their payment lists.
    /// </summary>
    public class clsFormas
    {
        public string id { get; set; }
        public decimal importe { get; set; }
        public string referencia { get; set; }
    }
}

/*
 * Describes a payment-methods reply that maps the same way for DataContract and XmlSerializer: a
 * message plus a list of code and description pairs.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace PS_PagoCuenta.Caja
{
    [DataContract(Name = "clsFormasPagos")]
    public class clsFormasPagos
    {
        [DataMember(Name = "Mensaje")]
        [System.Xml.Serialization.XmlElement("Mensaje")]
        public string Mensaje { get; set; }
        /// <summary>
        /// XmlArray and XmlArrayItem share the name FormasPagos, so in XML each clsFormasPago
        /// becomes an element named FormasPagos inside a FormasPagos wrapper.
        /// </summary>
        [DataMember(Name = "FormasPagos")]
        [System.Xml.Serialization.XmlArray(ElementName = "FormasPagos")]
        [System.Xml.Serialization.XmlArrayItem(ElementName = "FormasPagos")]
        public List<clsFormasPago> FormasPagos { get; set; }
    }

    [DataContract(Name = "clsFormasPago")]
    public class clsFormasPago
    {
        [DataMember(Name = "Codigo")]
        [System.Xml.Serialization.XmlElement("Codigo")]
        public string Codigo { get; set; }
        [DataMember(Name = "Descripcion")]
        [System.Xml.Serialization.XmlElement("Descripcion")]
        public string Descripcion { get; set; }
    }
}

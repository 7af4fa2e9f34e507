/*
 * Register data shapes that serialize the same way through DataContractSerializer and
 * XmlSerializer, because each property carries matching DataMember and XmlElement names. clsCaja
 * pairs a message with a list of clsCajas entries. clsCajaES pairs a message with a status string.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace PS_PagoCuenta.Caja
{
    /// <summary>
    /// Register entry with a code and a description.
    /// </summary>
    [DataContract(Name = "clsCajas")]
    public class clsCajas
    {
        [DataMember(Name = "Codigo")]
        [XmlElement("Codigo")]
        public string Codigo { get; set; }
        [DataMember(Name = "Descripcion")]
        [XmlElement("Descripcion")]
        public string Descripcion { get; set; }
    }
    [DataContract(Name = "clsCaja")]
    public class clsCaja
    {
        [DataMember(Name = "Mensaje")]
        [XmlElement("Mensaje")]
        public string Mensaje { get; set; }
        /// <summary>
        /// The array and its items are both named Cajas, so the XML puts each Cajas entry element
        /// inside one outer Cajas element.
        /// </summary>
        [DataMember(Name = "Cajas")]
        [XmlArray(ElementName = "Cajas")]
        [XmlArrayItem(ElementName = "Cajas")]
        public List<clsCajas> Cajas { get; set; }
    }
    [DataContract(Name = "clsCajaES")]
    public class clsCajaES
    {
        [DataMember(Name = "Mensaje")]
        [XmlElement("Mensaje")]
        public string Mensaje { get; set; }
        [DataMember(Name = "Estatus")]
        [XmlElement("Estatus")]
        public string Estatus { get; set; }
    }
}

/*
 * Wire shapes for two lists: clsListaES pairs a message with clsLista entries, and clsListaCuenta
 * pairs a Mesa value with single-field account entries.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace PS_PagoCuenta.Lista
{
    [DataContract(Name = "clsListaES")]
    public class clsListaES
    {
        [XmlElement("Mensaje"), DataMember(Name = "Mensaje")]
        public string Mensaje { get; set; }
        /// <summary>
        /// The property is named Listas, but both serializers read and write it as Almacenes; in
        /// XML that name is used for the wrapper element and for each item.
        /// </summary>
        [XmlArray(ElementName = "Almacenes"), XmlArrayItem("Almacenes"), DataMember(Name = "Almacenes")]
        public List<clsLista> Listas { get; set; }
    }

    [DataContract(Name = "clsListaCuenta")]
    public class clsListaCuenta
    {
        [XmlElement("Mesa"), DataMember(Name = "Mesa")]
        public string Mesa { get; set; }
        [XmlArray(ElementName = "Cuentas"), XmlArrayItem("Cuentas"), DataMember(Name = "Cuentas")]
        public List<clsListaCuentas> Listas { get; set; }
    }
    [DataContract(Name = "clsListaCuentas")]
    public class clsListaCuentas
    {
        [XmlElement("cuenta"), DataMember(Name = "cuenta")]
        public string cuenta { get; set; }
    }
}

/*
 * Holds one list entry as an identifier and description, serialized under identical names by both
 * XmlSerializer and DataContractSerializer.
 */
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace PS_PagoCuenta.Lista
{
    [DataContract(Name = "clsLista")]
    public class clsLista
    {
        [XmlElement("Id"), DataMember(Name = "Id")]
        public string Id { get; set; }
        [XmlElement("Descripcion"), DataMember(Name = "Descripcion")]
        public string Descripcion { get; set; }
    }
}

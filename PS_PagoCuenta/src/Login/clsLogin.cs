/*
 * Defines the login request (usuario, password, caja, tipoVendedor) and the login reply, which
 * carries an id, a description and a nested user with status, type and name. XML element names and
 * data-contract names match on every member, so either serializer produces the same field names.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace PS_PagoCuenta.Login
{
    [DataContract(Name = "login")]
    public class clsLogin
    {
        [XmlElement("usuario"), DataMember(Name = "usuario")]
        public string usuario { get; set; }

        [XmlElement("password"), DataMember(Name = "password")]
        public string password { get; set; }

        [XmlElement("caja"), DataMember(Name = "caja")]
        public string caja { get; set; }

        [XmlElement("tipoVendedor"), DataMember(Name = "tipoVendedor")]
        public string tipoVendedor { get; set; }
    }

    [DataContract(Name = "clsLoginR")]
    public class clsLoginR
    {
        [XmlElement("id"), DataMember(Name = "id")]
        public string id { get; set; }
        [XmlElement("descripcion"), DataMember(Name = "descripcion")]
        public string descripcion { get; set; }
        /// <summary>
        /// Serialized under the key usuario, the same key the request uses for its plain user
        /// string, but here it holds an object.
        /// </summary>
        [XmlElement("usuario"), DataMember(Name = "usuario")]
        public Usuario usuario { get; set; }
    }

    [DataContract(Name = "usuario")]
    public class Usuario
    {
        [XmlElement("estatus"), DataMember(Name = "estatus")]
        public string estatus { get; set; }
        [XmlElement("tipo"), DataMember(Name = "tipo")]
        public string tipo { get; set; }
        [XmlElement("nombre"), DataMember(Name = "nombre")]
        public string nombre { get; set; }
    }
}

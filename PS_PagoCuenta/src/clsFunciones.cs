/*
 * Holds clsMensaje, a two-string reply whose idRespuesta and Mensaje names are fixed for
 * DataContract and XmlSerializer output; clsFunciones has only an empty constructor.
 */
using System.Data.Common;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace PS_PagoCuenta
{
    public class clsFunciones
    {

        public clsFunciones()
        {
        }

        
    }
    [DataContract(Name = "clsMensaje")]
    public class clsMensaje
    {
        [DataMember(Name = "idRespuesta")]
        [XmlElement("idRespuesta")]
        public string IdRespuesta{ get; set; }
        [DataMember(Name = "Mensaje")]
        [XmlElement("Mensaje")]
        public string Mensaje { get; set; }
    }
    
}

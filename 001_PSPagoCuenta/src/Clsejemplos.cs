using System.Collections.Generic;
using Newtonsoft.Json;
using PS_PagoCuenta.Comandas;

namespace PS_PagoCuenta
{
    public class clsClases
    {
        public clsClases()
        {          

        }
    }
    /// <summary>
    /// Each JSON class below follows one pattern. The string constructor deserializes into a
    /// temporary instance and copies the listed properties; an empty string leaves every property
    /// at its default.
    /// </summary>
    class clsRespuestaCliente
    {
        public clsRespuestaCliente()
        { }
        public clsRespuestaCliente(string json)
        {
            if ( json != "")
            {
                var tools = JsonConvert.DeserializeObject<clsRespuestaCliente>(json);
                this.Mensaje = tools.Mensaje;
                this.Codigo = tools.Codigo;
                // Only these three properties are copied, so any other JSON fields are dropped.
                this.DatosCliente = tools.DatosCliente;
            }
        }

        public string Codigo { get; set; }
        public string Mensaje { get; set; }
        public clsCliente DatosCliente { get; set; }
    }
    class clsCliente
    {
        public clsCliente() { }
        public clsCliente(string json)
        {
            if (json != "")
            {
                var tools = JsonConvert.DeserializeObject<clsCliente>(json);
                this.COD_CLI = tools.COD_CLI;
                this.NOM_CLI = tools.NOM_CLI;
                this.CALL_NUM = tools.CALL_NUM;
                this.COL_CLI = tools.COL_CLI;
                this.TEL1_CLI = tools.TEL1_CLI;
                this.RFC_CLI = tools.RFC_CLI;
                this.NUM_EXT = tools.NUM_EXT;
                this.NUM_INT = tools.NUM_INT;
                this.COP_CLI = tools.COP_CLI;
                this.MAIL_CLI = tools.MAIL_CLI;            
            }

        }
        public string COD_CLI { get; set; }
        public string NOM_CLI { get; set; }
        public string CALL_NUM { get; set; }
        public string COL_CLI { get; set; }
        public string TEL1_CLI { get; set; }
        public string RFC_CLI { get; set; }
        public string NUM_EXT { get; set; }
        public string NUM_INT { get; set; }
        public string COP_CLI { get; set; }
        public string MAIL_CLI { get; set; }
    }
    class clsRespuestaBusquedaPedido
    {
        public clsRespuestaBusquedaPedido() { }
        public clsRespuestaBusquedaPedido(string json)
        {
            if (json != "") {
                var tools = JsonConvert.DeserializeObject<clsRespuestaBusquedaPedido>(json);
                this.Mensaje = tools.Mensaje;
                this.Codigo = tools.Codigo;
                this.Folios = tools.Folios;
            }
        }
        public string Codigo { get; set; }
        public string Mensaje { get; set; }
        /// <summary>
        /// Folios is copied by reference from the deserialized instance, not cloned.
        /// </summary>
        public List<clsFoliosPedidos> Folios { get; set; }
    }
    class clsBuscaTransasccion
    {
        public clsBuscaTransasccion() { }
        public clsBuscaTransasccion(string json)
        {
            if ( json != "")
            {
                var tools = JsonConvert.DeserializeObject<clsBuscaTransasccion>(json);
                this.NUM_TERMINAL = tools.NUM_TERMINAL;
                this.NUM_TRANSAC = tools.NUM_TRANSAC;
            }
         
        }
        public string NUM_TERMINAL { get; set; }
        public string NUM_TRANSAC { get; set; }
    }
    class clsRespuestaPedido
    {
        public clsRespuestaPedido() { }
        public clsRespuestaPedido(string json)
        {
            if ( json!="")
            {
                var tools = JsonConvert.DeserializeObject<clsRespuestaPedido>(json);
                this.Mensaje = tools.Mensaje;
                this.Codigo = tools.Codigo;
                this.Folio = tools.Folio;
            }
       
        }
        public string Codigo { get; set; }
        public string Mensaje { get; set; }
        public string Folio { get; set; }
        /// <summary>
        /// CodMesa is not copied by the JSON constructor, so it is always null after construction
        /// from a string.
        /// </summary>
        public string CodMesa { get; set; }
    }
    class clsSolicitaPedidos
    {

        public clsSolicitaPedidos() { }
        public clsSolicitaPedidos(string json)
        {
            if (json != "")
            {
                var tools = JsonConvert.DeserializeObject<clsSolicitaPedidos>(json);

                this.Total = tools.Total;
                this.Notas = tools.Notas;
                this.Articulos = tools.Articulos;
                this.Cliente = tools.Cliente;
                this.CAM_PED = tools.CAM_PED;
                this.FormaPago = tools.FormaPago;
                this.Mesa = tools.Mesa;
                this.TipoEnvio = tools.TipoEnvio;
            }

        }

        /// <summary>
        /// Every field is copied except those not listed, so the whole order round-trips through
        /// this constructor.
        /// </summary>
        public decimal CAM_PED { get; set; }
        public decimal Total { get; set; }
        public string Notas { get; set; }
        public string FormaPago { get; set; }
        public string Mesa { get; set; }
        public List<clsArticulos> Articulos { get; set; }
        public clsCliente Cliente { get; set; }
        public cTipoEnvio TipoEnvio { get; set; }

    }
    class clsArticulos
    {
        public clsArticulos() { }
        public clsArticulos(string json)
        { 
            if ( json != "")
            {
                var tools = JsonConvert.DeserializeObject<clsArticulos>(json);
                this.Precio = tools.Precio;
                this.Unidad = tools.Unidad;
                this.PrecioArt = tools.PrecioArt;
                this.Codigo = tools.Codigo;
                this.Cantidad = tools.Cantidad;
                this.Modificable = tools.Modificable;
                this.NumPartida = tools.NumPartida;
                this.Modificadores = tools.Modificadores;
                this.Notas = tools.Notas;
            }
  
        }
        public decimal Precio { get; set; }
        public decimal PrecioArt { get; set; }
        public string Unidad { get; set; }
        public string Codigo { get; set; }
        public decimal Cantidad { get; set; }
        public int Modificable { get; set; }
        public int NumPartida { get; set; }
        public string Notas { get; set; }
        public List<Modificadores> Modificadores { get; set; }
    }
    class cTipoEnvio
    {
        public cTipoEnvio() { }
        public cTipoEnvio(string json)
        {
            if ( json != "")
            {
                var tools = JsonConvert.DeserializeObject<cTipoEnvio>(json);
                this.TipoEnvio = tools.TipoEnvio;
                this.Descripcion = tools.Descripcion;
            }

        }
        public int TipoEnvio { get; set; }
        public string Descripcion { get; set; }
    }
    class clsBuscaPedidos
    {
        public clsBuscaPedidos() { }
        public clsBuscaPedidos(string json)
        {
            if ( json != "")
            {
                var tools = JsonConvert.DeserializeObject<clsBuscaPedidos>(json);
                this.CodCliente = tools.CodCliente;
                this.CodRepartidor = tools.CodRepartidor;
                // Password is copied as plain text along with the codes.
                this.Password = tools.Password;
            }
    
        }
        public string CodCliente { get; set; }
        public string CodRepartidor { get; set; }
        public string Password { get; set; }
    }   
    class clsFoliosPedidos
    {
        public clsFoliosPedidos() { }
        public clsFoliosPedidos(string json)
        {
            if ( json!= "")
            {
                var tools = JsonConvert.DeserializeObject<clsFoliosPedidos>(json);
                this.Folio = tools.Folio;
                this.FolioAdicional = tools.FolioAdicional;
                this.IdEstatus = tools.IdEstatus;
                this.DesEstatus = tools.DesEstatus;
                this.Total = tools.Total;
                this.MailCli = tools.MailCli;
                this.NombreCli = tools.NombreCli;
                this.CodigoCli = tools.CodigoCli;
                this.Tipo = tools.Tipo;
            }
            
        }
        public string Folio { get; set; }
        public string FolioAdicional { get;  set; }
        public string IdEstatus { get; set; }
        public string DesEstatus { get; set; }
        public string Total { get; set; }
        public string MailCli { get; set; }
        public string NombreCli { get; set; }
        public string CodigoCli { get; set; }
        public string Tipo { get; set; }
        /// <summary>
        /// Partidas is not copied by the JSON constructor; order lines are dropped when built from
        /// a string.
        /// </summary>
        public List<clsFoliosPedidosPartidas> Partidas { get; set; }
    }
    class clsFoliosPedidosPartidas
    {
        public clsFoliosPedidosPartidas() { }
        public clsFoliosPedidosPartidas(string json)
        {
            if ( json!= "")
            {
                var tools = JsonConvert.DeserializeObject<clsFoliosPedidosPartidas>(json);
                this.Cantidad = tools.Cantidad;
                this.Codigo = tools.Codigo;
                this.Descripcion = tools.Descripcion;
                this.Unidad = tools.Unidad;
                this.Precio = tools.Precio;
                this.Imagen = tools.Imagen;
            }
             
        }
        public string Cantidad { get; set; }
        public string Codigo { get; set; }
        public string Descripcion { get; set; }
        public string Unidad { get; set; }
        public string Precio { get; set; }
        public string Imagen { get; set; }
        /// <summary>
        /// ModificadoresIng is not copied, so ingredient modifiers are lost on this constructor.
        /// </summary>
        public List<clsModificadorIngredieinte> ModificadoresIng { get; set; }
    }
    class clsModificadorIngredieinte
    {
        public clsModificadorIngredieinte() { }
        public clsModificadorIngredieinte(string json)
        {
            if (json != "")
            {
                var tools = JsonConvert.DeserializeObject<clsModificadorIngredieinte>(json);
                this.Codigo = tools.Codigo;
                this.Descripcion = tools.Descripcion;
                this.Cantidad = tools.Cantidad;
            }

        }
        public string Codigo { get; set; }
        public string Descripcion { get; set; }
        public decimal Cantidad { get; set; }       
    }
    class clsFoliosPedidosRepartidor
    {
        public clsFoliosPedidosRepartidor() { }
        public clsFoliosPedidosRepartidor(string json)
        {
            if (json != "")
            {
                var tools = JsonConvert.DeserializeObject<clsFoliosPedidosRepartidor>(json);
                this.Folio = tools.Folio;
                this.IdEstatus = tools.IdEstatus;
                this.DesEstatus = tools.DesEstatus;
                this.CodCliente = tools.CodCliente;
                this.NomCliente = tools.NomCliente;
                this.Direccion = tools.Direccion;
                this.Total = tools.Total;
                this.Partidas = tools.Partidas;
                this.Tipo = tools.Tipo;

            }

        }
        public string Folio { get; set; }
        public string CodCliente { get; set; }
        public string NomCliente { get; set; }
        public string Direccion { get; set; }
        public string IdEstatus { get; set; }
        public string DesEstatus { get; set; }
        public string Total { get; set; }
        public string Tipo { get; set; }
        public List<clsFoliosPedidosPartidas> Partidas { get; set; }
    }
    class clsRespuestaReferencia
    {
        public clsRespuestaReferencia() { }
        public clsRespuestaReferencia(string json)
        {
            if (json != "")
             {
                var tools = JsonConvert.DeserializeObject<clsRespuestaReferencia>(json);
                this.Mensaje = tools.Mensaje;
                this.Codigo = tools.Codigo;
                // The lower-case referencia matches the JSON key only through Newtonsoft's
                // case-insensitive property matching.
                this.referencia = tools.referencia;
            }

        }
        public string Codigo { get; set; }
        public string Mensaje { get; set; }
        public string referencia { get; set;}
    }
    class clsRepartidor
    {
        public clsRepartidor() { }
        public clsRepartidor(string json)
        {
            if ( json !="")
            {
                var tools = JsonConvert.DeserializeObject<clsRepartidor>(json);
                this.CodigoUsuario = tools.CodigoUsuario;
                this.NombreUsuario = tools.NombreUsuario;
                this.CodigoRepartidor = tools.CodigoRepartidor;
                this.NombreRepartidor = tools.NombreRepartidor;
            }
   
        }
        public string CodigoUsuario { get; set; }
        public string NombreUsuario { get; set; }
        public string CodigoRepartidor { get; set; }
        public string NombreRepartidor { get; set; }
    }
    class clsActualizaReferencia
    {
        public clsActualizaReferencia() { }
        public clsActualizaReferencia(string json)
        {
            if (json != "")
            {
                var tools = JsonConvert.DeserializeObject<clsActualizaReferencia>(json);
                this.folio = tools.folio;
                this.numeroAutorizado = tools.numeroAutorizado;
                this.CodRepartidor = tools.CodRepartidor;
                this.Tipo = tools.Tipo;
            }

        }
        public string folio { get; set; }
        public string numeroAutorizado { get; set; }
        public string CodRepartidor { get; set; }
        /// <summary>
        /// Tipo is an int, so a non-numeric JSON value makes deserialization throw out of the
        /// constructor.
        /// </summary>
        public int Tipo { get; set; }
    }
    class clsRespuestaNormal
    {
        public clsRespuestaNormal() { }
        public clsRespuestaNormal(string json)
        {
            if (json != "")
            {
                var tools = JsonConvert.DeserializeObject<clsRespuestaNormal>(json);
                this.Mensaje = tools.Mensaje;
                this.Codigo = tools.Codigo;
            }

        }
        public string Codigo { get; set; }
        public string Mensaje { get; set; }
    }
    class clsRespuestaBusquedaRepartidor
    {
        public clsRespuestaBusquedaRepartidor() { }
        public clsRespuestaBusquedaRepartidor(string json)
        {
            if (json != "")
            {
                var tools = JsonConvert.DeserializeObject<clsRespuestaBusquedaRepartidor>(json);
                this.Mensaje = tools.Mensaje;
                this.Codigo = tools.Codigo;
                this.Repartidor = tools.Repartidor;
                this.Folios = tools.Folios;
            }
        }
        public string Codigo { get; set; }
        public string Mensaje { get; set; }
        public List<clsFoliosPedidosRepartidor> Folios { get; set; }
        public clsRepartidor Repartidor { get; set; }
    }
    public class respuesta
    {
        public respuesta() { }
        public respuesta(string json)
        {
            if (json != "")
            {
                var tools = JsonConvert.DeserializeObject<respuesta>(json);
                this.IdRespuesta = tools.IdRespuesta;
                this.Mensaje = tools.Mensaje;
                this.Usuario = tools.Usuario;
            }
        }
        /// <summary>
        /// IdRespuesta is numeric here, unlike the string Codigo used by the other response
        /// classes.
        /// </summary>
        public int IdRespuesta { get; set; }
        public string Mensaje { get; set; }
        public Usuarios Usuario { get; set; }
    }
    public class Usuarios
    {
        public Usuarios() { }
        public Usuarios(string json)
        {
            if (json != "")
            {
                var tools = JsonConvert.DeserializeObject<Usuarios>(json);
                this.Estatus = tools.Estatus;
                this.Tipo = tools.Tipo;
                this.Nombre = tools.Nombre;
            }
        }
        public string Estatus { get; set; }
        public string Tipo { get; set; }
        public string Nombre { get; set; }
    }
    public class Area
    {
        public Area() { }
        public Area(string json)
        {
            if (json != "")
            {
                var tools = JsonConvert.DeserializeObject<Area>(json);
                this.codigo = tools.codigo;
                this.area = tools.area;
                this.Mesas = tools.Mesas;
            }
        }
        public string codigo { get; set; }
        public string area { get; set; }
        public List<Mesa> Mesas { get; set; }

    }
    public class Mesa
    {
        public Mesa() { }
        public Mesa(string json)
        {
            if (json != "")
            {
                var tools = JsonConvert.DeserializeObject<Mesa>(json);
                this.codigo = tools.codigo;
                this.descripcion = tools.descripcion;
                this.estado = tools.estado;
                // estado and numeroCuentas are integers; a missing JSON value leaves them at 0.
                this.numeroCuentas = tools.numeroCuentas;
            }
        }
        public string codigo { get; set; }
        public string descripcion { get; set; }
        public int estado { get; set; }
        public int numeroCuentas { get;set; }
    }
    public class total
    {
        public total() { }
        public total(string json)
        {
            if (json != "")
            {
                var tools = JsonConvert.DeserializeObject<total>(json);
                this.codigo = tools.codigo;
                this.totales = tools.totales;
                this.mensaje = tools.mensaje;
                this.ListasCuenta = tools.ListasCuenta;
            }
        }
        public string codigo { get; set; }
        /// <summary>
        /// totales and each cuenta's total are kept as strings; callers have to parse them before
        /// doing any arithmetic.
        /// </summary>
        public string totales { get; set; }
        public string mensaje { get; set;}
        public List<cuentas> ListasCuenta { get; set; }
    }
    public class cuentas
    {
        public cuentas() { }
        public cuentas(string json)
        {
            if (json != "")
            {
                var tools = JsonConvert.DeserializeObject<cuentas>(json);
                this.cuenta = tools.cuenta;
                this.total = tools.total;
                this.ListasArticulo = tools.ListasArticulo;
            }
        }
        public string cuenta { get; set; }
        public string total { get; set; }
        public List<articulos> ListasArticulo { get; set; }
    }
    public class articulos
    {
        public articulos() { }
        public articulos(string json)
        {
            if (json != "")
            {
                var tools = JsonConvert.DeserializeObject<articulos>(json);
                this.articulo = tools.articulo;
                this.precio = tools.precio;
                this.cantidad = tools.cantidad;
            }
        }
        public string articulo { get; set; }
        public string precio { get; set;}
        /// <summary>
        /// cantidad is decimal while precio is a string, so the two need different handling when a
        /// line total is computed.
        /// </summary>
        public decimal cantidad { get; set; }
    }
}

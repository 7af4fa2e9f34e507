/*
 * Defines the JSON message shapes for customers, orders and their items, delivery drivers, status
 * replies, user logins, dining areas with tables, and per-account totals. Each class has a
 * parameterless constructor and a constructor taking JSON text. The text constructor deserializes
 * into a temporary instance of the same class and copies chosen properties onto this one. An empty
 * string skips the copy and leaves every property at its default. Nested objects and lists are
 * taken by reference from the temporary, and nested classes are filled by the serializer directly,
 * not through their own string constructors.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using PS_PagoCuenta.Comandas;

namespace PS_PagoCuenta
{
    /// <summary>
    /// Has only an empty constructor and no members.
    /// </summary>
    public class clsClases
    {
        public clsClases()
        {          

        }
    }
    /// <summary>
    /// Reply with Codigo, Mensaje and a nested customer. Classes declared without an access
    /// modifier, like this one, are internal to the assembly.
    /// </summary>
    class clsRespuestaCliente
    {
        public clsRespuestaCliente()
        { }
        /// <summary>
        /// Text that deserializes to null, such as "null", leaves Datos null, so the copy lines
        /// need a JSON object; the same holds for every string constructor below.
        /// </summary>
        public clsRespuestaCliente(string json)
        {
            if ( json != "")
            {
                // Newtonsoft.Json builds the temporary with the public parameterless constructor,
                // so this call does not re-enter the string constructor.
                var Datos = JsonConvert.DeserializeObject<clsRespuestaCliente>(json);
                this.Mensaje = Datos.Mensaje;
                this.Codigo = Datos.Codigo;
                this.DatosCliente = Datos.DatosCliente;
            }
        }

        public string Codigo { get; set; }
        public string Mensaje { get; set; }
        public clsCliente DatosCliente { get; set; }
    }
    /// <summary>
    /// Customer record; all ten properties are strings, and the string constructor copies each of
    /// them.
    /// </summary>
    class clsCliente
    {
        public clsCliente() { }
        public clsCliente(string json)
        {
            if (json != "")
            {
                var Datos = JsonConvert.DeserializeObject<clsCliente>(json);
                this.COD_CLI = Datos.COD_CLI;
                this.NOM_CLI = Datos.NOM_CLI;
                this.CALL_NUM = Datos.CALL_NUM;
                this.COL_CLI = Datos.COL_CLI;
                this.TEL1_CLI = Datos.TEL1_CLI;
                this.RFC_CLI = Datos.RFC_CLI;
                this.NUM_EXT = Datos.NUM_EXT;
                this.NUM_INT = Datos.NUM_INT;
                this.COP_CLI = Datos.COP_CLI;
                this.MAIL_CLI = Datos.MAIL_CLI;            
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
    /// <summary>
    /// Order search reply whose Folios list is taken by reference from the temporary instance.
    /// </summary>
    class clsRespuestaBusquedaPedido
    {
        public clsRespuestaBusquedaPedido() { }
        public clsRespuestaBusquedaPedido(string json)
        {
            if (json != "") {
                var Datos = JsonConvert.DeserializeObject<clsRespuestaBusquedaPedido>(json);
                this.Mensaje = Datos.Mensaje;
                this.Codigo = Datos.Codigo;
                this.Folios = Datos.Folios;
            }
        }
        public string Codigo { get; set; }
        public string Mensaje { get; set; }
        public List<clsFoliosPedidos> Folios { get; set; }
    }
    /// <summary>
    /// Terminal and transaction numbers, both kept as strings.
    /// </summary>
    class clsBuscaTransasccion
    {
        public clsBuscaTransasccion() { }
        public clsBuscaTransasccion(string json)
        {
            if ( json != "")
            {
                var Datos = JsonConvert.DeserializeObject<clsBuscaTransasccion>(json);
                this.NUM_TERMINAL = Datos.NUM_TERMINAL;
                this.NUM_TRANSAC = Datos.NUM_TRANSAC;
            }
         
        }
        public string NUM_TERMINAL { get; set; }
        public string NUM_TRANSAC { get; set; }
    }
    /// <summary>
    /// Order reply. The string constructor copies Codigo, Mensaje and Folio, so CodMesa stays null
    /// unless the object is filled by direct deserialization.
    /// </summary>
    class clsRespuestaPedido
    {
        public clsRespuestaPedido() { }
        public clsRespuestaPedido(string json)
        {
            if ( json!="")
            {
                var Datos = JsonConvert.DeserializeObject<clsRespuestaPedido>(json);
                this.Mensaje = Datos.Mensaje;
                this.Codigo = Datos.Codigo;
                this.Folio = Datos.Folio;
            }
       
        }
        public string Codigo { get; set; }
        public string Mensaje { get; set; }
        public string Folio { get; set; }
        public string CodMesa { get; set; }
    }
    /// <summary>
    /// Order request holding totals, notes, payment form, table, item lines, the customer and the
    /// delivery type; the string constructor copies all eight properties.
    /// </summary>
    class clsSolicitaPedidos
    {

        public clsSolicitaPedidos() { }
        public clsSolicitaPedidos(string json)
        {
            if (json != "")
            {
                var Datos = JsonConvert.DeserializeObject<clsSolicitaPedidos>(json);

                this.Total = Datos.Total;
                this.Notas = Datos.Notas;
                this.Articulos = Datos.Articulos;
                this.Cliente = Datos.Cliente;
                this.CAM_PED = Datos.CAM_PED;
                this.FormaPago = Datos.FormaPago;
                this.Mesa = Datos.Mesa;
                this.TipoEnvio = Datos.TipoEnvio;
            }

        }

        /// <summary>
        /// CAM_PED and Total are decimal, so the JSON must give numbers or numeric text for them,
        /// or deserialization throws.
        /// </summary>
        public decimal CAM_PED { get; set; }
        public decimal Total { get; set; }
        public string Notas { get; set; }
        public string FormaPago { get; set; }
        public string Mesa { get; set; }
        public List<clsArticulos> Articulos { get; set; }
        public clsCliente Cliente { get; set; }
        /// <summary>
        /// Nested object that the serializer fills through cTipoEnvio's parameterless constructor.
        /// </summary>
        public cTipoEnvio TipoEnvio { get; set; }

    }
    /// <summary>
    /// Item line of an order: Modificable and NumPartida are integers, while Cantidad, Precio and
    /// PrecioArt are decimal.
    /// </summary>
    class clsArticulos
    {
        public clsArticulos() { }
        public clsArticulos(string json)
        { 
            if ( json != "")
            {
                var Datos = JsonConvert.DeserializeObject<clsArticulos>(json);
                this.Precio = Datos.Precio;
                this.Unidad = Datos.Unidad;
                this.PrecioArt = Datos.PrecioArt;
                this.Codigo = Datos.Codigo;
                this.Cantidad = Datos.Cantidad;
                this.Modificable = Datos.Modificable;
                this.NumPartida = Datos.NumPartida;
                this.Modificadores = Datos.Modificadores;
                this.Notas = Datos.Notas;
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
        /// <summary>
        /// List of a type from PS_PagoCuenta.Comandas, copied by reference from the temporary
        /// instance.
        /// </summary>
        public List<Modificadores> Modificadores { get; set; }
    }
    /// <summary>
    /// Delivery type as an integer code plus its description.
    /// </summary>
    class cTipoEnvio
    {
        public cTipoEnvio() { }
        public cTipoEnvio(string json)
        {
            if ( json != "")
            {
                var Datos = JsonConvert.DeserializeObject<cTipoEnvio>(json);
                this.TipoEnvio = Datos.TipoEnvio;
                this.Descripcion = Datos.Descripcion;
            }

        }
        public int TipoEnvio { get; set; }
        public string Descripcion { get; set; }
    }
    /// <summary>
    /// Search input holding a customer code, a driver code and a Password, all as strings.
    /// </summary>
    class clsBuscaPedidos
    {
        public clsBuscaPedidos() { }
        public clsBuscaPedidos(string json)
        {
            if ( json != "")
            {
                var Datos = JsonConvert.DeserializeObject<clsBuscaPedidos>(json);
                this.CodCliente = Datos.CodCliente;
                this.CodRepartidor = Datos.CodRepartidor;
                this.Password = Datos.Password;
            }
    
        }
        public string CodCliente { get; set; }
        public string CodRepartidor { get; set; }
        public string Password { get; set; }
    }   
    /// <summary>
    /// Order summary for a folio. The string constructor copies nine scalar properties but not
    /// Partidas, which stays null after it.
    /// </summary>
    class clsFoliosPedidos
    {
        public clsFoliosPedidos() { }
        public clsFoliosPedidos(string json)
        {
            if ( json!= "")
            {
                var Datos = JsonConvert.DeserializeObject<clsFoliosPedidos>(json);
                this.Folio = Datos.Folio;
                this.FolioAdicional = Datos.FolioAdicional;
                this.IdEstatus = Datos.IdEstatus;
                this.DesEstatus = Datos.DesEstatus;
                this.Total = Datos.Total;
                this.MailCli = Datos.MailCli;
                this.NombreCli = Datos.NombreCli;
                this.CodigoCli = Datos.CodigoCli;
                this.Tipo = Datos.Tipo;
            }
            
        }
        public string Folio { get; set; }
        public string FolioAdicional { get;  set; }
        public string IdEstatus { get; set; }
        public string DesEstatus { get; set; }
        /// <summary>
        /// Total is a string here, unlike the decimal totals of clsSolicitaPedidos, so it holds the
        /// JSON value as text.
        /// </summary>
        public string Total { get; set; }
        public string MailCli { get; set; }
        public string NombreCli { get; set; }
        public string CodigoCli { get; set; }
        public string Tipo { get; set; }
        public List<clsFoliosPedidosPartidas> Partidas { get; set; }
    }
    /// <summary>
    /// Line of an order folio with every value as text; the string constructor does not copy
    /// ModificadoresIng.
    /// </summary>
    class clsFoliosPedidosPartidas
    {
        public clsFoliosPedidosPartidas() { }
        public clsFoliosPedidosPartidas(string json)
        {
            if ( json!= "")
            {
                var Datos = JsonConvert.DeserializeObject<clsFoliosPedidosPartidas>(json);
                this.Cantidad = Datos.Cantidad;
                this.Codigo = Datos.Codigo;
                this.Descripcion = Datos.Descripcion;
                this.Unidad = Datos.Unidad;
                this.Precio = Datos.Precio;
                this.Imagen = Datos.Imagen;
            }
             
        }
        public string Cantidad { get; set; }
        public string Codigo { get; set; }
        public string Descripcion { get; set; }
        public string Unidad { get; set; }
        public string Precio { get; set; }
        public string Imagen { get; set; }
        public List<clsModificadorIngredieinte> ModificadoresIng { get; set; }
    }
    /// <summary>
    /// Ingredient modifier whose Cantidad is decimal, while code and description are text.
    /// </summary>
    class clsModificadorIngredieinte
    {
        public clsModificadorIngredieinte() { }
        public clsModificadorIngredieinte(string json)
        {
            if (json != "")
            {
                var Datos = JsonConvert.DeserializeObject<clsModificadorIngredieinte>(json);
                this.Codigo = Datos.Codigo;
                this.Descripcion = Datos.Descripcion;
                this.Cantidad = Datos.Cantidad;
            }

        }
        public string Codigo { get; set; }
        public string Descripcion { get; set; }
        public decimal Cantidad { get; set; }       
    }
    /// <summary>
    /// Folio record listed in clsRespuestaBusquedaRepartidor; unlike clsFoliosPedidos, its string
    /// constructor also copies Partidas.
    /// </summary>
    class clsFoliosPedidosRepartidor
    {
        public clsFoliosPedidosRepartidor() { }
        public clsFoliosPedidosRepartidor(string json)
        {
            if (json != "")
            {
                var Datos = JsonConvert.DeserializeObject<clsFoliosPedidosRepartidor>(json);
                this.Folio = Datos.Folio;
                this.IdEstatus = Datos.IdEstatus;
                this.DesEstatus = Datos.DesEstatus;
                this.CodCliente = Datos.CodCliente;
                this.NomCliente = Datos.NomCliente;
                this.Direccion = Datos.Direccion;
                this.Total = Datos.Total;
                this.Partidas = Datos.Partidas;
                this.Tipo = Datos.Tipo;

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
    /// <summary>
    /// Reply with a lowercase referencia property. Newtonsoft.Json falls back to a case-insensitive
    /// name match, so a "Referencia" key also fills it.
    /// </summary>
    class clsRespuestaReferencia
    {
        public clsRespuestaReferencia() { }
        public clsRespuestaReferencia(string json)
        {
            if (json != "")
             {
                var Datos = JsonConvert.DeserializeObject<clsRespuestaReferencia>(json);
                this.Mensaje = Datos.Mensaje;
                this.Codigo = Datos.Codigo;
                this.referencia = Datos.referencia;
            }

        }
        public string Codigo { get; set; }
        public string Mensaje { get; set; }
        public string referencia { get; set;}
    }
    /// <summary>
    /// Pairs a user code and name with a driver code and name.
    /// </summary>
    class clsRepartidor
    {
        public clsRepartidor() { }
        public clsRepartidor(string json)
        {
            if ( json !="")
            {
                var Datos = JsonConvert.DeserializeObject<clsRepartidor>(json);
                this.CodigoUsuario = Datos.CodigoUsuario;
                this.NombreUsuario = Datos.NombreUsuario;
                this.CodigoRepartidor = Datos.CodigoRepartidor;
                this.NombreRepartidor = Datos.NombreRepartidor;
            }
   
        }
        public string CodigoUsuario { get; set; }
        public string NombreUsuario { get; set; }
        public string CodigoRepartidor { get; set; }
        public string NombreRepartidor { get; set; }
    }
    /// <summary>
    /// Update request for a folio's numeroAutorizado. Tipo is an int, so a non-numeric JSON value
    /// for it makes deserialization throw.
    /// </summary>
    class clsActualizaReferencia
    {
        public clsActualizaReferencia() { }
        public clsActualizaReferencia(string json)
        {
            if (json != "")
            {
                var Datos = JsonConvert.DeserializeObject<clsActualizaReferencia>(json);
                this.folio = Datos.folio;
                this.numeroAutorizado = Datos.numeroAutorizado;
                this.CodRepartidor = Datos.CodRepartidor;
                this.Tipo = Datos.Tipo;
            }

        }
        public string folio { get; set; }
        public string numeroAutorizado { get; set; }
        public string CodRepartidor { get; set; }
        public int Tipo { get; set; }
    }
    /// <summary>
    /// Minimal reply carrying only Codigo and Mensaje.
    /// </summary>
    class clsRespuestaNormal
    {
        public clsRespuestaNormal() { }
        public clsRespuestaNormal(string json)
        {
            if (json != "")
            {
                var Datos = JsonConvert.DeserializeObject<clsRespuestaNormal>(json);
                this.Mensaje = Datos.Mensaje;
                this.Codigo = Datos.Codigo;
            }

        }
        public string Codigo { get; set; }
        public string Mensaje { get; set; }
    }
    /// <summary>
    /// Driver search reply carrying the driver and a list of folios; the string constructor copies
    /// all four properties.
    /// </summary>
    class clsRespuestaBusquedaRepartidor
    {
        public clsRespuestaBusquedaRepartidor() { }
        public clsRespuestaBusquedaRepartidor(string json)
        {
            if (json != "")
            {
                var Datos = JsonConvert.DeserializeObject<clsRespuestaBusquedaRepartidor>(json);
                this.Mensaje = Datos.Mensaje;
                this.Codigo = Datos.Codigo;
                this.Repartidor = Datos.Repartidor;
                this.Folios = Datos.Folios;
            }
        }
        public string Codigo { get; set; }
        public string Mensaje { get; set; }
        public List<clsFoliosPedidosRepartidor> Folios { get; set; }
        public clsRepartidor Repartidor { get; set; }
    }
    /// <summary>
    /// Public reply type, unlike the internal ones above: IdRespuesta is an int and Usuario is a
    /// nested Usuarios object.
    /// </summary>
    public class respuesta
    {
        public respuesta() { }
        public respuesta(string json)
        {
            if (json != "")
            {
                var Datos = JsonConvert.DeserializeObject<respuesta>(json);
                this.IdRespuesta = Datos.IdRespuesta;
                this.Mensaje = Datos.Mensaje;
                this.Usuario = Datos.Usuario;
            }
        }
        public int IdRespuesta { get; set; }
        public string Mensaje { get; set; }
        public Usuarios Usuario { get; set; }
    }
    /// <summary>
    /// User data with status, type and name, all as strings.
    /// </summary>
    public class Usuarios
    {
        public Usuarios() { }
        public Usuarios(string json)
        {
            if (json != "")
            {
                var Datos = JsonConvert.DeserializeObject<Usuarios>(json);
                this.Estatus = Datos.Estatus;
                this.Tipo = Datos.Tipo;
                this.Nombre = Datos.Nombre;
            }
        }
        public string Estatus { get; set; }
        public string Tipo { get; set; }
        public string Nombre { get; set; }
    }
    /// <summary>
    /// Area with its codigo, its name and the list of its tables.
    /// </summary>
    public class Area
    {
        public Area() { }
        public Area(string json)
        {
            if (json != "")
            {
                var Datos = JsonConvert.DeserializeObject<Area>(json);
                this.codigo = Datos.codigo;
                this.area = Datos.area;
                this.Mesas = Datos.Mesas;
            }
        }
        public string codigo { get; set; }
        public string area { get; set; }
        public List<Mesa> Mesas { get; set; }

    }
    /// <summary>
    /// Table entry: estado and numeroCuentas are integers, so the JSON must supply numbers or
    /// numeric text for them.
    /// </summary>
    public class Mesa
    {
        public Mesa() { }
        public Mesa(string json)
        {
            if (json != "")
            {
                var Datos = JsonConvert.DeserializeObject<Mesa>(json);
                this.codigo = Datos.codigo;
                this.descripcion = Datos.descripcion;
                this.estado = Datos.estado;
                this.numeroCuentas = Datos.numeroCuentas;
            }
        }
        public string codigo { get; set; }
        public string descripcion { get; set; }
        public int estado { get; set; }
        public int numeroCuentas { get;set; }
    }
    /// <summary>
    /// Totals reply whose totales value is text and whose ListasCuenta holds cuentas entries, each
    /// with its own articles.
    /// </summary>
    public class total
    {
        public total() { }
        public total(string json)
        {
            if (json != "")
            {
                var Datos = JsonConvert.DeserializeObject<total>(json);
                this.codigo = Datos.codigo;
                this.totales = Datos.totales;
                this.mensaje = Datos.mensaje;
                this.ListasCuenta = Datos.ListasCuenta;
            }
        }
        public string codigo { get; set; }
        public string totales { get; set; }
        public string mensaje { get; set;}
        public List<cuentas> ListasCuenta { get; set; }
    }
    /// <summary>
    /// Account with its total as text and its list of articulos.
    /// </summary>
    public class cuentas
    {
        public cuentas() { }
        public cuentas(string json)
        {
            if (json != "")
            {
                var Datos = JsonConvert.DeserializeObject<cuentas>(json);
                this.cuenta = Datos.cuenta;
                this.total = Datos.total;
                this.ListasArticulo = Datos.ListasArticulo;
            }
        }
        public string cuenta { get; set; }
        public string total { get; set; }
        public List<articulos> ListasArticulo { get; set; }
    }
    /// <summary>
    /// Article line with name and price as text and quantity as decimal.
    /// </summary>
    public class articulos
    {
        public articulos() { }
        public articulos(string json)
        {
            if (json != "")
            {
                var Datos = JsonConvert.DeserializeObject<articulos>(json);
                this.articulo = Datos.articulo;
                this.precio = Datos.precio;
                this.cantidad = Datos.cantidad;
            }
        }
        public string articulo { get; set; }
        public string precio { get; set;}
        public decimal cantidad { get; set; }
    }
}

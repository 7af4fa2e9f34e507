/*
 * Models a menu tree (Cartas holding Grupos holding Platillos) and a modifier tree
 * (EstructuraModificable holding ListaEstructuraModificable lists, which hold intercambios and
 * ingredientes). Every class except the empty clsCartas has a parameterless constructor and a
 * constructor that takes a JSON string. That constructor parses the string with Json.NET into a
 * temporary instance and copies its properties over. An empty string skips parsing and leaves the
 * defaults: zero for numbers, null for strings and lists.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
namespace PS_PagoCuenta.Carta
{
    public class clsCartas
    {
    }

    public class Cartas
    {
        public Cartas()
        {
        }

        /// <summary>
        /// Nested lists are copied by reference from the temporary object, so Grupos and their
        /// Platillos come fully built from this one parse, without calling the string constructors
        /// of the lower levels.
        /// </summary>
        public Cartas(string json)
        {
            if (json != "")
            {
                // Json.NET builds this temporary object through the public parameterless
                // constructor, so the string constructor is not entered again.
                Cartas item = JsonConvert.DeserializeObject<Cartas>(json);
                id = item.id;
                descripcion = item.descripcion;
                Grupos = item.Grupos;
            }
        }

        public int id { get; set; }
        public string descripcion { get; set; }
        public List<Grupos> Grupos { get; set; }
    }

    public class Grupos
    {
        public Grupos()
        {
        }

        public Grupos(string json)
        {
            if (json != "")
            {
                Grupos item = JsonConvert.DeserializeObject<Grupos>(json);
                id = item.id;
                descripcion = item.descripcion;
                Platillos = item.Platillos;
            }
        }

        public int id { get; set; }
        public string descripcion { get; set; }
        public List<Platillos> Platillos { get; set; }
    }

    public class Platillos
    {
        public Platillos()
        {
        }

        /// <summary>
        /// Copies all six properties; id is a string here, unlike the int ids of Cartas and Grupos.
        /// </summary>
        public Platillos(string json)
        {
            if (json != "")
            {
                Platillos item = JsonConvert.DeserializeObject<Platillos>(json);
                id = item.id;
                descripcion = item.descripcion;
                precio = item.precio;
                imagen = item.imagen;
                modificable = item.modificable;
                unidad = item.unidad;
            }
        }

        public string id { get; set; }
        public string descripcion { get; set; }
        public string unidad { get; set; }
        public string imagen { get; set; }
        public decimal precio { get; set; }
        public int modificable { get; set; }
    }

    public class EstructuraModificable
    {


        public EstructuraModificable()
        {
        }

        /// <summary>
        /// Copies ID and Listas from the parsed JSON.
        /// </summary>
        public EstructuraModificable(string json)
        {
            if (json != "")
            {
                EstructuraModificable item = JsonConvert.DeserializeObject<EstructuraModificable>(json);
                ID = item.ID;
                Listas = item.Listas;
            }
        }

        public string ID { get; set; }
        public List<ListaEstructuraModificable> Listas { get; set; }
    }
    /// <summary>
    /// One list within a modifier structure, carrying its order, type, cost and maximum plus the
    /// intercambios and ingredientes sublists.
    /// </summary>
    public class ListaEstructuraModificable
    {

        public ListaEstructuraModificable()
        {
        }

        /// <summary>
        /// Copies all ten properties by hand; a property added to the class but not listed here
        /// stays at its default when the object is built from JSON.
        /// </summary>
        public ListaEstructuraModificable(string json)
        {
            if (json != "")
            {
                ListaEstructuraModificable item = JsonConvert.DeserializeObject<ListaEstructuraModificable>(json);
                id = item.id;
                descripcion = item.descripcion;
                orden = item.orden;
                tipo = item.tipo;
                costo = item.costo;
                intercambios = item.intercambios;
                listaM = item.listaM;
                nombre = item.nombre;
                maximo = item.maximo;
                ingredientes = item.ingredientes;
            }
        }

        public string id { get; set; }
        public string descripcion { get; set; }
        public int orden { get; set; }
        public int tipo { get; set; }
        /// <summary>
        /// costo is decimal, like intercambios.costo and Platillos.precio, so amounts keep exact
        /// decimal digits rather than binary floating-point values.
        /// </summary>
        public decimal costo { get; set; }
        public List<intercambios> intercambios { get; set; }
        public int listaM { get; set; }
        public string nombre { get; set; }
        public int maximo { get; set; }
        public List<ingredientes> ingredientes { get; set; }
    }
    public class intercambios
    {
        public intercambios() { }
        public intercambios(string json)
        {
            if (json != "")
            {
                intercambios item = JsonConvert.DeserializeObject<intercambios>(json);
                id = item.id;
                descripcion = item.descripcion;
                costo = item.costo;
            }
        }

        public string id { get; set; }
        public string descripcion { get; set; }
        public decimal costo { get; set; }
    }
    public class ingredientes
    {
        public ingredientes()
        {
        }

        /// <summary>
        /// Copies only id and descripcion, the class's two properties.
        /// </summary>
        public ingredientes(string json)
        {
            if (json != "")
            {
                ingredientes item = JsonConvert.DeserializeObject<ingredientes>(json);
                id = item.id;
                descripcion = item.descripcion;
            }
        }

        public string id { get; set; }
        public string descripcion { get; set; }
    }
}

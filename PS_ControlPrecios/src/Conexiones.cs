/*
 * Builds MySQL connections from a caller-supplied string and runs queries into a DataTable;
 * Conexion only creates the unopened connection, which DevuelveDataTable wraps with a command, its
 * parameters and an adapter.
 */
using System.Data;
using MySql.Data.MySqlClient;

namespace PS_Conexiones
{
    /// <summary>
    /// Acceso a MySQL con la cadena de conexión que pasa quien llama (Data Source=...).
    /// </summary>
    public static class Conexiones
    {
        public static MySqlConnection Conexion(string CadenaDeConexion)
        {
            return new MySqlConnection(CadenaDeConexion);
        }

        public static DataTable DevuelveDataTable(string CadenaDeConexion, string Sentencia, params MySqlParameter[] Parametros)
        {
            DataTable dtDatos = new DataTable();
            using (MySqlConnection cxn = Conexion(CadenaDeConexion))
            using (MySqlCommand cmd = new MySqlCommand(Sentencia, cxn))
            {
                cmd.Parameters.AddRange(Parametros);
                // Fill opens the still-closed connection and closes it again afterwards, so no
                // explicit Open is needed here.
                new MySqlDataAdapter(cmd).Fill(dtDatos);
            }
            return dtDatos;
        }
    }
}

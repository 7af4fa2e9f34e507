/*
 * Runs SQL against MySQL or SQL Server, chosen by the DataBaseType app setting, through static
 * connections that the constructor configures and all instances share. A MySQL string beginning
 * with "DSN" uses ODBC, any other MySQL string the native connector, and SQL Server uses
 * SqlConnection. ejecuta, datatableBD and stringValor hand native MySQL work to Guarda,
 * DatosDataTableMysql and stringMy, which open a new connection per call. Other work runs on the
 * shared connection, opened by abreConexion and closed by cerrarConexion around each command.
 * Errors raised while a statement runs are caught and reported through the return value and
 * mensaje.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using System.Data.Odbc;
using MySql.Data.MySqlClient;
using System.Configuration;


namespace PS_PagoCuenta
{
    /// <summary>
    /// The constructor must run before any query, since it sets tipo, cxnBD and the connection
    /// strings. Because those are static, each new instance rereads the configuration and rewrites
    /// them for every other instance, while mensaje stays per instance.
    /// </summary>
    public class clsBaseDatos
    {
        /// <summary>
        /// ODBC connection for a DSN-style MySQL string. ConexionBD swaps it for a new one, and
        /// abreConexion and TestConexion open this object for any MySQL setting, native or not.
        /// </summary>
        private static DbConnection conexionMySQL = new OdbcConnection();
        /// <summary>
        /// Carries only the native connection string. Guarda, DatosDataTableMysql and stringMy copy
        /// its ConnectionString into a new MySqlConnection per call and never open this object.
        /// </summary>
        private static MySqlConnection cxnMySQL = new MySqlConnection();
        /// <summary>
        /// Shared SQL Server connection, opened and closed by abreConexion and cerrarConexion
        /// around each command.
        /// </summary>
        private static SqlConnection conexionMSSQL = new SqlConnection();
        /// <summary>
        /// Connection string of the active database. UsaMySQLNativo reads its first three
        /// characters, so with tipo "MySQL" it needs at least three characters or Substring throws.
        /// </summary>
        public static string cxnBD = "";
        /// <summary>
        /// "MySQL" or "MSSQL"; it keeps its previous value when DataBaseType matches neither case.
        /// </summary>
        public static string tipo = "";
        /// <summary>
        /// Database name read by ConexionBD from the connection it opens; a failed open leaves the
        /// previous value.
        /// </summary>
        private string sNombreBD = "";
        /// <summary>
        /// Holds the last statement, connection string or error text. Each query method overwrites
        /// it, and callers read it after a false or empty result.
        /// </summary>
        internal string mensaje;
        
        /// <summary>
        /// The DataBaseType key and the matching connStringMySQL or connStringMSSQL key must exist,
        /// because ToString on a missing setting's null value throws.
        /// </summary>
        public clsBaseDatos()
        {

            switch (ConfigurationSettings.AppSettings["DataBaseType"].ToString())
            {
                case "MySQL":
                    tipo = "MySQL";

                    cxnBD = ConfigurationSettings.AppSettings["connStringMySQL"].ToString();

                    // Case-insensitive prefix test: "dsn=name;..." goes to the ODBC connection and
                    // "Server=...;Database=..." to the native one.
                    if ( cxnBD.Substring(0,3).ToUpper() == "DSN")
                    {
                        conexionMySQL.ConnectionString = ConfigurationSettings.AppSettings["connStringMySQL"].ToString();
                    }
                    else
                    {
                        cxnMySQL.ConnectionString = ConfigurationSettings.AppSettings["connStringMySQL"].ToString();
                    }
                    break;
                case "MSSQL":
                    tipo = "MSSQL";
                    // cxnBD mirrors the SQL Server string, and datatableBD copies it into mensaje
                    // at the start of each call.
                    conexionMSSQL.ConnectionString = ConfigurationSettings.AppSettings["connStringMSSQL"].ToString();                    
                    cxnBD = conexionMSSQL.ConnectionString;
                    break;
            }
        }

        /// <summary>
        /// Points the shared ODBC connection at the given string, opens it once to read the
        /// database name into sNombreBD, then closes it. Because the field is static, later ODBC
        /// queries in every instance use this string. An open failure is swallowed and leaves
        /// sNombreBD unchanged.
        /// </summary>
        public void ConexionBD( string conexion)
        {
            conexionMySQL = null;

            conexionMySQL = DbProviderFactories.GetFactory("System.Data.Odbc").CreateConnection();

            conexionMySQL.ConnectionString = conexion;
            try
            {
                conexionMySQL.Open();
                sNombreBD = conexionMySQL.Database.ToString();
                conexionMySQL.Close();
            }
            catch (Exception)
            {
                conexionMySQL.Close();
            }
        }

        /// <summary>
        /// Returns "S" when the shared connection for DataBaseType opens and closes, and "N" on any
        /// exception. For MySQL it tests the ODBC connection, not the native connector used when
        /// the string is not a DSN.
        /// </summary>
        public string TestConexion()
        {
            try
            {
                abreConexion();
                cerrarConexion();
            }
            catch(Exception)
            {
                return "N";
            }

            return "S";

        }

        /// <summary>
        /// True when the queries go through the native MySQL connection: a MySQL connection string
        /// that is not a DSN, as the constructor set it up.
        /// </summary>
        private static bool UsaMySQLNativo()
        {
            // For example, tipo "MSSQL" returns false before Substring runs; tipo "MySQL" with
            // "Server=..." returns true, and with "DSN=..." returns false.
            return tipo == "MySQL" && cxnBD.Substring(0, 3).ToUpper() != "DSN";
        }

        /// <summary>
        /// Adds the statement's values by name; a null value is written as empty text.
        /// </summary>
        private static void AgregaParametros(DbCommand comando, Dictionary<string, object> parametros)
        {
            // With no dictionary the statement runs without parameters.
            if (parametros == null)
            {
                return;
            }
            foreach (KeyValuePair<string, object> parametro in parametros)
            {
                // CreateParameter comes from the command's own provider, so one helper serves the
                // ODBC, SqlClient and native MySQL commands.
                DbParameter dbParametro = comando.CreateParameter();
                dbParametro.ParameterName = parametro.Key;
                dbParametro.Value = parametro.Value ?? "";
                comando.Parameters.Add(dbParametro);
            }
        }

        /// <summary>
        /// Opens the shared connection matching DataBaseType and blocks, checking every 500 ms,
        /// until it reports Open; an exception from Open reaches the caller's catch. Each call must
        /// be paired with cerrarConexion, or the shared connection is left open.
        /// </summary>
        private void abreConexion()
        {

            switch (ConfigurationSettings.AppSettings["DataBaseType"].ToString())
            {
                case "MySQL":
                    conexionMySQL.Open();
                    // The loop sets no limit on the number of checks.
                    while (conexionMySQL.State != ConnectionState.Open)
                    {
                        System.Threading.Thread.Sleep(500);
                    }
                    break;
                case "MSSQL":
                    conexionMSSQL.Open();
                    while (conexionMSSQL.State != ConnectionState.Open)
                    {
                        System.Threading.Thread.Sleep(500);
                    }
                    break;
            }
        }

        /// <summary>
        /// Closes the shared connection and waits in 500 ms steps until it reports Closed. Callers
        /// run it in finally, so the connection also closes after a failed command.
        /// </summary>
        private void cerrarConexion()
        {
            switch (ConfigurationSettings.AppSettings["DataBaseType"].ToString())
            {
                case "MySQL":
                    conexionMySQL.Close();
                    while (conexionMySQL.State != ConnectionState.Closed)
                    {
                        System.Threading.Thread.Sleep(500);
                    }
                    break;
                case "MSSQL":
                    conexionMSSQL.Close();
                    while (conexionMSSQL.State != ConnectionState.Closed)
                    {
                        System.Threading.Thread.Sleep(500);
                    }
                    break;
            }
        }
        
        /// <summary>
        /// Runs a non-query statement and returns true on success. mensaje holds the statement, or
        /// on failure the error text followed by the statement. An empty string returns false
        /// without touching the database. parametros, when given, holds the statement's values by
        /// name (@NAME).
        /// </summary>
        public bool ejecuta(string cadena, Dictionary<string, object> parametros = null)
        {
            mensaje = cadena;
            bool ejecuta = false;

            // A null cadena throws here, since Length is read before any check.
            if (cadena.Length > 0)
            {
                // The native MySQL path writes through Guarda.
                if (UsaMySQLNativo())
                {
                    ejecuta = Guarda(cadena, parametros);
                }
                else
                {



                    DbCommand comando = null;
                    // DataBaseType is read again from configuration rather than from tipo; any
                    // other value leaves comando null.
                    switch (ConfigurationSettings.AppSettings["DataBaseType"].ToString())
                    {
                        case "MySQL":
                            comando = conexionMySQL.CreateCommand();
                            break;
                        case "MSSQL":
                            comando = conexionMSSQL.CreateCommand();
                            break;
                    } 

                    comando.CommandText = cadena;
                    AgregaParametros(comando, parametros);
                    try
                    {
                        
                        // Opening inside the try lets a failed open be reported through mensaje,
                        // and finally closes the connection whether or not the command ran.
                        abreConexion();
                        comando.ExecuteNonQuery();
                        ejecuta = true;
                    }
                    catch (Exception e)
                    {
                        // For example, with Message "Timeout", no inner exception and statement S,
                        // mensaje becomes "Timeout ---  --- S", because a null InnerException
                        // concatenates as empty text.
                        mensaje = e.Message + " --- " + e.InnerException + " --- " + cadena;
                        ejecuta = false;
                    }
                    finally
                    {
                        cerrarConexion();
                    }
                    
                }         
            }
            return ejecuta;
        }
        
        /// <summary>
        /// Returns the rows of sentencia, or an empty table when an error is caught; on error
        /// mensaje holds the error text. On success mensaje is left as cxnBD on the native MySQL
        /// path and as sentencia on the other path.
        /// </summary>
        public DataTable datatableBD(string sentencia)
        {
            DataTable tabla = new DataTable();

            try
            {
                mensaje = cxnBD;

                if (UsaMySQLNativo())
                {

                    tabla = DatosDataTableMysql(sentencia);
 

                }
                else
                {



                    mensaje = sentencia;
                    
                    DbProviderFactory factory = null;
                    string sProveedor = "System.Data.";
                    switch (ConfigurationSettings.AppSettings["DataBaseType"].ToString())
                    {
                        case "MySQL":
                            sProveedor = sProveedor + "Odbc";
                            break;
                        case "MSSQL":
                            sProveedor = sProveedor + "SqlClient";
                            break;
                    }
                    // GetFactory resolves the provider by invariant name, "System.Data.Odbc" or
                    // "System.Data.SqlClient". With any other DataBaseType the name stays
                    // "System.Data.", and the resulting exception lands in the catch.
                    factory = DbProviderFactories.GetFactory(sProveedor);
                    DbCommand sqlCommand = null;
                    sqlCommand = factory.CreateCommand();
                    sqlCommand.CommandText = sentencia;

                    switch (ConfigurationSettings.AppSettings["DataBaseType"].ToString())
                    {
                        case "MySQL":
                            sqlCommand.Connection = conexionMySQL;
                            break;
                        case "MSSQL":
                            sqlCommand.Connection = conexionMSSQL;
                            break;
                    }
                    // Fill opens the connection when it is closed and closes it again afterwards,
                    // so this path does not call abreConexion.
                    DbDataAdapter sqlDataAdapter = factory.CreateDataAdapter();
                    sqlDataAdapter.SelectCommand = sqlCommand;
                    tabla = new DataTable();

                    sqlDataAdapter.Fill(tabla);

                }

            }
            catch (Exception e)
            {
                mensaje = e.Message + " --- " + e.InnerException + " --- " + sentencia;
            }
            return tabla;
        }
        
        /// <summary>
        /// Returns the first column of the last row read as text, or "" when no row comes back or
        /// an error occurs; on error the message goes to mensaje.
        /// </summary>
        public string stringValor(string sentencia)
        {
            string valor = "";

            if (UsaMySQLNativo())
            {

                valor = stringMy(sentencia);


            }
            else
            {

                // Only this path records the statement on success; the native path leaves mensaje
                // unchanged unless it fails.
                mensaje = sentencia;
                    
                DbCommand comando = null;
                switch (ConfigurationSettings.AppSettings["DataBaseType"].ToString())
                {
                    case "MySQL":
                        comando = conexionMySQL.CreateCommand();
                        break;
                    case "MSSQL":
                        comando = conexionMSSQL.CreateCommand();
                        break;
                }

                comando.CommandText = sentencia;
                try
                {

                    abreConexion();
                    DbDataReader leeDatos = comando.ExecuteReader();
                    // Every row overwrites valor, so rows "a", "b", "c" yield "c"; a database NULL
                    // gives "" through DBNull's ToString.
                    while (leeDatos.Read())
                    {
                        valor = leeDatos.GetValue(0).ToString();
                    }
                }
                catch (Exception e)
                {
                    valor = "";
                    mensaje = e.Message + " --- " + e.InnerException + " --- " + sentencia;
                }
                finally
                {                    
                    cerrarConexion();
                }
                    
            }
            return valor;
        }

        /// <summary>
        /// Reads sentencia on a new MySqlConnection built from cxnMySQL's string and loads the
        /// result into a DataTable. On error it returns the table as filled so far and sets mensaje
        /// to the message and e.Source, without the statement.
        /// </summary>
        private DataTable DatosDataTableMysql(string sentencia)
        {
            DataTable tabla = new DataTable();

            try
            {
                using (var connection = new MySqlConnection(cxnMySQL.ConnectionString))
                {
                    if (connection.State == ConnectionState.Closed)
                    {
                        connection.Open();
                        while (connection.State != ConnectionState.Open)
                        {
                            System.Threading.Thread.Sleep(500);
                        }
                    }

                    var command = new MySqlCommand(sentencia, connection);
                    command.CommandType = CommandType.Text;
                    // A timeout of 0 removes the command's time limit, so long queries wait until
                    // the server answers.
                    command.CommandTimeout = 0;
                    MySqlDataReader select = command.ExecuteReader();
                    // Load consumes the reader and takes the table's columns from the result set.
                    tabla.Load(select);

                    if (connection.State == ConnectionState.Open)
                    {
                        connection.Close();
                        while (connection.State != ConnectionState.Closed)
                        {
                            System.Threading.Thread.Sleep(500);
                        }
                    }
                    connection.Dispose();
                }
            }
            catch (Exception e)
            {
                mensaje = e.Message + "  ----  " + e.Source;
            }

            return tabla;
        }

        /// <summary>
        /// Native MySQL counterpart of stringValor with the same last-row rule; errors return ""
        /// and their message goes to mensaje.
        /// </summary>
        private string stringMy(string sentencia)
        {
            string valor = "";

            try
            {
                using (var connection = new MySqlConnection(cxnMySQL.ConnectionString))
                {
                    if (connection.State == ConnectionState.Closed)
                    {
                        connection.Open();
                        while (connection.State != ConnectionState.Open)
                        {
                            System.Threading.Thread.Sleep(500);
                        }
                    }
                    MySqlDataReader read;
                    var command = new MySqlCommand(sentencia, connection);
                    command.CommandType = CommandType.Text;
                    command.CommandTimeout = 0;
                    read = command.ExecuteReader();

                    while (read.Read())
                    {
                        valor = read.GetValue(0).ToString();
                    }

                    if (connection.State == ConnectionState.Open)
                    {
                        connection.Close();
                        while (connection.State != ConnectionState.Closed)
                        {
                            System.Threading.Thread.Sleep(500);
                        }
                    }
                    connection.Dispose();
                }
            }
            catch (Exception e)
            {
                // Unlike stringValor, the error text here carries e.Source and not the statement.
                mensaje = e.Message + "  ----  " + e.Source;
            }

            return valor;
        }

        /// <summary>
        /// Executes a write through ExecuteReader on a fresh native connection and returns true
        /// when nothing throws. On failure mensaje gets the error text followed by the statement.
        /// </summary>
        private bool Guarda(string sentencia, Dictionary<string, object> parametros)
        {

            bool datos = false;
            try
            {
                using (var connection = new MySqlConnection(cxnMySQL.ConnectionString))
                {

                    if (connection.State == ConnectionState.Closed)
                    {
                        connection.Open();
                        while (connection.State != ConnectionState.Open)
                        {
                            System.Threading.Thread.Sleep(500);
                        }
                    }

 
                    var command = new MySqlCommand(sentencia, connection);
                    command.CommandType = CommandType.Text;
                    // Parameters bind by @NAME, from the same dictionary that ejecuta receives.
                    AgregaParametros(command, parametros);
                    // The returned reader is never read; only the execution of the statement is
                    // used.
                    command.ExecuteReader();

                    if (connection.State == ConnectionState.Open)
                    {
                        connection.Close();
                        while (connection.State != ConnectionState.Closed)
                        {
                            System.Threading.Thread.Sleep(500);
                        }
                    }


                    // ClearPool discards pooled connections for this connection string, so the
                    // next native call opens a new physical connection.
                    MySqlConnection.ClearPool(connection);
                }
                // datos becomes true only after the using block ends, so a failure in open,
                // execute or close goes to the catch and returns false.
                datos = true;
            }
            catch (Exception e)
            {
                mensaje = e.Message + " --- " + e.InnerException + " --- " + sentencia;
                datos = false;
            }
            return datos;
            
        }

        
    }    
}

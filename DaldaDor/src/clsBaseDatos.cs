/*
 * Runs SQL against one database, picking the provider from the first three letters of the
 * connection string: ODBC, MySQL Connector or SQL Server. For the ODBC and SQL Server types,
 * ejecuta, stringValor and imagen share one connection field and open and close it around each
 * call through abreConexion and cerrarConexion. For the "MySQLNew" type, each call goes to a
 * private helper that opens a fresh MySqlConnection built from the stored connection string. The
 * static cxnBD gives the parameterless constructor its string, and mensaje keeps the last
 * statement run, replaced by error text when ejecuta or Guarda fails.
 */
using System;
using System.Data;
using System.Data.Odbc;

using System.Data.Common;
using System.Data.SqlClient;
using MySql.Data.MySqlClient;

namespace DaldaDor
{
    class clsBaseDatos
    {
        /// <summary>
        /// Holds the ODBC connection for type "MySQL". ConexionBD replaces it with a factory-made
        /// connection.
        /// </summary>
        DbConnection conexionMySQL;
        /// <summary>
        /// For "MySQLNew", only its ConnectionString is read. Every helper builds its own
        /// connection from it.
        /// </summary>
        MySqlConnection cxnMySQL;

        SqlConnection conexionMSSQL;
        /// <summary>
        /// Set only by ConexionBD, from the database name the open connection reports.
        /// </summary>
        string sNombreBD;

        /// <summary>
        /// An empty value leaves the instance with no connection and tipoBaseDatos as "".
        /// </summary>
        static internal string cxnBD = "";
        /// <summary>
        /// Every constructor call with a non-empty string overwrites this, so it reflects the last
        /// such instance. TipoBaseDatosActual reflects this one.
        /// </summary>
        static internal string TipoBaseDatos = "";
        internal string TipoBaseDatosActual { get { return tipoBaseDatos; } }

        /// <summary>
        /// Holds one of "MySQL", "MySQLNew", "MSSQL" or "", and every switch below branches on it.
        /// </summary>
        string tipoBaseDatos = "";

        internal clsBaseDatos() : this(cxnBD) { }

        internal string mensaje;

        internal clsBaseDatos(string conexion)
        {
            if (!string.IsNullOrEmpty(conexion))
            {
                // The prefix is compared upper-cased. For example, "Server=..." gives "SER"
                // (MSSQL), "Data Source=..." gives "DAT" (MySQLNew) and "DSN=..." gives "DSN"
                // (ODBC). A string shorter than three characters makes Substring throw.
                switch (conexion.Substring(0, 3).ToUpper())
                {
                    case "DSN":
                        conexionMySQL = new OdbcConnection();
                        conexionMySQL.ConnectionString = conexion;
                        tipoBaseDatos = "MySQL";
                        break;
                    case "DAT":
                        cxnMySQL = new MySqlConnection();
                        cxnMySQL.ConnectionString = conexion;
                        tipoBaseDatos = "MySQLNew";
                        break;
                    case "SER":
                        conexionMSSQL = new SqlConnection();
                        conexionMSSQL.ConnectionString = conexion;
                        tipoBaseDatos = "MSSQL";
                        break;
                }

                // This runs even when no case matched, so the static value becomes "".
                TipoBaseDatos = tipoBaseDatos;
            }
        }

        /// <summary>
        /// Builds an ODBC connection through the provider factory whatever tipoBaseDatos is, opens
        /// it once to read the database name into sNombreBD, then closes it. Errors are swallowed
        /// after the close, and tipoBaseDatos is left unchanged.
        /// </summary>
        internal void ConexionBD(String conexion)
        {
            conexionMySQL = null;

            DbProviderFactory factory = null;

            factory = DbProviderFactories.GetFactory("System.Data.Odbc");

            conexionMySQL = factory.CreateConnection();
            conexionMySQL.ConnectionString = conexion;
            try
            {
                conexionMySQL.Open();
                sNombreBD = conexionMySQL.Database.ToString();
                conexionMySQL.Close();
            }
            catch (System.Exception ex)
            {
                conexionMySQL.Close();
            }
        }

        /// <summary>
        /// Returns "S" when open and close both succeed, and "N" on any exception. For "MySQLNew"
        /// or "", both calls do nothing, so the result is "S" without contacting a server.
        /// </summary>
        internal String TestConexion()
        {
            try
            {
                this.abreConexion();
                this.cerrarConexion();
            }
            catch (Exception ex)
            {
                return "N";
            }

            return "S";
        }

        /// <summary>
        /// Waits in 500 ms steps until the shared connection reports Open. Other types fall through
        /// without doing anything.
        /// </summary>
        void abreConexion()
        {
            switch (this.tipoBaseDatos)
            {
                case "MySQL":
                    this.conexionMySQL.Open();
                    while (this.conexionMySQL.State != ConnectionState.Open)
                    {
                        System.Threading.Thread.Sleep(500);
                    }

                    break;
                case "MSSQL":
                    this.conexionMSSQL.Open();
                    while (this.conexionMSSQL.State != ConnectionState.Open)
                    {
                        System.Threading.Thread.Sleep(500);
                    }
                    break;
            }
        }

        /// <summary>
        /// Mirrors abreConexion, polling every 500 ms until the state is Closed.
        /// </summary>
        void cerrarConexion()
        {
            switch (this.tipoBaseDatos)
            {
                case "MySQL":
                    this.conexionMySQL.Close();
                    while (this.conexionMySQL.State != ConnectionState.Closed)
                    {
                        System.Threading.Thread.Sleep(500);
                    }

                    break;
                case "MSSQL":
                    this.conexionMSSQL.Close();
                    while (this.conexionMSSQL.State != ConnectionState.Closed)
                    {
                        System.Threading.Thread.Sleep(500);
                    }
                    break;
            }
        }

        /// <summary>
        /// An empty statement returns false without touching the database. Otherwise the result is
        /// true only when the statement ran without an exception.
        /// </summary>
        internal bool ejecuta(string cadena)
        {
            mensaje = cadena;

            bool lResp = false;

            if (cadena.Length > 0)
            {
                if (this.tipoBaseDatos == "MySQLNew")
                    lResp = Guarda(cadena);
                else
                {
                    DbCommand cmd = null;
                    switch (this.tipoBaseDatos)
                    {
                        case "MySQL":
                            cmd = conexionMySQL.CreateCommand();
                            break;
                        case "MSSQL":
                            cmd = conexionMSSQL.CreateCommand();
                            break;
                    }

                    cmd.CommandText = cadena;

                    try
                    {
                        // The connection is opened inside the try, so a failed open also lands in
                        // the catch, and the finally still runs cerrarConexion.
                        this.abreConexion();

                        cmd.ExecuteNonQuery();

                        lResp = true;
                    }
                    catch (Exception ex1)
                    {
                        // Joins the exception message, the inner exception and the statement with
                        // " --- ", the same layout Guarda uses.
                        mensaje = ex1.Message + " --- " + ex1.InnerException + " --- " + cadena;
                        lResp = false;
                    }
                    finally
                    {
                        this.cerrarConexion();
                    }
                }
            }

            return lResp;
        }

        /// <summary>
        /// Exceptions here are not caught and reach the caller. The "MySQLNew" path returns an
        /// empty table on error instead.
        /// </summary>
        internal DataTable datatableBD(string sentencia)
        {
            DataTable retVar;
            if (this.tipoBaseDatos == "MySQLNew")
                retVar = this.DatosDataTableMysql(sentencia);
            else
            {
                mensaje = sentencia;

                DbProviderFactory factory = null;
                // The provider name is built by suffix, for example "System.Data." plus
                // "SqlClient" for MSSQL.
                string conexionDriver = "System.Data.";

                switch (this.tipoBaseDatos)
                {
                    case "MySQL":
                        conexionDriver += "Odbc";
                        break;
                    case "MSSQL":
                        conexionDriver += "SqlClient";
                        break;
                }

                factory = DbProviderFactories.GetFactory(conexionDriver);

                DbCommand cmd = null;
                cmd = factory.CreateCommand();
                cmd.CommandText = sentencia;
                switch (this.tipoBaseDatos)
                {
                    case "MySQL":
                        cmd.Connection = conexionMySQL;
                        break;
                    case "MSSQL":
                        cmd.Connection = conexionMSSQL;
                        break;
                }

                DbDataAdapter da = factory.CreateDataAdapter();
                da.SelectCommand = cmd;
                retVar = new DataTable("Dato");
                // Fill opens a closed connection and closes it again, which is why abreConexion is
                // not called here.
                da.Fill(retVar);
            }

            return retVar;
        }

        /// <summary>
        /// Returns column 0 of the last row read, converted to text. For example, rows holding 5
        /// and 7 give "7". No rows or any error gives "".
        /// </summary>
        internal string stringValor(string sentencia)
        {
            string lResp = "";

            if (this.tipoBaseDatos == "MySQLNew")
                lResp = this.stringMy(sentencia);
            else
            {
                mensaje = sentencia;

                DbCommand cmd = null;
                switch (this.tipoBaseDatos)
                {
                    case "MySQL":
                        cmd = conexionMySQL.CreateCommand();
                        break;
                    case "MSSQL":
                        cmd = conexionMSSQL.CreateCommand();
                        break;
                }

                cmd.CommandText = sentencia;

                try
                {
                    this.abreConexion();

                    DbDataReader dr = cmd.ExecuteReader();

                    while (dr.Read())
                    {
                        lResp = dr.GetValue(0).ToString();
                    }
                }
                catch (Exception ex1)
                {
                    lResp = "";
                }
                finally
                {
                    this.cerrarConexion();
                }
            }

            return lResp;
        }

        /// <summary>
        /// Returns column 0 of the last row cast to a byte array. No rows, or a failure before any
        /// row is read, gives null.
        /// </summary>
        internal byte[] imagen(string sentencia)
        {
            byte[] lResp = null;

            if (this.tipoBaseDatos == "MySQLNew")
                lResp = this.imagenMy(sentencia);
            else
            {
                mensaje = sentencia;

                DbCommand cmd = null;
                switch (this.tipoBaseDatos)
                {
                    case "MySQL":
                        cmd = conexionMySQL.CreateCommand();
                        break;
                    case "MSSQL":
                        cmd = conexionMSSQL.CreateCommand();
                        break;
                }

                cmd.CommandText = sentencia;

                try
                {
                    this.abreConexion();

                    DbDataReader dr = cmd.ExecuteReader();

                    while (dr.Read())
                    {
                        lResp = (byte[])dr.GetValue(0);
                    }
                }
                catch (Exception ex1)
                {
                }
                finally
                {
                    this.cerrarConexion();
                }
            }

            return lResp;
        }

        /// <summary>
        /// Opens a fresh connection for each call, and CommandTimeout 0 removes the time limit.
        /// Errors are swallowed, so the caller gets an empty or partly loaded table.
        /// </summary>
        DataTable DatosDataTableMysql(string sentencia)
        {
            DataTable dt = new DataTable();
            try
            {
                using (MySqlConnection c = new MySqlConnection(cxnMySQL.ConnectionString))
                {
                    if (c.State == ConnectionState.Closed)
                    {
                        c.Open();
                        while (c.State != ConnectionState.Open)
                        {
                            System.Threading.Thread.Sleep(500);
                        }
                    }

                    MySqlCommand Comando = new MySqlCommand(sentencia, c) { CommandType = CommandType.Text, CommandTimeout =0};
                    MySqlDataReader myReader = Comando.ExecuteReader();
                    // Load reads the whole result set from the reader before the connection is
                    // closed.
                    dt.Load(myReader);

                    if (c.State == ConnectionState.Open)
                    {
                        c.Close();
                        while (c.State != ConnectionState.Closed)
                        {
                            System.Threading.Thread.Sleep(500);
                        }
                    }

                    c.Dispose();
                }
            }
            catch (Exception ex)
            {
            }
            return dt;
        }

        /// <summary>
        /// Uses the same last-row rule as stringValor, returning "" on no rows or on error.
        /// </summary>
        string stringMy(string sentencia)
        {
            string valorRetorno = "";
            try
            {
                using (MySqlConnection c = new MySqlConnection(cxnMySQL.ConnectionString))
                {
                    if (c.State == ConnectionState.Closed)
                    {
                        c.Open();
                        while (c.State != ConnectionState.Open)
                        {
                            System.Threading.Thread.Sleep(500);
                        }
                    }

                    MySqlCommand Comando = new MySqlCommand(sentencia, c) { CommandType = CommandType.Text, CommandTimeout = 0 };
                    MySqlDataReader myReader = Comando.ExecuteReader();

                    while (myReader.Read())
                    {
                        valorRetorno = myReader.GetValue(0).ToString();
                    }

                    if (c.State == ConnectionState.Open)
                    {
                        c.Close();
                        while (c.State != ConnectionState.Closed)
                        {
                            System.Threading.Thread.Sleep(500);
                        }
                    }

                    c.Dispose();
                }
            }
            catch (Exception ex)
            {
            }
            return valorRetorno;
        }

        /// <summary>
        /// Uses the same last-row rule as imagen, with its own connection.
        /// </summary>
        byte[] imagenMy(string sentencia)
        {
            byte[] retorno = null;
            try
            {
                using (MySqlConnection c = new MySqlConnection(this.cxnMySQL.ConnectionString))
                {
                    if (c.State == ConnectionState.Closed)
                    {
                        c.Open();
                        while (c.State != ConnectionState.Open)
                        {
                            System.Threading.Thread.Sleep(500);
                        }
                    }

                    MySqlCommand Comando = new MySqlCommand(sentencia, c) { CommandType = CommandType.Text, CommandTimeout = 0 };
                    MySqlDataReader myReader = Comando.ExecuteReader();


                    while (myReader.Read())
                    {
                        retorno = (byte[])myReader.GetValue(0);
                    }

                    if (c.State == ConnectionState.Open)
                    {
                        c.Close();
                        while (c.State != ConnectionState.Closed)
                        {
                            System.Threading.Thread.Sleep(500);
                        }
                    }

                    c.Dispose();
                }
            }
            catch (Exception ex)
            {
            }
            return retorno;
        }

        /// <summary>
        /// Runs the statement through ExecuteReader on a fresh connection and ignores the reader.
        /// With no CommandTimeout set, the provider's default applies.
        /// </summary>
        bool Guarda(string sentencia)
        {
            bool valorRetorno = false;
            try
            {
                using (MySqlConnection c = new MySqlConnection(cxnMySQL.ConnectionString))
                {
                    if (c.State == ConnectionState.Closed)
                    {
                        c.Open();
                        while (c.State != ConnectionState.Open)
                        {
                            System.Threading.Thread.Sleep(500);
                        }
                    }

                    MySqlCommand Comando = new MySqlCommand(sentencia, c) { CommandType = CommandType.Text };
                    MySqlDataReader myReader = Comando.ExecuteReader();

                    if (c.State == ConnectionState.Open)
                    {
                        c.Close();
                        while (c.State != ConnectionState.Closed)
                        {
                            System.Threading.Thread.Sleep(500);
                        }
                    }

                    // Discards the pooled connections for this connection string, so the next
                    // helper call opens a new physical connection.
                    MySqlConnection.ClearPool(c);
                }

                valorRetorno = true;
            }
            catch (Exception ex)
            {
                // Uses the same message layout as ejecuta, which is how ejecuta reports failures
                // for "MySQLNew".
                mensaje = ex.Message + " --- " + ex.InnerException + " --- " + sentencia;
                valorRetorno = false;
            }
            return valorRetorno;
        }

    }
}

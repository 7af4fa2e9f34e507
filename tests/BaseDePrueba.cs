/*
 * Test helpers that open a new MySQL connection on each call, using the connStringMySQL app
 * setting, to run setup statements or read one value. The assembly attribute turns off parallel
 * test runs, so tests that share ps_pruebas don't interleave their rows.
 */
using System.Configuration;
using MySql.Data.MySqlClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pruebas
{
    /// <summary>Acceso directo a la base ps_pruebas para que cada prueba ponga sus propios renglones.</summary>
    public static class BaseDePrueba
    {
        public static string Cadena => ConfigurationManager.AppSettings["connStringMySQL"];

        public static void Ejecuta(params string[] sentencias)
        {
            using (var cxn = new MySqlConnection(Cadena))
            {
                cxn.Open();
                // Statements run in order on one connection, and an exception stops the remaining
                // ones.
                foreach (string s in sentencias)
                    new MySqlCommand(s, cxn).ExecuteNonQuery();
            }
        }

        public static object Valor(string sentencia)
        {
            using (var cxn = new MySqlConnection(Cadena))
            {
                cxn.Open();
                // Returns the first column of the first row, or null when there are no rows.
                return new MySqlCommand(sentencia, cxn).ExecuteScalar();
            }
        }
    }
}

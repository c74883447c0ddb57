/*
 * Runs one SQL statement per call on a connection from Database.Open(0) that is closed afterwards;
 * Value returns the first column of the first row, or null when no row comes back.
 */
using RepGestionBase;
using System.Data.Odbc;

namespace Parametrage.AppAccess.Tests
{
    public static class Db
    {
        public static void Exec(string sql)
        {
            using (var cnx = Database.Open(0))
            using (var cmd = new OdbcCommand(sql, cnx))
                cmd.ExecuteNonQuery();
        }

        public static object Value(string sql)
        {
            using (var cnx = Database.Open(0))
            using (var cmd = new OdbcCommand(sql, cnx))
                return cmd.ExecuteScalar();
        }
    }
}

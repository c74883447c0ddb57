/*
 * Gives tests raw SQL access to the test database through Database.Open(0), with one connection
 * per call, plus a process-wide source of unique ids.
 */
using RepGestionBase;
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Threading;

namespace Metier.Tests
{
    /// <summary>
    /// Accès direct à la base de test (celle que .ci/run prépare) : chaque test prend ses propres numéros
    /// </summary>
    public static class Db
    {
        /// <summary>
        /// 1,000,000 + (UTC seconds mod 100000) × 1000; at cycle second 42 the first Id is
        /// 1,042,001.
        /// </summary>
        static long _Next = 1000000 + (DateTime.UtcNow.Ticks / 10000000 % 100000) * 1000;

        /// <summary>
        /// The atomic increment gives each caller in the process a different number.
        /// </summary>
        public static long Id() { return Interlocked.Increment(ref _Next); }

        public static void Exec(string sql)
        {
            using (var cnx = Database.Open(0))
            using (var cmd = new OdbcCommand(sql, cnx))
                cmd.ExecuteNonQuery();
        }

        public static List<object[]> Rows(string sql)
        {
            var rows = new List<object[]>();
            using (var cnx = Database.Open(0))
            using (var cmd = new OdbcCommand(sql, cnx))
            using (var r = cmd.ExecuteReader())
                while (r.Read())
                {
                    var row = new object[r.FieldCount];
                    for (int i = 0; i < row.Length; ++i)
                        row[i] = r.IsDBNull(i) ? null : r.GetValue(i);
                    rows.Add(row);
                }
            return rows;
        }

        public static object Value(string sql)
        {
            var rows = Rows(sql);
            // No rows gives null; otherwise the first column of the first row.
            return rows.Count == 0 ? null : rows[0][0];
        }
    }
}

/*
 * Gives business code ODBC access to a PostgreSQL database, together with user parameters, a store
 * cache, API clients and a log. A ContexteMetier opens its own connection on first use through
 * Database.Open, which stores the NUR as a session setting. SQLReader passes rows to a callback
 * through SQLDataReader, which converts values with Database.ConvertTo. SendToReplicateur hands
 * instruction lists to Replicateur.Apply, which runs them in one transaction on that connection
 * and then commits. Column types are cached per table for the life of the process, and Dispose
 * closes the connection so that a later use opens a new one.
 */
using logger;
using RepCommon.Constantes;
using RepGestionBase.Replication;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Globalization;
using TemplateObjet.ProgressTraitment;

namespace RepGestionBase
{
    /// <summary>
    /// Accès à la base : PostgreSQL par ODBC
    /// </summary>
    public static class Database
    {
        /// <summary>
        /// Chaîne de connexion ; la variable d'environnement BACKEND_ODBC la remplace
        /// </summary>
        public static string ConnectionString = Environment.GetEnvironmentVariable("BACKEND_ODBC")
            ?? "Driver={PostgreSQL Unicode};Server=127.0.0.1;Port=5432;Database=backend;Uid=postgres;Pwd=postgres;UseServerSidePrepare=0;BoolsAsChar=0;";

        /// <summary>
        /// Shared by every thread and keyed by the table name exactly as passed. Columns fills each
        /// entry once and nothing clears it, so a schema change is not seen while the process runs.
        /// </summary>
        static readonly ConcurrentDictionary<string, Dictionary<string, Type>> _Columns = new ConcurrentDictionary<string, Dictionary<string, Type>>();

        /// <summary>
        /// Ouvre une connexion dont les clés générées portent le NUR donné
        /// </summary>
        public static OdbcConnection Open(int nur)
        {
            // The caller owns the returned open connection and must dispose it.
            var cnx = new OdbcConnection(ConnectionString);
            cnx.Open();
            // Passing false to set_config keeps backend.nur for the whole session rather than the
            // current transaction, so every later command on this connection sees it.
            using (var cmd = new OdbcCommand("SELECT set_config('backend.nur', ?, false)", cnx))
            {
                // The value goes as invariant-culture text because set_config takes text
                // arguments.
                cmd.Parameters.AddWithValue("nur", nur.ToString(CultureInfo.InvariantCulture));
                cmd.ExecuteNonQuery();
            }
            return cnx;
        }

        /// <summary>
        /// Colonnes d'une table et leur type .NET
        /// </summary>
        public static Dictionary<string, Type> Columns(string table)
        {
            // Under concurrent first calls for the same table, GetOrAdd may run the factory more
            // than once, but only one result is stored.
            return _Columns.GetOrAdd(table, t =>
            {
                // Uses its own short-lived connection opened with NUR 0, not a context connection.
                // LIMIT 0 returns no rows, only the shape of the result.
                using (var cnx = Open(0))
                using (var cmd = new OdbcCommand("SELECT * FROM " + t + " LIMIT 0", cnx))
                using (var reader = cmd.ExecuteReader())
                {
                    // The case-insensitive keys let "DATE_MODIF" match "date_modif". If a column
                    // name repeats, the later column overwrites the earlier entry.
                    var cols = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 0; i < reader.FieldCount; ++i)
                        cols[reader.GetName(i)] = reader.GetFieldType(i);
                    return cols;
                }
            });
        }

        /// <summary>
        /// Convertit une valeur vers le type d'une colonne (les énumérations par leur valeur)
        /// </summary>
        public static object ConvertTo(object value, Type type)
        {
            if (value == null || value is DBNull)
                return null;
            // An enum value becomes its Int64 number before the type checks, so an enum member
            // whose value is 2 goes on as 2L.
            if (value.GetType().IsEnum)
                value = Convert.ToInt64(value);
            // A null target type, or a value that already has the target type, is returned
            // unchanged.
            if (type == null || type.IsInstanceOfType(value))
                return value;
            // A number becomes a member of the target enum even when no member has that value.
            if (type.IsEnum)
                return Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            // Among text booleans, only "1" and "true" in any case give true; "0", "t" and "yes"
            // give false.
            if (type == typeof(bool) && value is string s)
                return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase);
            // Any other pair goes through Convert.ChangeType, which throws when no conversion
            // exists, for example "abc" to int.
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// ODBC placeholders are positional ?, so the names p0, p1 and so on are only labels, and
        /// the order of parameters must match the order of ? in sql. A null parameter becomes
        /// DBNull, and an enum its long value. tr may be null for reads.
        /// </summary>
        internal static OdbcCommand Command(OdbcConnection cnx, OdbcTransaction tr, string sql, IEnumerable<object> parameters)
        {
            var cmd = new OdbcCommand(sql, cnx, tr);
            int n = 0;
            foreach (var p in parameters)
                cmd.Parameters.AddWithValue("p" + n++, p == null ? DBNull.Value : p.GetType().IsEnum ? Convert.ToInt64(p) : p);
            return cmd;
        }
    }

    /// <summary>
    /// Lecteur de résultat : GetString rend null pour NULL et les nombres en texte ; les autres lectures convertissent
    /// </summary>
    public class SQLDataReader
    {
        readonly DbDataReader _Reader;

        internal SQLDataReader(DbDataReader reader) { _Reader = reader; }

        public int FieldCount { get { return _Reader.FieldCount; } }
        public bool IsDBNull(int i) { return _Reader.IsDBNull(i); }
        public int GetOrdinal(string name) { return _Reader.GetOrdinal(name); }
        public object GetValue(int i) { return _Reader.IsDBNull(i) ? null : _Reader.GetValue(i); }

        public string GetString(int i)
        {
            var v = GetValue(i);
            // Non-null values are formatted with the invariant culture, so decimal 1.5 reads as
            // "1.5" on any machine.
            return v == null ? null : Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// NULL yields default(T), so 0, false or DateTime.MinValue can't be told apart from stored
        /// values without IsDBNull. The cast unboxes the result of ConvertTo, which must therefore
        /// be exactly T.
        /// </summary>
        T Get<T>(int i) { return _Reader.IsDBNull(i) ? default(T) : (T)Database.ConvertTo(_Reader.GetValue(i), typeof(T)); }

        public int GetInt32(int i) { return Get<int>(i); }
        public long GetInt64(int i) { return Get<long>(i); }
        public bool GetBoolean(int i) { return Get<bool>(i); }
        public decimal GetDecimal(int i) { return Get<decimal>(i); }
        public DateTime GetDateTime(int i) { return Get<DateTime>(i); }
    }

    /// <summary>
    /// SQLReader reuses one instance for every row, and its reader shows the current row only
    /// during the callback.
    /// </summary>
    public class DataReaderArgs
    {
        public SQLDataReader DataReader { get; internal set; }
    }

    /// <summary>
    /// Un magasin du cache système
    /// </summary>
    public class MagasinInfo
    {
        public long No;
        public int OrdreMagasin;
        public int Code;
        public string Nom;
        public string Ville;
        public string NomSociete;
    }

    public class MagasinsCache
    {
        readonly ContexteMetier _Ctx;
        Dictionary<long, MagasinInfo> _ByNo;

        internal MagasinsCache(ContexteMetier ctx) { _Ctx = ctx; }

        /// <summary>
        /// Magasin par son numéro (null si inconnu) ; reload relit la table
        /// </summary>
        public MagasinInfo GetByNo(long? no, bool reload)
        {
            // The new map is built in a local variable and assigned only after the read, so a
            // failing read leaves the previous map in place.
            if (_ByNo == null || reload)
            {
                var byNo = new Dictionary<long, MagasinInfo>();
                _Ctx.SQLReader("SELECT no_magasin, ordre_magasin, code_magasin, nom, ville, t_nomsociete FROM magasin", d =>
                {
                    var r = d.DataReader;
                    // If no_magasin repeats, the last row read wins.
                    byNo[r.GetInt64(0)] = new MagasinInfo() { No = r.GetInt64(0), OrdreMagasin = r.GetInt32(1), Code = r.GetInt32(2), Nom = r.GetString(3), Ville = r.GetString(4), NomSociete = r.GetString(5) };
                });
                _ByNo = byNo;
            }
            MagasinInfo m;
            // A null number or an unknown number gives null.
            return no != null && _ByNo.TryGetValue(no.Value, out m) ? m : null;
        }
    }

    public class SystemCache
    {
        public MagasinsCache Magasins { get; private set; }
        internal SystemCache(ContexteMetier ctx) { Magasins = new MagasinsCache(ctx); }
    }

    /// <summary>
    /// Comportements propres au poste
    /// </summary>
    public class LocalComportement
    {
        /// <summary>les transferts entre sociétés différentes passent par le dépôt</summary>
        public bool OptionsRRTParDepot;
    }

    /// <summary>
    /// Paramètres de l'utilisateur
    /// </summary>
    public class UserParams
    {
        /// <summary>
        /// Formatted through ProcedureFormatage.PMagasin, code 12 and name "Nord" give "12 - Nord".
        /// </summary>
        public const string DefaultFormatMagasin = "{1} - {2}";

        public string FormatMagasin = DefaultFormatMagasin;
        public Dictionary<string, bool> Options = new Dictionary<string, bool>();
        public LocalComportement LocalComportement = new LocalComportement();
        public SystemCache SystemCache { get; private set; }

        internal UserParams(ContexteMetier ctx) { SystemCache = new SystemCache(ctx); }

        public bool GetBool(string name)
        {
            bool v;
            // A missing option reads as false.
            return Options.TryGetValue(name, out v) && v;
        }
    }

    /// <summary>
    /// Utilisateur connecté
    /// </summary>
    public class Utilisateur
    {
        public string Nom;
        public long No_Profil;
    }

    /// <summary>
    /// Le réplicateur : applique les instructions à la base, en une transaction ; il connaît l'utilisateur connecté
    /// </summary>
    public static class Replicateur
    {
        /// <summary>
        /// Static, so it is shared by every context. It starts with the operating-system user name
        /// and No_Profil 0.
        /// </summary>
        public static Utilisateur CurrentUser = new Utilisateur() { Nom = Environment.UserName };

        internal static void Apply(OdbcConnection cnx, Instructions instructions, ULog logs, RepPriorities priority, JobTypes jobType)
        {
            // If any instruction throws, Commit is skipped and disposing the transaction rolls
            // back all instructions in the list.
            using (var tr = cnx.BeginTransaction())
            {
                instructions.Execute(new InstructionRunner(cnx, tr));
                tr.Commit();
            }
            // The log line is written only after the commit. The count is the number of
            // instructions, not the number of rows changed.
            logs.Info("réplicateur : {0} instruction(s) {1} appliquée(s), priorité {2}", instructions.Count, jobType, priority);
        }
    }

    /// <summary>
    /// Clients des API du service, réglés par BACKEND_API_URL (adresse du serveur) et BACKEND_API_KEY (« uid/secret » ou « uid/secret/cléPartagée »)
    /// </summary>
    public class ApiClients
    {
        /// <summary>
        /// Read once, when the type is initialized.
        /// </summary>
        public static string Url = Environment.GetEnvironmentVariable("BACKEND_API_URL") ?? "http://127.0.0.1:5080/";
        public static string Key = Environment.GetEnvironmentVariable("BACKEND_API_KEY") ?? "";

        /// <summary>
        /// Holds one client per requested type for each ApiClients instance.
        /// </summary>
        readonly Dictionary<Type, RepClient.Api.IApiClient> _Clients = new Dictionary<Type, RepClient.Api.IApiClient>();

        public T GetApi<T>() where T : RepClient.Api.IApiClient, new()
        {
            RepClient.Api.IApiClient client;
            if (!_Clients.TryGetValue(typeof(T), out client))
            {
                client = new T();
                client.Init(new Uri(new Uri(Url), client.GetRootPath()));
                // "u/s" sets credentials u and s with no shared key, and "u/s/k" adds k. An empty
                // key splits into one part, so no credentials are set. Any parts after the third
                // are ignored.
                var key = Key.Split('/');
                if (key.Length >= 2)
                    client.SetCredentials(key[0], key[1], key.Length > 2 ? key[2] : null);
                // A client is cached only after Init and SetCredentials have returned.
                _Clients[typeof(T)] = client;
            }
            return (T)client;
        }
    }

    /// <summary>
    /// Contexte d'un traitement métier : base, journal, avancement, paramètres
    /// </summary>
    public class ContexteMetier : IDisposable
    {
        OdbcConnection _Connection;

        /// <summary>magasin du poste</summary>
        public string RepNoMagasin;
        /// <summary>numéro unique de réplication du poste (bits bas des clés créées)</summary>
        public int NUR;
        public bool IsTLR;
        public bool IsSegmentation;
        public HashSet<long> MagasinsSegmentation = new HashSet<long>();
        public UserParams UserParams { get; private set; }
        public Progression ProgressTraitment { get; } = new Progression();
        public ApiClients APIs { get; } = new ApiClients();
        public ULog Logs { get; private set; }

        public ContexteMetier(string repNoMagasin = "1", int nur = 1, ULog logs = null)
        {
            RepNoMagasin = repNoMagasin;
            NUR = nur;
            // Without a given log, the context writes to a "metier" operation of the application
            // log.
            Logs = logs ?? ULog.AppLog.CreateLogOperation("metier");
            // Created last because the store cache it builds reads through this context.
            UserParams = new UserParams(this);
        }

        internal OdbcConnection Connection
        {
            get
            {
                // The connection is opened with the NUR in force at first use, so changing NUR
                // afterwards does not affect an open connection.
                if (_Connection == null)
                    _Connection = Database.Open(NUR);
                return _Connection;
            }
        }

        class LogScope : IDisposable
        {
            readonly ContexteMetier _Ctx;
            readonly ULog _Previous;
            /// <summary>
            /// Each scope restores the log it saw when it was created, so nested scopes must end in
            /// the reverse order of creation.
            /// </summary>
            public LogScope(ContexteMetier ctx, string name) { _Ctx = ctx; _Previous = ctx.Logs; ctx.Logs = _Previous.CreateLogOperation(name); }
            public void Dispose() { _Ctx.Logs = _Previous; }
        }

        /// <summary>
        /// Journal d'une opération : Logs le désigne jusqu'à la fin du using
        /// </summary>
        public IDisposable UseLog(string name)
        {
            return new LogScope(this, name);
        }

        /// <summary>
        /// Exécute la requête et appelle action pour chaque ligne
        /// </summary>
        public void SQLReader(string sql, Action<DataReaderArgs> action, params object[] parameters)
        {
            // Cancellation is checked once before the query, not for each row.
            ProgressTraitment.Stats.CheckCancel();
            using (var cmd = Database.Command(Connection, null, sql, parameters))
            using (var reader = cmd.ExecuteReader())
            {
                var args = new DataReaderArgs() { DataReader = new SQLDataReader(reader) };
                // The action runs once per row and never runs when the result is empty.
                while (reader.Read())
                    action(args);
            }
        }

        public void SendToReplicateur(Instruction instruction, RepPriorities priority, JobTypes jobType)
        {
            SendToReplicateur(new Instructions() { instruction }, priority, jobType);
        }

        /// <summary>
        /// Le réplicateur applique les instructions à la base, dans une transaction
        /// </summary>
        public void SendToReplicateur(Instructions instructions, RepPriorities priority, JobTypes jobType)
        {
            // Runs synchronously on this context's connection; priority and jobType are only
            // written to the log.
            Replicateur.Apply(Connection, instructions, Logs, priority, jobType);
        }

        public void Dispose()
        {
            // Clearing the field lets the next access to Connection open a fresh connection.
            _Connection?.Dispose();
            _Connection = null;
        }
    }
}

/*
 * Builds the rows of a business object, loads them, checks them and saves them together,
 * optionally inside one transaction. The constructor of CMetier asks the subclass for its
 * TClassTable rows through NewClass; Load fills the rows whose table matches a ChampWhere, and
 * Sauvegarde raises EvAvantSauvegarde, runs ListCheckData, then has each row insert or update
 * itself through an InstructionRunner. BeginTransation stores a single TransactionMetier that
 * Sauvegarde, SauvegardeParBlock and TransactionScalar share; it must be opened before the latter
 * two are called, and Commit or RollBack closes it and clears it.
 */
using RepCommon;
using RepCommon.Constantes;
using RepGestionBase;
using RepGestionBase.Replication;
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Linq;
using System.Reflection;

namespace RepMetier
{
    /// <summary>
    /// Condition de chargement d'une table
    /// </summary>
    public class ChampWhere
    {
        public string Table { get; private set; }
        public string Where { get; private set; }
        public string OrderBy { get; private set; }
        /// <summary>valeurs des '?' de la condition</summary>
        public object[] Parameters { get; private set; }

        /// <summary>
        /// Where is pasted as is into the SELECT built by TClassTable.Load and Parameters bind to
        /// its '?' in order; a null or empty OrderBy leaves out the ORDER BY clause.
        /// </summary>
        public ChampWhere(string table, string where, string orderBy, params object[] parameters)
        {
            Table = table;
            Where = where;
            OrderBy = orderBy;
            Parameters = parameters;
        }
    }

    /// <summary>
    /// Préfixe des messages des erreurs que renvoie ListCheckData
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ErreurAttribut : Attribute
    {
        /// <summary>
        /// Sauvegarde reads this from the ListCheckData method of the concrete type and puts it in
        /// front of each error number.
        /// </summary>
        public string Message { get; private set; }
        public ErreurAttribut(string message) { Message = message; }
    }

    /// <summary>
    /// Comportements forcés d'une table
    /// </summary>
    public class Comportement
    {
        public Dictionary<string, TypeRW> Forces { get; } = new Dictionary<string, TypeRW>();

        public void Force(TypeRW typeRW, string comportement)
        {
            // Assigning through the indexer means forcing the same behaviour again replaces the
            // earlier mode instead of throwing.
            Forces[comportement] = typeRW;
        }
    }

    public class ConstructionEventArgs : EventArgs
    {
        public TRefTable Parent { get; internal set; }
        public TClassTable Table { get; internal set; }
    }

    /// <summary>
    /// Référence d'une table : son nom, sa clé no_&lt;table&gt;, ses comportements
    /// </summary>
    public class TRefTable
    {
        public string TableName { get; private set; }
        /// <summary>
        /// Derived from the table name, for example "article" gives "no_article"; Save uses it for
        /// RETURNING, for the UPDATE's WHERE and to keep the key out of the written columns.
        /// </summary>
        public string KeyColumn { get { return "no_" + TableName; } }
        public Comportement Comportement { get; } = new Comportement();

        /// <summary>déclenché à la construction de chaque ligne de cette table</summary>
        public event EventHandler<ConstructionEventArgs> EvConstruction;

        public TRefTable(string tableName)
        {
            TableName = tableName;
        }

        internal void RaiseConstruction(TClassTable table)
        {
            // Handlers run inside the TClassTable constructor, after Parent, Ref and the column
            // map are set but before any value is loaded.
            EvConstruction?.Invoke(this, new ConstructionEventArgs() { Parent = this, Table = table });
        }
    }

    /// <summary>
    /// Une ligne d'une table : valeurs par colonne, converties au type de la colonne
    /// </summary>
    public class TClassTable
    {
        readonly Dictionary<string, object> _Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Column types of the table, used by the indexer to reject unknown columns and convert
        /// assigned values, and by Save to convert the returned key.
        /// </summary>
        readonly Dictionary<string, Type> _Columns;

        public TClassTable Parent { get; private set; }
        public TRefTable Ref { get; private set; }
        /// <summary>
        /// Chooses INSERT or UPDATE in Save; it becomes false once Load finds a row or Save inserts
        /// one.
        /// </summary>
        public bool IsNew { get; private set; } = true;

        public TClassTable(TClassTable parent, TRefTable refTable, CMetier.ContexteCMetier contexte)
        {
            Parent = parent;
            Ref = refTable;
            _Columns = Database.Columns(refTable.TableName);
            refTable.RaiseConstruction(this);
        }

        public dynamic this[string column]
        {
            get
            {
                object v;
                // Returns null both for a column never set and for one loaded as NULL.
                return _Values.TryGetValue(column, out v) ? v : null;
            }
            set
            {
                Type type;
                // Only assignments are checked and converted; values read by Load are stored as
                // the reader returns them.
                if (!_Columns.TryGetValue(column, out type))
                    throw new ArgumentException(string.Format("la colonne {0} n'existe pas dans la table {1}", column, Ref.TableName));
                _Values[column] = Database.ConvertTo(value, type);
            }
        }

        internal bool Load(OdbcConnection cnx, ChampWhere where)
        {
            // LIMIT 1 keeps a single row: when OrderBy is given it decides which matching row that
            // is.
            var sql = "SELECT * FROM " + Ref.TableName + " WHERE " + where.Where + (string.IsNullOrEmpty(where.OrderBy) ? "" : " ORDER BY " + where.OrderBy) + " LIMIT 1";
            using (var cmd = Database.Command(cnx, null, sql, where.Parameters))
            using (var reader = cmd.ExecuteReader())
            {
                // With no match the previous values and IsNew are left as they were.
                if (!reader.Read())
                    return false;
                // Clearing drops values from an earlier load or assignment, so only the columns of
                // the row read remain.
                _Values.Clear();
                for (int i = 0; i < reader.FieldCount; ++i)
                    _Values[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                IsNew = false;
                return true;
            }
        }

        internal void Save(InstructionRunner runner)
        {
            // The key column and every column whose name starts with "t_" are never written; for
            // example values no_article, no_critmod and t_libelle give only the no_critmod field.
            var fields = _Values.Where(kv => !kv.Key.Equals(Ref.KeyColumn, StringComparison.OrdinalIgnoreCase) && !kv.Key.StartsWith("t_")).Select(kv => new Field(kv.Key, kv.Value)).ToList();
            var p = new List<object>();
            if (IsNew)
            {
                // With no field to write, DEFAULT VALUES still creates the row so it gets a key.
                var sql = fields.Count == 0 ? "INSERT INTO " + Ref.TableName + " DEFAULT VALUES" : InstructionRunner.Insert(Ref.TableName, fields, p);
                // The key column must be in the column map, since its type is read with the
                // dictionary indexer to convert the returned number.
                _Values[Ref.KeyColumn] = Database.ConvertTo(runner.Scalar(sql + " RETURNING " + Ref.KeyColumn, p), _Columns[Ref.KeyColumn]);
                IsNew = false;
            }
            else if (fields.Count > 0)
            {
                // An existing row with no writable field sends nothing to the database.
                var sql = "UPDATE " + Ref.TableName + " SET " + string.Join(", ", fields.Select(f => InstructionRunner.Set(f, p))) + " WHERE " + Ref.KeyColumn + " = ?";
                // The key's '?' follows all the SET parameters, so it is added last.
                p.Add(_Values[Ref.KeyColumn]);
                runner.Execute(sql, p);
            }
        }
    }

    /// <summary>
    /// Événements d'une transaction entre contextes
    /// </summary>
    public class InterContexteTransaction
    {
        /// <summary>déclenché à la clôture (Commit), avant la validation, dans la transaction</summary>
        public event EventHandler EvCloture;

        internal void RaiseCloture(object sender) { EvCloture?.Invoke(sender, EventArgs.Empty); }
    }

    /// <summary>
    /// Transaction d'un objet métier
    /// </summary>
    public class TransactionMetier
    {
        internal OdbcConnection Connection;
        internal OdbcTransaction Transaction;
        internal bool OwnConnection;
        /// <summary>
        /// Tells Commit whether to raise EvCloture; OwnConnection likewise tells Close whether to
        /// dispose the connection.
        /// </summary>
        internal bool RaiseCloture;
        internal ContexteMetier Contexte;
        public InterContexteTransaction InterContexteTransaction { get; } = new InterContexteTransaction();
    }

    /// <summary>
    /// Objet métier : une ou plusieurs lignes de tables, chargées, contrôlées et sauvegardées ensemble
    /// </summary>
    public abstract class CMetier
    {
        /// <summary>
        /// Contexte de construction des lignes d'un objet métier
        /// </summary>
        public class ContexteCMetier
        {
            public CMetier Metier { get; private set; }
            public ContexteCMetier(CMetier metier) { Metier = metier; }
        }

        readonly TClassTable[] _Tables;
        /// <summary>
        /// At most one transaction at a time: set by BeginTransation, cleared by Close.
        /// </summary>
        TransactionMetier _Transaction;

        /// <summary>la sauvegarde se fait dans une transaction du client</summary>
        public bool TransactionClient { get; set; }
        public RepPriorities RepPriorities { get; set; } = RepPriorities.Normal;
        public JobTypes JobTypes { get; set; } = JobTypes.Aucun;

        /// <summary>déclenché au début de chaque sauvegarde</summary>
        public event EventHandler EvAvantSauvegarde;

        protected CMetier()
        {
            // NewClass runs before the subclass constructor body, so overrides cannot rely on
            // state set there.
            _Tables = NewClass(null, new ContexteCMetier(this));
        }

        protected abstract TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier);

        /// <summary>
        /// Contrôle avant sauvegarde : la liste des numéros d'erreur, vide si tout va bien
        /// </summary>
        public virtual List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            return new List<int>();
        }

        public void Load(ContexteMetier ctx, ChampWhere where)
        {
            // Every row of the matching table loads the same first row; rows of other tables stay
            // unchanged.
            foreach (var t in _Tables.Where(t => t.Ref.TableName == where.Table))
                t.Load(ctx.Connection, where);
        }

        /// <summary>
        /// Sauvegarde les lignes de l'objet, après contrôle ; avec TransactionClient, dans une transaction validée ici
        /// </summary>
        public void Sauvegarde(ContexteMetier ctx)
        {
            // Raised before the check, so handlers can change values that ListCheckData will see.
            EvAvantSauvegarde?.Invoke(this, EventArgs.Empty);
            var erreurs = ListCheckData(ctx);
            if (erreurs.Count > 0)
            {
                // Errors 12 and 40 with prefix "E" give the message "E12\nE40"; without the
                // attribute the numbers stand alone.
                var prefix = GetType().GetMethod("ListCheckData")?.GetCustomAttribute<ErreurAttribut>()?.Message ?? "";
                throw new InvalidOperationException(string.Join("\n", erreurs.Select(e => prefix + e)));
            }
            // A transaction is opened here only if none is open and TransactionClient is set;
            // otherwise the open one is joined, or the rows are written on ctx.Connection without
            // a transaction.
            bool ownTransaction = _Transaction == null && TransactionClient;
            if (ownTransaction)
                BeginTransation(ctx, false, false);
            try
            {
                var runner = _Transaction != null ? new InstructionRunner(_Transaction.Connection, _Transaction.Transaction) : new InstructionRunner(ctx.Connection, null);
                foreach (var t in _Tables)
                    t.Save(runner);
                // A transaction opened by the caller is left open for the caller to commit.
                if (ownTransaction)
                    Commit();
            }
            catch
            {
                if (ownTransaction)
                    RollBack();
                // The rollback only undoes a transaction opened here; the exception is rethrown
                // either way.
                throw;
            }
        }

        /// <summary>
        /// Ouvre la transaction de l'objet
        /// </summary>
        /// <param name="connexionPropre">vrai : sur une connexion à elle, pour tenir plusieurs transactions à la fois</param>
        /// <param name="cloture">vrai : EvCloture est déclenché au Commit</param>
        public TransactionMetier BeginTransation(ContexteMetier ctx, bool connexionPropre, bool cloture)
        {
            if (_Transaction != null)
                throw new InvalidOperationException("une transaction est déjà ouverte");
            var t = new TransactionMetier() { OwnConnection = connexionPropre, RaiseCloture = cloture, Contexte = ctx };
            // A separate connection is opened from ctx.NUR and disposed by Close, so other
            // transactions can stay open on the context connection.
            t.Connection = connexionPropre ? Database.Open(ctx.NUR) : ctx.Connection;
            t.Transaction = t.Connection.BeginTransaction();
            _Transaction = t;
            return t;
        }

        /// <summary>
        /// Exécute les instructions dans la transaction, par blocs de maxByBlock
        /// </summary>
        public void SauvegardeParBlock(int maxByBlock, Instructions instructions, string[] magasins = null, JobTypes jobtype = JobTypes.Aucun)
        {
            if (_Transaction == null)
                throw new InvalidOperationException("aucune transaction ouverte");
            if (jobtype != JobTypes.Aucun)
                JobTypes = jobtype;
            var runner = new InstructionRunner(_Transaction.Connection, _Transaction.Transaction);
            // l'enregistrement est la dernière étape du traitement
            var stats = _Transaction.Contexte.ProgressTraitment.Stats;
            // Progress goes to the last step, sized by the instruction count: with 3 steps it is
            // step 2, with none it is step 0.
            stats.ChangeToStep(Math.Max(stats.Steps.Count - 1, 0), instructions.Count);
            // maxByBlock must be above zero for i to advance; with 100 and 250 instructions the
            // blocks hold 100, 100 and 50, and progress reads 100, 200, 250.
            for (int i = 0; i < instructions.Count; i += maxByBlock)
            {
                var block = new Instructions();
                block.AddRange(instructions.Skip(i).Take(maxByBlock));
                block.Execute(runner);
                stats.CurrentNbMade += block.Count;
            }
        }

        /// <summary>
        /// Requête exécutée dans la transaction de l'objet ; rend la première colonne de la première ligne
        /// </summary>
        protected object TransactionScalar(string sql, params object[] parameters)
        {
            if (_Transaction == null)
                throw new InvalidOperationException("aucune transaction ouverte");
            // Parameters bind to the '?' of sql in order, inside the open transaction.
            return new InstructionRunner(_Transaction.Connection, _Transaction.Transaction).Scalar(sql, parameters.ToList());
        }

        public void Commit()
        {
            var t = _Transaction;
            if (t == null)
                return;
            // Raised before the commit, so handler writes are committed with the rest; if a
            // handler throws, nothing is committed and the transaction stays open.
            if (t.RaiseCloture)
                t.InterContexteTransaction.RaiseCloture(this);
            t.Transaction.Commit();
            Close(t);
        }

        public void RollBack()
        {
            var t = _Transaction;
            if (t == null)
                return;
            // Close runs even if Rollback throws, so the object can open a new transaction
            // afterwards.
            try { t.Transaction.Rollback(); }
            finally { Close(t); }
        }

        void Close(TransactionMetier t)
        {
            // Cleared before disposing, so a failure while disposing still leaves no transaction
            // recorded.
            _Transaction = null;
            t.Transaction.Dispose();
            if (t.OwnConnection)
                t.Connection.Dispose();
        }
    }
}

using logger;
using RepCommon.Constantes;
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Linq;
using System.Text.RegularExpressions;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Une colonne et sa valeur ; IsNumeric : la valeur est une expression SQL écrite telle quelle
    /// </summary>
    public class Field
    {
        public string Name { get; private set; }
        public object Value { get; set; }
        public bool IsNumeric { get; set; }

        public Field(string name, object value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>
        /// Expression SQL de la valeur : un paramètre, ou l'expression elle-même
        /// </summary>
        internal string Sql(List<object> parameters)
        {
            if (IsNumeric)
                return Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture);
            // une valeur vide vaut NULL (numéro pas encore connu)
            parameters.Add(Value is string s && s == "" ? null : Value);
            return "?";
        }
    }

    /// <summary>
    /// Champ dont la valeur est remplie par une instruction précédente (numéro créé)
    /// </summary>
    public class MagicField : Field
    {
        public MagicField(string name, object value) : base(name, value) { }
    }

    /// <summary>
    /// Champ de mise à jour : l'opérateur combine la colonne et la valeur ("+" ajoute)
    /// </summary>
    public class UField : Field
    {
        public string Operator { get; private set; }

        public UField(string name, object value, string op) : base(name, value)
        {
            Operator = op;
        }
    }

    public class Fields : List<Field>
    {
    }

    /// <summary>
    /// Exécution des instructions sur une connexion et une transaction
    /// </summary>
    public class InstructionRunner
    {
        internal readonly OdbcConnection Connection;
        internal readonly OdbcTransaction Transaction;

        internal InstructionRunner(OdbcConnection cnx, OdbcTransaction tr)
        {
            Connection = cnx;
            Transaction = tr;
        }

        internal int Execute(string sql, List<object> parameters)
        {
            using (var cmd = Database.Command(Connection, Transaction, sql, parameters))
                return cmd.ExecuteNonQuery();
        }

        internal object Scalar(string sql, List<object> parameters)
        {
            using (var cmd = Database.Command(Connection, Transaction, sql, parameters))
                return cmd.ExecuteScalar();
        }

        internal static string Set(Field f, List<object> parameters)
        {
            var value = f.Sql(parameters);
            if (f is UField u)
                return f.Name + " = COALESCE(" + f.Name + ", 0) " + u.Operator + " " + value;
            return f.Name + " = " + value;
        }

        internal static string Insert(string table, IEnumerable<Field> fields, List<object> parameters)
        {
            var list = fields.ToList();
            return "INSERT INTO " + table + " (" + string.Join(", ", list.Select(f => f.Name)) + ") VALUES (" + string.Join(", ", list.Select(f => f.Sql(parameters))) + ")";
        }
    }

    /// <summary>
    /// Instruction de réplication
    /// </summary>
    public abstract class Instruction
    {
        public string Table { get; protected set; }

        /// <summary>vrai : une mise à jour qui ne touche aucune ligne est une erreur</summary>
        public bool Erreur { get; set; } = true;

        internal abstract void Execute(InstructionRunner runner);

        protected void Check(int count)
        {
            if (count == 0 && Erreur)
                throw new InvalidOperationException(string.Format("{0} : aucune ligne de la table {1} n'a été modifiée", GetType().Name, Table));
        }
    }

    public class Instructions : List<Instruction>
    {
        internal void Execute(InstructionRunner runner)
        {
            foreach (var ins in this)
                ins.Execute(runner);
        }
    }

    /// <summary>
    /// Insertion d'une ligne
    /// </summary>
    public class InsInsertMagic : Instruction
    {
        readonly Field[] _Fields;

        public InsInsertMagic(string table, params Field[] fields)
        {
            Table = table;
            _Fields = fields;
        }

        internal override void Execute(InstructionRunner runner)
        {
            var p = new List<object>();
            runner.Execute(InstructionRunner.Insert(Table, _Fields, p), p);
        }
    }

    /// <summary>
    /// Mise à jour d'une ligne par son numéro (colonne no_&lt;table&gt;)
    /// </summary>
    public class InsUpdateMagic : Instruction
    {
        readonly Field[] _Fields;
        readonly string _No;

        public InsUpdateMagic(string table, Field[] fields, string no)
        {
            Table = table;
            _Fields = fields;
            _No = no;
        }

        internal override void Execute(InstructionRunner runner)
        {
            var p = new List<object>();
            var sql = "UPDATE " + Table + " SET " + string.Join(", ", _Fields.Select(f => InstructionRunner.Set(f, p))) + " WHERE no_" + Table + " = ?";
            p.Add(_No);
            Check(runner.Execute(sql, p));
        }
    }

    /// <summary>
    /// Mise à jour des lignes qui vérifient une condition ; {0}, {1}.. y désignent les champs de condition
    /// </summary>
    public class InsUpdateConditionMagic : Instruction
    {
        readonly Field[] _Fields;
        readonly string _Condition;
        readonly Field[] _ConditionFields;

        /// <summary>vrai : date_modif est aussi mise à jour quand la table a cette colonne</summary>
        public bool MAJUpdate { get; set; } = true;

        public InsUpdateConditionMagic(string table, Field[] fields, string condition, params Field[] conditionFields)
        {
            Table = table;
            _Fields = fields;
            _Condition = condition;
            _ConditionFields = conditionFields;
        }

        internal override void Execute(InstructionRunner runner)
        {
            var p = new List<object>();
            var sets = _Fields.Select(f => InstructionRunner.Set(f, p)).ToList();
            if (MAJUpdate && Database.Columns(Table).ContainsKey("date_modif"))
                sets.Add("date_modif = now()");
            // chaque {n} devient un paramètre, dans l'ordre où il apparaît
            var where = Regex.Replace(_Condition, @"\{(\d+)\}", m => _ConditionFields[int.Parse(m.Groups[1].Value)].Sql(p));
            Check(runner.Execute("UPDATE " + Table + " SET " + string.Join(", ", sets) + " WHERE " + where, p));
        }
    }

    /// <summary>
    /// Insère la ligne la première fois, la met à jour ensuite : les Field forment la clé, les UField la mise à jour
    /// </summary>
    public class InstInsertToUpdateMagic : Instruction
    {
        readonly Fields _Fields;

        /// <summary>vrai : la mise à jour se fait aussi sur le serveur maître</summary>
        public bool ForceUpdateMaster { get; set; } = true;

        public InstInsertToUpdateMagic(string table, Fields fields)
        {
            Table = table;
            _Fields = fields;
        }

        internal override void Execute(InstructionRunner runner)
        {
            var keys = _Fields.Where(f => !(f is UField)).ToList();
            var updates = _Fields.OfType<UField>().ToList();
            var p = new List<object>();
            var sql = "UPDATE " + Table + " SET " + string.Join(", ", updates.Select(f => InstructionRunner.Set(f, p)))
                + " WHERE " + string.Join(" AND ", keys.Select(f => f.Name + " = " + f.Sql(p)));
            if (runner.Execute(sql, p) == 0)
            {
                p.Clear();
                runner.Execute(InstructionRunner.Insert(Table, _Fields, p), p);
            }
        }
    }

    /// <summary>
    /// Crée l'article (modèle, taille, magasin) s'il n'existe pas, sans prix, et remplit le MagicField no_article de son numéro
    /// </summary>
    public class InstArticleSansPrix : Instruction
    {
        readonly string _NoCritMod, _NoMagasin, _NoLibTaille;

        public Fields Fields { get; } = new Fields();

        public InstArticleSansPrix(string noCritMod, string noMagasin, string noLibTaille)
        {
            Table = "article";
            _NoCritMod = noCritMod;
            _NoMagasin = noMagasin;
            _NoLibTaille = noLibTaille;
        }

        internal override void Execute(InstructionRunner runner)
        {
            var p = new List<object>() { _NoCritMod, _NoMagasin, _NoLibTaille };
            var no = runner.Scalar("SELECT no_article FROM article WHERE no_critmod = ? AND no_magasin = ? AND no_libtaille = ?", p);
            if (no == null || no is DBNull)
                no = runner.Scalar("INSERT INTO article (no_critmod, no_magasin, no_libtaille) VALUES (?, ?, ?) RETURNING no_article", p);
            foreach (var f in Fields.OfType<MagicField>().Where(f => f.Name == "no_article"))
                f.Value = no;
        }
    }

    /// <summary>
    /// Contexte du réplicateur pour les services
    /// </summary>
    public class ContexteReplicateur : IDisposable
    {
        OdbcConnection _Connection;

        public int NUR { get; private set; }
        public ULog Logs { get; private set; }

        public ContexteReplicateur(int nur = 1, ULog logs = null)
        {
            NUR = nur;
            Logs = logs ?? ULog.AppLog.CreateLogOperation("replicateur");
        }

        public void SendToReplicateur(Instruction instruction, RepPriorities priority, JobTypes jobType)
        {
            SendToReplicateur(new Instructions() { instruction }, priority, jobType);
        }

        public void SendToReplicateur(Instructions instructions, RepPriorities priority, JobTypes jobType)
        {
            if (_Connection == null)
                _Connection = Database.Open(NUR);
            Replicateur.Apply(_Connection, instructions, Logs, priority, jobType);
        }

        public void Dispose()
        {
            _Connection?.Dispose();
        }
    }
}

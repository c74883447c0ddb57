/*
 * Builds a SELECT from the [AutoSql] members of T and runs it one page at a time. AutoSqlQuery
 * resolves each member's expression once, in its constructor, by replacing {name} placeholders
 * with the alias that table gets in FROM. It also rewrites @@Name references in the WHERE text and
 * keeps a case-insensitive name-to-expression map that later serves sort requests. PagedQuery.Run
 * first issues a count over the same FROM, WHERE and GROUP BY, then the page query. It fills each
 * row into a new T by column position, in Members order.
 */
using RepGestionBase;
using RepGestionSQL.AutoSql;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using TemplateObjet.API;

namespace WebServiceCore.SQL
{
    /// <summary>
    /// Requête générée d'après les champs [AutoSql] de T
    /// </summary>
    public class AutoSqlQuery<T> where T : IAutoSql, new()
    {
        /// <summary>
        /// Champs système, utilisables par @@Nom dans une condition
        /// </summary>
        public static readonly Dictionary<string, string> SystemFields = new Dictionary<string, string>()
        {
            { "CodeMagasin", "{magasin}.code_magasin" },
        };

        public string From { get; private set; }
        public string Where { get; private set; }
        public string GroupBy { get; private set; }
        public string OrderBy { get; private set; }
        /// <summary>champs supplémentaires "Nom=expression;..." ; les champs système les remplacent</summary>
        public string OverrideFields { get; private set; }

        /// <summary>
        /// Members in the order reflection returns them; this order is both the SELECT column order
        /// and the reader index used in Run, so the two must stay aligned.
        /// </summary>
        internal readonly List<KeyValuePair<MemberInfo, string>> Members = new List<KeyValuePair<MemberInfo, string>>();
        readonly Dictionary<string, string> _Expressions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public AutoSqlQuery(string from, string where, string groupBy, string orderBy, string overrideFields)
        {
            From = from;
            GroupBy = groupBy;
            OrderBy = orderBy;
            OverrideFields = overrideFields;
            // {table} : l'alias de la table dans la clause FROM, sinon son nom
            var aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Example: "article as a join magasin as m" maps article to a and magasin to m; a
            // table written without 'as' gets no entry, and its {name} falls back to the name
            // itself.
            foreach (Match m in Regex.Matches(from, @"\b(\w+)\s+as\s+(\w+)\b", RegexOptions.IgnoreCase))
                aliases[m.Groups[1].Value] = m.Groups[2].Value;
            Func<string, string> resolve = e => Regex.Replace(e, @"\{(\w+)\}", m => aliases.TryGetValue(m.Groups[1].Value, out var a) ? a : m.Groups[1].Value);

            foreach (var part in (overrideFields ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Each part must hold '='; without one, IndexOf gives -1 and Substring(0, -1)
                // throws. Example: "Prix=sum({ligne}.prix)" stores Prix as sum(l.prix) when ligne
                // is aliased l.
                var eq = part.IndexOf('=');
                _Expressions[part.Substring(0, eq).Trim()] = resolve(part.Substring(eq + 1).Trim());
            }
            foreach (var kv in SystemFields)
                _Expressions[kv.Key] = resolve(kv.Value);
            foreach (var member in typeof(T).GetMembers(BindingFlags.Public | BindingFlags.Instance).Where(m => m is FieldInfo || m is PropertyInfo))
            {
                var attr = member.GetCustomAttribute<AutoSqlAttribute>();
                if (attr == null)
                    continue;
                var expr = resolve(attr.Expression);
                Members.Add(new KeyValuePair<MemberInfo, string>(member, expr));
                _Expressions[member.Name] = expr;
            }
            // @@Nom : l'expression du champ
            Where = Regex.Replace(where ?? "", @"@@(\w+)", m =>
            {
                string e;
                // Example: with magasin aliased m, "@@CodeMagasin = 'A1'" becomes "m.code_magasin
                // = 'A1'"; an unknown name makes the constructor fail.
                if (!_Expressions.TryGetValue(m.Groups[1].Value, out e))
                    throw new ArgumentException("champ inconnu : " + m.Value);
                return e;
            });
        }

        internal string Expression(string name)
        {
            string e;
            if (!_Expressions.TryGetValue(name, out e))
                throw new ArgumentException("champ de tri inconnu : " + name);
            return e;
        }
    }

    /// <summary>
    /// Exécution paginée d'une AutoSqlQuery
    /// </summary>
    public static class PagedQuery<T> where T : IAutoSql, new()
    {
        public static PagedResult<T> Run(ContexteMetier ctx, AutoSqlQuery<T> query, PagerConfig pager)
        {
            // The count and the page share this tail, so both see the same rows; a blank Where or
            // GroupBy is left out.
            var from = " FROM " + query.From + (string.IsNullOrWhiteSpace(query.Where) ? "" : " WHERE " + query.Where)
                + (string.IsNullOrWhiteSpace(query.GroupBy) ? "" : " GROUP BY " + query.GroupBy);
            var result = new PagedResult<T>();
            // Wrapping the query in a subquery makes the total the number of grouped rows when
            // GROUP BY is set, not the number of raw rows.
            ctx.SQLReader("SELECT count(*) FROM (SELECT 1" + from + ") AS q", d => result.Total = d.DataReader.GetInt64(0));

            var sql = "SELECT " + string.Join(", ", query.Members.Select(m => m.Value)) + from;
            var order = query.OrderBy;
            if (pager != null && !string.IsNullOrEmpty(pager.Sort))
                order = query.Expression(pager.Sort.TrimStart('-')) + (pager.Sort.StartsWith("-") ? " DESC" : "");
            if (!string.IsNullOrEmpty(order))
                sql += " ORDER BY " + order;
            if (pager != null)
                sql += " LIMIT " + Math.Max(pager.PageSize, 1) + " OFFSET " + (Math.Max(pager.Page, 1) - 1) * Math.Max(pager.PageSize, 1);
            ctx.SQLReader(sql, d =>
            {
                var item = new T();
                for (int i = 0; i < query.Members.Count; ++i)
                {
                    var member = query.Members[i].Key;
                    var type = member is FieldInfo f ? f.FieldType : ((PropertyInfo)member).PropertyType;
                    // The value is converted to the underlying type of a Nullable, so a column
                    // read into an int? member is converted to int.
                    var value = Database.ConvertTo(d.DataReader.GetValue(i), Nullable.GetUnderlyingType(type) ?? type);
                    // A null read into a non-nullable value type becomes that type's default (0,
                    // false), so SetValue gets a value it accepts; nullable and reference members
                    // keep null.
                    if (value == null && type.IsValueType && Nullable.GetUnderlyingType(type) == null)
                        value = Activator.CreateInstance(type);
                    if (member is FieldInfo fi)
                        fi.SetValue(item, value);
                    else
                        ((PropertyInfo)member).SetValue(item, value);
                }
                result.Items.Add(item);
            });
            return result;
        }
    }
}

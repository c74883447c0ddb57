using System;

namespace RepGestionSQL.AutoSql
{
    /// <summary>
    /// Objet dont les champs marqués [AutoSql] sont lus par une requête générée
    /// </summary>
    public interface IAutoSql
    {
    }

    /// <summary>
    /// Expression SQL d'un champ ; {table} désigne l'alias de cette table dans la clause FROM
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class AutoSqlAttribute : Attribute
    {
        public string Expression { get; private set; }

        public AutoSqlAttribute(string expression)
        {
            Expression = expression;
        }
    }
}

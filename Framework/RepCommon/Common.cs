using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RepGestionBase;

namespace RepCommon
{
    /// <summary>
    /// Mode d'accès d'un comportement de table
    /// </summary>
    public enum TypeRW
    {
        LectureEcriture,
        Lecture,
        Ecriture
    }

    /// <summary>
    /// Mise en forme des données affichées
    /// </summary>
    public static class ProcedureFormatage
    {
        /// <summary>
        /// Désignation d'un magasin d'après le format des paramètres utilisateur
        /// ({0} ordre, {1} code, {2} nom, {3} ville, {4} société)
        /// </summary>
        public static object PMagasin(UserParams userParams, string format, int ordreMagasin, int codeMagasin, string nom, string ville, string nomSociete)
        {
            return string.Format(format ?? userParams?.FormatMagasin ?? UserParams.DefaultFormatMagasin, ordreMagasin, codeMagasin, nom, ville, nomSociete).Trim();
        }

        public static object PMagasin(UserParams userParams, string format, int codeMagasin, string nom, string ville, string nomSociete)
        {
            return PMagasin(userParams, format, 0, codeMagasin, nom, ville, nomSociete);
        }
    }

    public static class StringSQL
    {
        /// <summary>
        /// Contenu d'une clause IN : nombres tels quels, textes entre apostrophes
        /// </summary>
        public static string GenerationIN(IEnumerable values)
        {
            var parts = new List<string>();
            foreach (var v in values)
            {
                if (v is string s)
                    parts.Add("'" + s.Replace("'", "''") + "'");
                else
                    parts.Add(System.Convert.ToString(v, CultureInfo.InvariantCulture));
            }
            return string.Join(",", parts);
        }
    }

    public static class ExtensionsChaine
    {
        /// <summary>
        /// Joint les textes non vides
        /// </summary>
        public static string SansChaineVide(this IEnumerable<string> values, string separator = " / ")
        {
            return string.Join(separator, values.Where(v => !string.IsNullOrWhiteSpace(v)));
        }
    }
}

namespace RepCommon.Constantes
{
    /// <summary>
    /// Priorité des envois au réplicateur
    /// </summary>
    public enum RepPriorities
    {
        Normal,
        Preview,
        Background
    }

    /// <summary>
    /// Type de travail envoyé au réplicateur
    /// </summary>
    public enum JobTypes
    {
        Aucun,
        Barre,
        Inventaire,
        Mouvement
    }
}

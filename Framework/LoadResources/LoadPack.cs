using System;

namespace LoadResources
{
    /// <summary>
    /// Pack de ressources : les textes du programme sont écrits dans la langue de référence,
    /// le pack les rend tels quels lorsqu'aucune traduction n'est chargée.
    /// </summary>
    public static class LoadPack
    {
        public static string Translate(string text)
        {
            return text;
        }

        public static string StringFormat(string format, params object[] args)
        {
            format = Translate(format);
            if (args == null || args.Length == 0)
                return format;
            return string.Format(format, args);
        }
    }

    /// <summary>
    /// Accès au pack de ressources depuis les textes
    /// </summary>
    public static class LoadPackExtensions
    {
        public static string Translate(this string text)
        {
            return LoadPack.Translate(text);
        }

        public static string StringFormat(this string format, params object[] args)
        {
            return LoadPack.StringFormat(format, args);
        }
    }

    /// <summary>
    /// Exception dont le message est issu du pack de ressources
    /// </summary>
    public class LException : Exception
    {
        public LException(Exception inner, string format, params object[] args)
            : base(LoadPack.StringFormat(format, args), inner)
        {
        }
    }
}

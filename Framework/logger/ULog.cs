using System;
using System.Collections.Generic;

namespace logger
{
    /// <summary>
    /// Niveau d'un message du journal
    /// </summary>
    public enum ULogLevel
    {
        Info,
        Warning,
        Error
    }

    /// <summary>
    /// Un message du journal
    /// </summary>
    public class ULogEntry
    {
        public DateTime Date;
        public ULogLevel Level;
        public string Message;
        public Exception Exception;

        public override string ToString()
        {
            return string.Format("{0:yyyy-MM-dd HH:mm:ss} [{1}] {2}{3}", Date, Level, Message, Exception == null ? "" : " : " + Exception.Message);
        }
    }

    /// <summary>
    /// Contenu d'un journal d'opération, tel qu'il est rendu à l'appelant
    /// </summary>
    public class ULogInfo
    {
        public string Name;
        public List<ULogEntry> Entries = new List<ULogEntry>();
    }

    /// <summary>
    /// Journal de l'application et de ses opérations
    /// </summary>
    public class ULog
    {
        /// <summary>
        /// Journal de l'application : écrit sur la sortie d'erreur
        /// </summary>
        public static readonly ULog AppLog = new ULog("Application", null);

        private readonly List<ULogEntry> _Entries = new List<ULogEntry>();
        private readonly ULog _Parent;

        public string Name { get; private set; }

        public ULog(string name, ULog parent = null)
        {
            Name = name;
            _Parent = parent;
        }

        /// <summary>
        /// Crée le journal d'une opération, dont les messages sont aussi reportés dans ce journal
        /// </summary>
        public ULog CreateLogOperation(string name)
        {
            return new ULog(name, this);
        }

        public void Info(string format, params object[] args) { Write(ULogLevel.Info, null, format, args); }
        public void Info(Exception ex, string format, params object[] args) { Write(ULogLevel.Info, ex, format, args); }
        public void Warning(string format, params object[] args) { Write(ULogLevel.Warning, null, format, args); }
        public void Warning(Exception ex, string format, params object[] args) { Write(ULogLevel.Warning, ex, format, args); }
        public void Error(string format, params object[] args) { Write(ULogLevel.Error, null, format, args); }
        public void Error(Exception ex, string format, params object[] args) { Write(ULogLevel.Error, ex, format, args); }

        private void Write(ULogLevel level, Exception ex, string format, object[] args)
        {
            var entry = new ULogEntry()
            {
                Date = DateTime.Now,
                Level = level,
                Message = args == null || args.Length == 0 ? format : string.Format(format, args),
                Exception = ex
            };
            Add(entry);
        }

        private void Add(ULogEntry entry)
        {
            if (_Parent != null)
            {
                lock (_Entries)
                    _Entries.Add(entry);
                _Parent.Add(new ULogEntry() { Date = entry.Date, Level = entry.Level, Message = "[" + Name + "] " + entry.Message, Exception = entry.Exception });
            }
            else
            {
                // le journal de l'application ne garde rien en mémoire
                Console.Error.WriteLine(entry.ToString());
            }
        }

        /// <summary>
        /// Renvoi les messages écrits dans ce journal
        /// </summary>
        public ULogInfo GetUlogInfo()
        {
            lock (_Entries)
                return new ULogInfo() { Name = Name, Entries = new List<ULogEntry>(_Entries) };
        }
    }
}

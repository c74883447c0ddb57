/*
 * Holds the per-listen-point counters, a record per live connection and the authentication-failure
 * guard. HttpServerSlot adds to IOStats fields with Interlocked, and the public getters read them
 * with Interlocked.Read, so 64-bit values are never torn. Copy builds a snapshot marked
 * IsSnapshot. HttpGuard counts failures for each address and asks the server to ban it once the
 * limit is reached.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace EmbeddedHttpServer.Core
{
    /// <summary>
    /// Chiffres d'utilisation d'un point d'écoute
    /// </summary>
    public class IOStats
    {
        /// <summary>
        /// Internal fields rather than properties, so HttpServerSlot can pass them by ref to
        /// Interlocked.Add.
        /// </summary>
        internal long _Connections, _Requests, _BytesReceived, _BytesSent;

        public string ListenPoint { get; internal set; }
        public long Connections { get { return Interlocked.Read(ref _Connections); } }
        public long Requests { get { return Interlocked.Read(ref _Requests); } }
        public long BytesReceived { get { return Interlocked.Read(ref _BytesReceived); } }
        public long BytesSent { get { return Interlocked.Read(ref _BytesSent); } }
    }

    /// <summary>
    /// Statistiques par point d'écoute
    /// </summary>
    public class IOStatsCollection
    {
        readonly ConcurrentDictionary<string, IOStats> _Stats = new ConcurrentDictionary<string, IOStats>();

        /// <summary>
        /// Vrai pour une copie figée (renvoyée par Copy)
        /// </summary>
        public bool IsSnapshot { get; private set; }

        public IOStatsCollection(bool isSnapshot)
        {
            IsSnapshot = isSnapshot;
        }

        public IOStats GetOrCreateForLAD(ListenAddressDirective lad)
        {
            var key = lad.ToString();
            return _Stats.GetOrAdd(key, k => new IOStats() { ListenPoint = k });
        }

        public IOStats this[string listenPoint]
        {
            get { IOStats s; return _Stats.TryGetValue(listenPoint, out s) ? s : null; }
        }

        public IOStatsCollection Copy()
        {
            var copy = new IOStatsCollection(true);
            foreach (var kv in _Stats)
                copy._Stats[kv.Key] = new IOStats() { ListenPoint = kv.Key, _Connections = kv.Value.Connections, _Requests = kv.Value.Requests, _BytesReceived = kv.Value.BytesReceived, _BytesSent = kv.Value.BytesSent };
            return copy;
        }
    }

    /// <summary>
    /// Une connexion en cours
    /// </summary>
    public class HttpUsage
    {
        public IPEndPoint RemoteEndPoint { get; internal set; }
        public IPEndPoint LocalEndPoint { get; internal set; }
        public bool IsSSL { get; internal set; }
        public System.DateTime Since { get; internal set; }
        /// <summary>chemin de la requête en cours, null entre deux requêtes</summary>
        public string CurrentPath { get; internal set; }
        public long Requests { get; internal set; }
        /// <summary>
        /// Volatile because CloseClients sets it from another thread while the connection loop
        /// reads it.
        /// </summary>
        internal volatile bool CloseRequested;
    }

    /// <summary>
    /// Garde du serveur : une adresse qui échoue trop souvent à s'authentifier est bannie
    /// </summary>
    public class HttpGuard
    {
        readonly HttpServer _Server;
        readonly ConcurrentDictionary<string, int> _Failures = new ConcurrentDictionary<string, int>();

        public int MaxFailures { get; private set; }
        public int BanMinutes { get; private set; }

        public HttpGuard(HttpServer server, int maxFailures, int banMinutes)
        {
            _Server = server;
            MaxFailures = maxFailures;
            BanMinutes = banMinutes;
        }

        internal void RegisterFailure(IPAddress address)
        {
            // AddOrUpdate is atomic per key: the first failure stores 1, and each later one adds
            // 1.
            var n = _Failures.AddOrUpdate(address.ToString(), 1, (k, o) => o + 1);
            // Example: with MaxFailures 3, the third failure bans the address for BanMinutes. The
            // counter is removed, so counting starts again from zero after the ban.
            if (n >= MaxFailures)
            {
                int trash;
                _Failures.TryRemove(address.ToString(), out trash);
                _Server.BanIP(address, System.TimeSpan.FromMinutes(BanMinutes));
            }
        }
    }

    /// <summary>
    /// Gestionnaire de sessions que l'hôte confie au serveur
    /// </summary>
    public class HttpSessionsManager
    {
    }
}

using System.IO;
using System.Net;

namespace EmbeddedHttpServer.Core
{
    /// <summary>
    /// Configuration du serveur HTTP
    /// </summary>
    public class HttpConfig
    {
        /// <summary>
        /// Adresses et ports d'écoute
        /// </summary>
        public ListenAddressDirective[] BindAddresses = new ListenAddressDirective[] { new ListenAddressDirective(IPAddress.Any, 8080, false) };

        /// <summary>
        /// Port de base du service (l'écoute SSL automatique cherche à partir de ce port + 443)
        /// </summary>
        public int DefaultServicePort = 8080;

        /// <summary>
        /// Dossier des certificats (pfx)
        /// </summary>
        public string SSLCertsStorePath = Path.Combine(Directory.GetCurrentDirectory(), "certs");
    }

    /// <summary>
    /// Une adresse d'écoute
    /// </summary>
    public class ListenAddressDirective
    {
        public IPAddress Address { get; private set; }
        public int Port { get; private set; }
        public bool SSL { get; private set; }

        public ListenAddressDirective(IPAddress address, int port, bool ssl)
        {
            Address = address;
            Port = port;
            SSL = ssl;
        }

        public override string ToString()
        {
            return (SSL ? "https://" : "http://") + new IPEndPoint(Address, Port).ToString();
        }
    }
}

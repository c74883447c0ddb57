using EmbeddedHttpServer.Constants;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace EmbeddedHttpServer.Core
{
    /// <summary>
    /// Requête HTTP reçue
    /// </summary>
    public class HttpRequest
    {
        public string Method;
        public string Version;
        /// <summary>chemin, décodé, sans la requête</summary>
        public string Path;
        /// <summary>arguments de la requête, décodés</summary>
        public Dictionary<string, string> Query = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public byte[] Body = new byte[0];
        public IPEndPoint RemoteEndPoint;
        public bool IsSSL;

        public string GetHeader(string name)
        {
            string v;
            return Headers.TryGetValue(name, out v) ? v : null;
        }
    }

    /// <summary>
    /// Réponse HTTP en construction : le corps est gardé jusqu'à son envoi
    /// </summary>
    public class HttpResponse
    {
        MemoryStream _Body = new MemoryStream();

        public HttpStatusCode StatusCode { get; private set; }
        public string ContentType { get; private set; }
        public int CacheDuration { get; private set; }
        public HttpZipTransferPolicy ZipPolicy = HttpZipTransferPolicy.Never;
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public HttpResponse()
        {
            ConfigureResponseString("", "text/plain; charset=utf-8", HttpStatusCode.NoContent);
        }

        /// <summary>
        /// Prépare la réponse et renvoi le flux où écrire son corps
        /// </summary>
        /// <param name="cacheDuration">durée de cache en secondes (0 : pas de cache)</param>
        public Stream ConfigureResponseStream(string contentType, HttpStatusCode statusCode = HttpStatusCode.OK, int cacheDuration = 0)
        {
            ContentType = contentType;
            StatusCode = statusCode;
            CacheDuration = cacheDuration;
            _Body = new MemoryStream();
            return _Body;
        }

        public void ConfigureResponseString(string content, string contentType, HttpStatusCode statusCode = HttpStatusCode.OK)
        {
            using (var s = ConfigureResponseStream(contentType, statusCode))
            {
                var buffer = Encoding.UTF8.GetBytes(content ?? "");
                s.Write(buffer, 0, buffer.Length);
            }
        }

        internal byte[] GetBody()
        {
            return _Body.ToArray();
        }
    }
}

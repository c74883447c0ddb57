/*
 * Serves content registered at a path. Each subclass only supplies a source stream: a caller's
 * delegate, an assembly manifest resource, or a file reopened on every request. The shared
 * ProcessStream copies that stream into the response with the resource's content type, cache
 * duration and gzip policy. When no content type is given, it comes from the file extension
 * through a fixed table, falling back to application/octet-stream. ResourceDirectory turns
 * wildcard paths into anchored, case-insensitive regexes and keeps them sorted longest path first,
 * so Fetch returns the most specific match.
 */
using EmbeddedHttpServer.Constants;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;

namespace EmbeddedHttpServer.Core
{
    /// <summary>
    /// Ressource exposée par le serveur sur un chemin
    /// </summary>
    public abstract class HttpResource
    {
        public string Path { get; private set; }
        public string ContentType { get; protected set; }
        public bool CacheNeverExpire { get; private set; }
        public HttpZipTransferPolicy ZipPolicy { get; private set; }

        protected HttpResource(string path, string contentType, bool cacheNeverExpire, HttpZipTransferPolicy zipPolicy)
        {
            // Backslashes become forward slashes, so a path written Windows-style compares equal
            // to request paths and to the duplicate check in ResourceDirectory.Add.
            Path = path.Replace('\\', '/');
            ContentType = contentType;
            CacheNeverExpire = cacheNeverExpire;
            ZipPolicy = zipPolicy;
        }

        /// <summary>
        /// Construit la réponse à la requête
        /// </summary>
        public abstract void Process(HttpRequest request, HttpResponse response);

        /// <summary>
        /// Recopie le flux dans la réponse
        /// </summary>
        protected void ProcessStream(HttpResponse response, Stream source)
        {
            // Both streams are disposed even if the copy throws. MemoryStream.ToArray still works
            // on a closed stream, so HttpResponse.GetBody can read the body afterwards. 31536000
            // seconds is 365 days; 0 makes WriteResponseAsync send "no-cache".
            using (source)
            using (var output = response.ConfigureResponseStream(ContentType, HttpStatusCode.OK, CacheNeverExpire ? 31536000 : 0))
                source.CopyTo(output);
            // A new HttpResponse starts with policy Never, so only responses built through this
            // method take part in gzip.
            response.ZipPolicy = ZipPolicy;
        }

        /// <summary>
        /// Keys include the leading dot and match case-insensitively, so ".HTML" and ".html" give
        /// the same type.
        /// </summary>
        static readonly Dictionary<string, string> _ContentTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".html", "text/html; charset=utf-8" }, { ".htm", "text/html; charset=utf-8" },
            { ".css", "text/css; charset=utf-8" }, { ".js", "application/javascript; charset=utf-8" },
            { ".json", "application/json; charset=utf-8" }, { ".txt", "text/plain; charset=utf-8" },
            { ".xml", "text/xml; charset=utf-8" }, { ".svg", "image/svg+xml" },
            { ".png", "image/png" }, { ".gif", "image/gif" }, { ".jpg", "image/jpeg" }, { ".jpeg", "image/jpeg" },
            { ".ico", "image/x-icon" }, { ".pdf", "application/pdf" }, { ".zip", "application/zip" },
            { ".map", "application/json; charset=utf-8" }, { ".woff", "font/woff" }, { ".woff2", "font/woff2" },
        };

        /// <summary>
        /// Type MIME d'après l'extension (avec son point)
        /// </summary>
        public static string GetContentTypeFromFileExtension(string extension)
        {
            string ct;
            // Path.GetExtension returns "" for a name with no extension; "" is not in the table,
            // so such files fall through to octet-stream like a null extension.
            if (extension != null && _ContentTypes.TryGetValue(extension, out ct))
                return ct;
            return "application/octet-stream";
        }
    }

    /// <summary>
    /// Ressource dont le contenu est donné par un flux
    /// </summary>
    public class HttpResourceFromStream : HttpResource
    {
        readonly Func<Stream> _StreamProvider;

        public HttpResourceFromStream(string path, string contentType, Func<Stream> streamProvider, bool cacheNeverExpire, HttpZipTransferPolicy zipPolicy)
            : base(path, contentType, cacheNeverExpire, zipPolicy)
        {
            _StreamProvider = streamProvider;
        }

        public override void Process(HttpRequest request, HttpResponse response)
        {
            // The delegate is called once per request, and ProcessStream disposes what it returns,
            // so it must hand out a new stream each time.
            ProcessStream(response, _StreamProvider());
        }
    }

    /// <summary>
    /// Ressource embarquée dans un assembly
    /// </summary>
    public class HttpResourceFromManifest : HttpResource
    {
        readonly string _ResourceName;
        readonly Assembly _Assembly;

        public HttpResourceFromManifest(string path, string resourceName, Assembly assembly, string contentType, bool cacheNeverExpire, HttpZipTransferPolicy zipPolicy)
            : base(path, contentType ?? GetContentTypeFromFileExtension(System.IO.Path.GetExtension(resourceName)), cacheNeverExpire, zipPolicy)
        {
            _ResourceName = resourceName;
            // A null assembly means this library's own assembly.
            _Assembly = assembly ?? typeof(HttpResourceFromManifest).Assembly;
        }

        public override void Process(HttpRequest request, HttpResponse response)
        {
            // GetManifestResourceStream gives null for an unknown name. The exception thrown here
            // reaches the catch in HttpServerSlot.ProcessAsync, which builds the exception page.
            var stream = _Assembly.GetManifestResourceStream(_ResourceName);
            if (stream == null)
                throw new FileNotFoundException("ressource introuvable", _ResourceName);
            ProcessStream(response, stream);
        }
    }

    /// <summary>
    /// Ressource lue sur le disque à chaque requête
    /// </summary>
    public class HttpResourceFromFile : HttpResource
    {
        readonly string _FileName;

        public HttpResourceFromFile(string path, string fileName, string contentType)
            : base(path, contentType ?? GetContentTypeFromFileExtension(System.IO.Path.GetExtension(fileName)), false, HttpZipTransferPolicy.Auto)
        {
            _FileName = fileName;
        }

        public override void Process(HttpRequest request, HttpResponse response)
        {
            // The file is opened on every request, so edits on disk show up at once. A missing
            // file throws and is handled like any other processing exception.
            ProcessStream(response, File.OpenRead(_FileName));
        }
    }

    /// <summary>
    /// Ressources dont le chemin contient des jokers '*'
    /// </summary>
    public class ResourceDirectory
    {
        readonly List<KeyValuePair<Regex, HttpResource>> _Resources = new List<KeyValuePair<Regex, HttpResource>>();

        public void Add(HttpResource resource)
        {
            var regex = new Regex("^" + Regex.Escape(resource.Path).Replace("\\*", ".*") + "$", RegexOptions.IgnoreCase);
            lock (_Resources)
            {
                // Adding a path that is already present replaces the old entry; the comparison is
                // exact and case-sensitive.
                _Resources.RemoveAll(kv => kv.Value.Path == resource.Path);
                _Resources.Add(new KeyValuePair<Regex, HttpResource>(regex, resource));
                // le chemin le plus long (le plus précis) d'abord
                _Resources.Sort((a, b) => b.Value.Path.Length.CompareTo(a.Value.Path.Length));
            }
        }

        /// <summary>
        /// Scans under the same lock as Add. After the longest-first sort, the first match wins.
        /// List.Sort is not stable, so the order among equal-length paths is not defined. Null
        /// means no resource matched, and the slot answers 404.
        /// </summary>
        public HttpResource Fetch(string path)
        {
            lock (_Resources)
                foreach (var kv in _Resources)
                    if (kv.Key.IsMatch(path))
                        return kv.Value;
            return null;
        }
    }
}

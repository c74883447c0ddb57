/*
 * Runs one listening endpoint. RunAsync accepts TCP clients in a loop and starts HandleClientAsync
 * for each on the thread pool. HandleClientAsync turns away banned addresses, records an HttpUsage
 * in _Clients and wraps the stream in SSL, or sniffs plain traffic so non-HTTP clients go to a
 * compatibility handler. It then reads requests with RequestReader, resolves them in ProcessAsync
 * and writes them with WriteResponseAsync until the connection should close. Start must precede
 * RunAsync. BeginStop sets _Stopping, stops the listener and closes tracked sockets, so pending
 * accepts and reads throw and both loops end. Counters in the shared IOStats change atomically,
 * and only when the server has statistics enabled.
 */
using EmbeddedHttpServer.Constants;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace EmbeddedHttpServer.Core
{
    /// <summary>
    /// Un point d'écoute du serveur : accepte les connexions, lit les requêtes HTTP/1.1 et y répond
    /// </summary>
    internal class HttpServerSlot
    {
        readonly HttpServer _Server;
        readonly TcpListener _Listener;
        readonly IOStats _Stats;
        /// <summary>
        /// HttpUsage does not override equality, so each connection's own instance is its key. This
        /// lets CloseClients and BeginStop reach the sockets and CollectUsages list live
        /// connections.
        /// </summary>
        readonly ConcurrentDictionary<HttpUsage, TcpClient> _Clients = new ConcurrentDictionary<HttpUsage, TcpClient>();
        /// <summary>
        /// Volatile because BeginStop writes it from one thread while the accept loop and every
        /// connection task read it.
        /// </summary>
        volatile bool _Stopping;

        public bool IsSSL { get; private set; }

        public HttpServerSlot(HttpServer server, TcpListener listener, bool isSSL, IOStats stats)
        {
            _Server = server;
            _Listener = listener;
            IsSSL = isSSL;
            _Stats = stats;
        }

        public IPEndPoint LocalEndPoint
        {
            // Reports null once stopping has begun, even though the listener object still exists.
            get { return _Stopping ? null : _Listener.LocalEndpoint as IPEndPoint; }
        }

        public void Start()
        {
            _Listener.Start();
        }

        public async Task RunAsync()
        {
            while (!_Stopping)
            {
                TcpClient client;
                try
                {
                    // AcceptTcpClientAsync throws once the listener is stopped; the catch uses
                    // _Stopping to tell that from a real error.
                    client = await _Listener.AcceptTcpClientAsync().ConfigureAwait(false);
                }
                catch (Exception xx)
                {
                    if (_Stopping)
                        break;
                    _Server.Logs.Warning(xx, "erreur à l'acceptation d'une connexion");
                    // Any other accept error is logged and the loop keeps listening.
                    continue;
                }
                // Not awaited. HandleClientAsync catches its own exceptions, so a failing
                // connection cannot stop the accept loop.
                _ = Task.Run(() => HandleClientAsync(client));
            }
        }

        public void BeginStop()
        {
            _Stopping = true;
            // Stop may throw if the listener is already stopped; that is ignored, since stopping
            // is the goal.
            try { _Listener.Stop(); } catch { }
            // Closing a socket makes its pending read throw, which sends that connection through
            // its catch and finally.
            foreach (var c in _Clients.Values)
                c.Close();
        }

        /// <summary>
        /// Ferme les connexions de l'adresse
        /// </summary>
        /// <param name="afterCurrentRequest">vrai : une requête en cours s'achève avant la fermeture</param>
        public void CloseClients(IPAddress address, bool afterCurrentRequest)
        {
            foreach (var kv in _Clients)
            {
                // Matches on address alone, so every port from that host is affected.
                if (kv.Key.RemoteEndPoint.Address.Equals(address))
                {
                    // A non-null CurrentPath means a request is being processed. The flag is
                    // checked after that response is written, so the client still gets its answer.
                    if (afterCurrentRequest && kv.Key.CurrentPath != null)
                        kv.Key.CloseRequested = true;
                    else
                        kv.Value.Close();
                }
            }
        }

        public void CollectUsages(List<HttpUsage> usages)
        {
            usages.AddRange(_Clients.Keys);
        }

        /// <summary>
        /// Receives a reference to an IOStats field. Interlocked.Add keeps concurrent connections
        /// from losing updates.
        /// </summary>
        void Count(ref long figure, long value)
        {
            if (_Server._UseStatistics)
                System.Threading.Interlocked.Add(ref figure, value);
        }

        async Task HandleClientAsync(TcpClient client)
        {
            var remote = (IPEndPoint)client.Client.RemoteEndPoint;
            // A non-null result closes the socket before it is tracked or counted.
            if (_Server.GetIsBanned(remote.Address) != null)
            {
                client.Close();
                return;
            }
            var usage = new HttpUsage() { RemoteEndPoint = remote, LocalEndPoint = (IPEndPoint)client.Client.LocalEndPoint, IsSSL = IsSSL, Since = DateTime.UtcNow };
            _Clients[usage] = client;
            Count(ref _Stats._Connections, 1);
            // Becomes true when a compatibility handler takes ownership of the socket; the finally
            // block then leaves it open.
            bool handedOver = false;
            try
            {
                NetworkStream netStream = client.GetStream();
                Stream stream = netStream;
                var reader = new RequestReader();
                if (IsSSL)
                {
                    var cert = _Server.SSLCertificate;
                    // With no certificate the connection is dropped: returning runs the finally,
                    // which closes the client.
                    if (cert == null)
                        return;
                    var ssl = new SslStream(netStream, false);
                    // A failed handshake throws and ends the connection through the catch.
                    await ssl.AuthenticateAsServerAsync(cert).ConfigureAwait(false);
                    stream = ssl;
                }
                else
                {
                    // un client qui ne parle pas HTTP est confié aux gestionnaires de compatibilité
                    await reader.FillAsync(netStream).ConfigureAwait(false);
                    // A single read returning zero bytes means the client closed before sending
                    // anything.
                    if (reader.Length == 0)
                        return;
                    if (!reader.StartsLikeHttp())
                    {
                        // The bytes already read are copied and passed on, so the handler sees the
                        // stream from its first byte.
                        handedOver = _Server.OnCompatibiltyRequired(netStream, client, reader.CopyBuffered());
                        return;
                    }
                }
                while (!_Stopping)
                {
                    var request = await reader.ReadRequestAsync(stream).ConfigureAwait(false);
                    if (request == null)
                        break;
                    request.RemoteEndPoint = remote;
                    request.IsSSL = IsSSL;
                    // Set for the duration of the request so CloseClients can tell a busy
                    // connection from an idle one.
                    usage.CurrentPath = request.Path;
                    usage.Requests++;
                    Count(ref _Stats._Requests, 1);
                    // Counts the bytes this request consumed from the stream, which RequestReader
                    // measures itself.
                    Count(ref _Stats._BytesReceived, reader.LastRequestLength);
                    var response = await ProcessAsync(request).ConfigureAwait(false);
                    // Decided from the request before writing, because the Connection response
                    // header must agree with it.
                    bool keepAlive = KeepAlive(request);
                    await WriteResponseAsync(stream, request, response, keepAlive).ConfigureAwait(false);
                    usage.CurrentPath = null;
                    // CloseRequested set by CloseClients during the request takes effect here,
                    // after the response has gone out.
                    if (!keepAlive || usage.CloseRequested)
                        break;
                }
            }
            catch (Exception)
            {
                // connexion interrompue
            }
            finally
            {
                TcpClient trash;
                // Runs on every exit path, so _Clients only ever holds live connections.
                _Clients.TryRemove(usage, out trash);
                if (!handedOver)
                    client.Close();
            }
        }

        /// <summary>
        /// HTTP/1.0 closes unless asked to keep alive; any other version stays open unless asked to
        /// close. Example: "HTTP/1.1" with no Connection header gives true; "HTTP/1.0" with no
        /// header gives false.
        /// </summary>
        static bool KeepAlive(HttpRequest request)
        {
            var connection = request.GetHeader("Connection") ?? "";
            if (request.Version == "HTTP/1.0")
                return connection.Equals("keep-alive", StringComparison.OrdinalIgnoreCase);
            return !connection.Equals("close", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Credentials are checked only when a Basic Authorization header is present; a request
        /// without one goes straight to resource lookup.
        /// </summary>
        async Task<HttpResponse> ProcessAsync(HttpRequest request)
        {
            var response = new HttpResponse();
            try
            {
                var authorization = request.GetHeader("Authorization");
                if (authorization != null && authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                {
                    // Substring(6) skips "Basic ". Invalid base64 throws FormatException, which
                    // the catch turns into the exception page. The split is at the first colon:
                    // "user:pa:ss" gives user "user" and password "pa:ss", and with no colon the
                    // whole text is the user with an empty password.
                    var credentials = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6).Trim()));
                    int sep = credentials.IndexOf(':');
                    if (!await _Server.RequestAuthorizationAsync(response, sep < 0 ? credentials : credentials.Substring(0, sep), sep < 0 ? "" : credentials.Substring(sep + 1)).ConfigureAwait(false))
                    {
                        // Counts toward HttpGuard's ban threshold for this address.
                        _Server.Guard.RegisterFailure(request.RemoteEndPoint.Address);
                        response.Headers["WWW-Authenticate"] = "Basic realm=\"" + _Server.InternalName + "\"";
                        _Server.OnBuildGenericResponsePage(response, HttpStatusCode.Unauthorized);
                        return response;
                    }
                }
                // Looked up by the decoded path, without the query string.
                var resource = _Server.FetchResource(request.Path);
                if (resource == null)
                    _Server.OnBuildGenericResponsePage(response, HttpStatusCode.NotFound);
                else
                    resource.Process(request, response);
            }
            catch (Exception xx)
            {
                // A new response discards whatever headers, status or body the failing resource
                // had already set.
                response = new HttpResponse();
                _Server.OnBuildExceptionPage(response, xx);
            }
            return response;
        }

        /// <summary>
        /// Example: "image/svg+xml" counts as compressible because it contains "xml"; "image/png"
        /// does not.
        /// </summary>
        static bool IsCompressible(string contentType)
        {
            return contentType.StartsWith("text/") || contentType.Contains("javascript") || contentType.Contains("json") || contentType.Contains("xml");
        }

        async Task WriteResponseAsync(Stream stream, HttpRequest request, HttpResponse response, bool keepAlive)
        {
            var body = response.GetBody();
            var acceptEncoding = request.GetHeader("Accept-Encoding") ?? "";
            // Compresses only a non-empty body, and only when Accept-Encoding contains "gzip"
            // anywhere in its text. The policy must then be Always, or Auto with a text-like type.
            if (body.Length > 0 && acceptEncoding.Contains("gzip") && (response.ZipPolicy == HttpZipTransferPolicy.Always || (response.ZipPolicy == HttpZipTransferPolicy.Auto && IsCompressible(response.ContentType))))
            {
                var zipped = new MemoryStream();
                // The GZipStream is disposed before ToArray, so its final block and trailer are
                // written into zipped.
                using (var gz = new GZipStream(zipped, CompressionMode.Compress))
                    gz.Write(body, 0, body.Length);
                body = zipped.ToArray();
                response.Headers["Content-Encoding"] = "gzip";
            }
            var head = new StringBuilder();
            // Builds the reason phrase by splitting the enum name where a lowercase letter meets
            // an uppercase one: NotFound gives "Not Found", and InternalServerError gives
            // "Internal Server Error".
            head.Append("HTTP/1.1 ").Append((int)response.StatusCode).Append(' ').Append(Regex.Replace(response.StatusCode.ToString(), "(?<=[a-z])(?=[A-Z])", " ")).Append("\r\n");
            head.Append("Server: ").Append(_Server.ServerTag).Append("\r\n");
            // The "r" format produces the RFC 1123 date that HTTP headers use.
            head.Append("Date: ").Append(DateTime.UtcNow.ToString("r")).Append("\r\n");
            head.Append("Content-Type: ").Append(response.ContentType).Append("\r\n");
            // The length after any compression, which is what is actually sent.
            head.Append("Content-Length: ").Append(body.Length).Append("\r\n");
            head.Append("Cache-Control: ").Append(response.CacheDuration > 0 ? "max-age=" + response.CacheDuration : "no-cache").Append("\r\n");
            head.Append("Connection: ").Append(keepAlive ? "keep-alive" : "close").Append("\r\n");
            // Response headers such as WWW-Authenticate or Content-Encoding go after the fixed
            // ones.
            foreach (var h in response.Headers)
                head.Append(h.Key).Append(": ").Append(h.Value).Append("\r\n");
            head.Append("\r\n");
            var output = new MemoryStream();
            var headBytes = Encoding.ASCII.GetBytes(head.ToString());
            output.Write(headBytes, 0, headBytes.Length);
            // A HEAD reply keeps every header, including the body's Content-Length, but leaves out
            // the body.
            if (request.Method != "HEAD")
                output.Write(body, 0, body.Length);
            // compté avant l'envoi : le client qui a reçu la réponse la trouve dans les chiffres
            Count(ref _Stats._BytesSent, output.Length);
            // GetBuffer avoids a copy; output.Length marks where the valid bytes end.
            await stream.WriteAsync(output.GetBuffer(), 0, (int)output.Length).ConfigureAwait(false);
            await stream.FlushAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Lecture des requêtes HTTP/1.1 depuis le flux de la connexion
        /// </summary>
        class RequestReader
        {
            /// <summary>
            /// Unconsumed bytes live between _Start and _End. The buffer doubles when full and
            /// never shrinks. _Read is the running total read from the stream and is used to
            /// measure each request.
            /// </summary>
            byte[] _Buffer = new byte[8192];
            int _Start, _End;
            long _Read;

            public int Length { get { return _End - _Start; } }
            public long LastRequestLength { get; private set; }

            public async Task<bool> FillAsync(Stream stream)
            {
                // Moves pending bytes to the front before reading, so space freed by consumed
                // requests is reused.
                if (_Start > 0)
                {
                    Buffer.BlockCopy(_Buffer, _Start, _Buffer, 0, _End - _Start);
                    _End -= _Start;
                    _Start = 0;
                }
                // Grows only when the pending data alone fills the buffer, for example a header
                // line longer than 8192 bytes, which raises the size to 16384.
                if (_End == _Buffer.Length)
                    Array.Resize(ref _Buffer, _Buffer.Length * 2);
                int n = await stream.ReadAsync(_Buffer, _End, _Buffer.Length - _End).ConfigureAwait(false);
                _End += n;
                _Read += n;
                // False when the stream has ended (a read of zero bytes).
                return n > 0;
            }

            public byte[] CopyBuffered()
            {
                var copy = new byte[Length];
                Buffer.BlockCopy(_Buffer, _Start, copy, 0, Length);
                return copy;
            }

            /// <summary>
            /// Une requête HTTP commence par un verbe en majuscules suivi d'un espace
            /// </summary>
            public bool StartsLikeHttp()
            {
                // Example: "GET /" returns true at the space. A TLS handshake's first byte is not
                // an uppercase letter, so it returns false. A verb of up to 11 letters passes.
                // Buffered data that is all capitals with no space yet also returns true.
                for (int i = _Start; i < _End; ++i)
                {
                    byte b = _Buffer[i];
                    if (b == ' ')
                        return i > _Start;
                    if (b < 'A' || b > 'Z' || i - _Start > 10)
                        return false;
                }
                return true;
            }

            /// <summary>
            /// Rescans from _Start after every fill. The bytes up to the newline are decoded as
            /// UTF-8 with a trailing '\r' dropped. Returns null if the stream ends before a newline
            /// arrives.
            /// </summary>
            async Task<string> ReadLineAsync(Stream stream)
            {
                while (true)
                {
                    for (int i = _Start; i < _End; ++i)
                    {
                        if (_Buffer[i] == '\n')
                        {
                            var line = Encoding.UTF8.GetString(_Buffer, _Start, i - _Start).TrimEnd('\r');
                            _Start = i + 1;
                            return line;
                        }
                    }
                    if (!await FillAsync(stream).ConfigureAwait(false))
                        return null;
                }
            }

            /// <summary>
            /// Reads until count bytes are buffered and throws EndOfStreamException if the stream
            /// ends first.
            /// </summary>
            async Task<byte[]> ReadBytesAsync(Stream stream, int count)
            {
                while (Length < count)
                    if (!await FillAsync(stream).ConfigureAwait(false))
                        throw new EndOfStreamException();
                var bytes = new byte[count];
                Buffer.BlockCopy(_Buffer, _Start, bytes, 0, count);
                _Start += count;
                return bytes;
            }

            public async Task<HttpRequest> ReadRequestAsync(Stream stream)
            {
                // Bytes consumed so far. Example: _Read 1000 with 200 pending gives 800; once a
                // 150-byte request is consumed, _Read minus pending minus 800 is 150.
                long before = _Read - Length;
                string line;
                // Empty lines before the request line are skipped. Null means the client closed
                // between requests, which ends the connection loop normally.
                do
                {
                    line = await ReadLineAsync(stream).ConfigureAwait(false);
                    if (line == null)
                        return null;
                } while (line == "");
                var parts = line.Split(' ');
                // The request line must have exactly three space-separated parts; otherwise the
                // exception ends the connection through HandleClientAsync's catch.
                if (parts.Length != 3)
                    throw new InvalidDataException("requête HTTP invalide");
                var request = new HttpRequest() { Method = parts[0], Version = parts[2] };
                var target = parts[1];
                int q = target.IndexOf('?');
                // The path is everything before the first '?', percent-decoded.
                request.Path = Uri.UnescapeDataString(q < 0 ? target : target.Substring(0, q));
                if (q >= 0)
                {
                    foreach (var arg in target.Substring(q + 1).Split('&'))
                    {
                        if (arg == "")
                            continue;
                        int eq = arg.IndexOf('=');
                        // '+' becomes a space before decoding, so an encoded "%2B" still yields
                        // '+'. Example: "a=1+2&b" gives a="1 2" and b="". A repeated name keeps
                        // its last value.
                        var name = Uri.UnescapeDataString((eq < 0 ? arg : arg.Substring(0, eq)).Replace('+', ' '));
                        request.Query[name] = eq < 0 ? "" : Uri.UnescapeDataString(arg.Substring(eq + 1).Replace('+', ' '));
                    }
                }
                // Headers run to the blank line, and null here means the stream ended mid-header.
                // Lines with no colon, or starting with one, are ignored, and a repeated header
                // keeps its last value.
                while ((line = await ReadLineAsync(stream).ConfigureAwait(false)) != "")
                {
                    if (line == null)
                        throw new EndOfStreamException();
                    int sep = line.IndexOf(':');
                    if (sep > 0)
                        request.Headers[line.Substring(0, sep).Trim()] = line.Substring(sep + 1).Trim();
                }
                var length = request.GetHeader("Content-Length");
                if (length != null)
                {
                    // Content-Length takes precedence over chunked encoding; a value int.Parse
                    // rejects throws and ends the connection.
                    request.Body = await ReadBytesAsync(stream, int.Parse(length)).ConfigureAwait(false);
                }
                else if ((request.GetHeader("Transfer-Encoding") ?? "").Equals("chunked", StringComparison.OrdinalIgnoreCase))
                {
                    var body = new MemoryStream();
                    int size;
                    // Each chunk size is hex, and any extension after ';' is dropped: "1a" means
                    // 26 bytes. A zero size ends the body, and the line read after each chunk
                    // consumes its trailing CRLF.
                    while ((size = Convert.ToInt32((await ReadLineAsync(stream).ConfigureAwait(false)).Split(';')[0].Trim(), 16)) > 0)
                    {
                        var chunk = await ReadBytesAsync(stream, size).ConfigureAwait(false);
                        body.Write(chunk, 0, chunk.Length);
                        await ReadLineAsync(stream).ConfigureAwait(false);
                    }
                    // Trailer lines are read and discarded up to the blank line.
                    while (await ReadLineAsync(stream).ConfigureAwait(false) != "") { }
                    request.Body = body.ToArray();
                }
                LastRequestLength = _Read - Length - before;
                return request;
            }
        }
    }
}

/*
 * Starts real HttpServer instances on loopback ports handed out by Net.FreePort and talks to them
 * through HttpClient or through raw TCP with Net.RawRequest. The tests cover serving from a
 * folder, a zip, an embedded manifest and a wildcard path, plus the error pages, banning by IP,
 * link classification of addresses, per-listen-point statistics, the hook for clients that do not
 * speak HTTP and basic authentication. Net.Start binds to loopback and waits until the server
 * listens. Most tests stop their server in a finally block, so a failed assertion leaves no port
 * bound.
 */
using EmbeddedHttpServer;
using EmbeddedHttpServer.Constants;
using EmbeddedHttpServer.Core;
using EmbeddedHttpServer.Exceptions;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace EmbeddedHttpServer.Tests
{
    public static class Net
    {
        /// <summary>
        /// Each test process starts its own block of 20 ports, derived from its process id. Pid
        /// 1234 gives 1234 % 250 = 234, so the base is 21000 + 234 × 20 = 25680, and the first
        /// FreePort call returns 25681.
        /// </summary>
        static int _Port = 21000 + Environment.ProcessId % 250 * 20;

        /// <summary>
        /// Interlocked makes concurrent callers in one process get distinct ports.
        /// </summary>
        public static int FreePort() { return Interlocked.Increment(ref _Port); }

        /// <summary>
        /// Waits at most 50 × 20 ms, about one second, for the server to report a listen point. If
        /// it never does, this still returns, and the later request is what fails.
        /// </summary>
        public static HttpServer Start(HttpServer server, int port, bool autoSSL = false, bool ssl = false)
        {
            server.Configuration.BindAddresses = new[] { new ListenAddressDirective(IPAddress.Loopback, port, ssl) };
            server.Configuration.DefaultServicePort = port;
            server.RunAsync(autoSSL);
            for (int i = 0; i < 50 && server.CurrentlyListenOn.Length == 0; ++i)
                Thread.Sleep(20);
            return server;
        }

        /// <summary>
        /// Sends the text and returns only what a single Read brings back, up to 64 KiB, decoded as
        /// UTF-8. An empty string means the server closed the connection without answering, which
        /// the ban and compatibility tests rely on.
        /// </summary>
        public static string RawRequest(TcpClient client, string request)
        {
            var s = client.GetStream();
            var b = Encoding.ASCII.GetBytes(request);
            s.Write(b, 0, b.Length);
            var buffer = new byte[65536];
            int n = s.Read(buffer, 0, buffer.Length);
            return Encoding.UTF8.GetString(buffer, 0, n);
        }
    }

    public class ServeTests
    {
        [Fact]
        public async Task ServesFolderZipManifestAndStops()
        {
            // A folder with one nested page, and a zip with a root index, a subfolder index and a
            // style sheet, feed the two AddResourcesFromDisk calls: one is given a folder and the
            // other a zip file.
            var dir = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            File.WriteAllText(Path.Combine(dir, "sub", "page.html"), "<p>page</p>");
            var zipFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".zip");
            using (var zip = new ZipOutputStream(File.Create(zipFile)))
            {
                foreach (var name in new[] { "index.html", "app/index.html", "app/style.css" })
                {
                    zip.PutNextEntry(new ZipEntry(name));
                    var b = Encoding.UTF8.GetBytes("contenu de " + name);
                    zip.Write(b, 0, b.Length);
                }
            }
            var server = new HttpServer("serve");
            server.AddResourcesFromDisk("/disk", dir);
            server.AddResourcesFromDisk("/zip", zipFile);
            server.AddResourcesFromManifest("/theme", "EmbeddedHttpServer.Resources.ui_lightness.css", typeof(HttpServer).Assembly);
            server.AddResource(new HttpResourceFromStream("/files/*", "text/plain", () => new MemoryStream(Encoding.UTF8.GetBytes("joker")), false, HttpZipTransferPolicy.Never));
            int port = Net.FreePort();
            Net.Start(server, port);
            var http = new HttpClient() { BaseAddress = new Uri("http://127.0.0.1:" + port) };

            var page = await http.GetAsync("/disk/sub/page.html");
            Assert.Equal("<p>page</p>", await page.Content.ReadAsStringAsync());
            Assert.Equal("text/html", page.Content.Headers.ContentType.MediaType);
            // A path ending in a slash serves that folder's index.html from inside the zip.
            Assert.Equal("contenu de index.html", await http.GetStringAsync("/zip/"));
            Assert.Equal("contenu de app/index.html", await http.GetStringAsync("/zip/app/"));
            var css = await http.GetAsync("/zip/app/style.css");
            Assert.Equal("text/css", css.Content.Headers.ContentType.MediaType);
            Assert.Contains("ui-widget", await http.GetStringAsync("/theme/jquery-ui.css"));
            // The /core/resources paths answer even though this test never adds them.
            Assert.Contains("jQuery JavaScript Library v2.1.0", await http.GetStringAsync("/core/resources/jquery-2.js"));
            var jqueryUi = await http.GetStringAsync("/core/resources/jquery-ui-1.js");
            Assert.Contains("jQuery UI - v1.10.4", jqueryUi);
            Assert.DoesNotContain("require(", jqueryUi);
            Assert.Equal("image/png", (await http.GetAsync("/core/resources/ui-lightness/images/ui-icons_222222_256x240.png")).Content.Headers.ContentType.MediaType);
            Assert.Contains("url(\"images/", await http.GetStringAsync("/core/resources/ui-lightness/jquery-ui.css"));
            Assert.Equal("joker", await http.GetStringAsync("/files/a/b.txt"));

            server.Stop();
            // After Stop no listen point is left, and a new request to the port fails.
            Assert.Empty(server.CurrentlyListenOn);
            await Assert.ThrowsAnyAsync<Exception>(() => new HttpClient().GetStringAsync("http://127.0.0.1:" + port + "/zip/"));
        }

        [Fact]
        public async Task ErrorsAnswerThroughThePages()
        {
            var server = new HttpServer("errors");
            server.AddResource(new HttpResourceFromStream("/forbidden", "text/plain", () => throw new HttpErrorException(HttpStatusCode.Forbidden, "interdit"), false, HttpZipTransferPolicy.Never));
            server.AddResource(new HttpResourceFromFile("/missing", Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt"), null));
            server.AddResource(new HttpResourceFromStream("/crash", "text/plain", () => throw new InvalidOperationException("panne", new Exception("cause")), false, HttpZipTransferPolicy.Never));
            int port = Net.FreePort();
            Net.Start(server, port);
            var http = new HttpClient() { BaseAddress = new Uri("http://127.0.0.1:" + port) };
            try
            {
                // An unknown path gives a bare 404 whose body is just NotFound. The
                // HttpErrorException thrown below instead carries its status and message into the
                // error page.
                var unknown = await http.GetAsync("/unknown");
                Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
                Assert.Equal("NotFound", await unknown.Content.ReadAsStringAsync());

                var forbidden = await http.GetAsync("/forbidden");
                Assert.Equal(HttpStatusCode.Forbidden, forbidden.StatusCode);
                var body = await forbidden.Content.ReadAsStringAsync();
                Assert.Contains("<p class='fe-titre'>interdit</p>", body);
                Assert.DoesNotContain("fe-ss", body);

                // A file resource whose file does not exist answers 404.
                Assert.Equal(HttpStatusCode.NotFound, (await http.GetAsync("/missing")).StatusCode);

                var crash = await http.GetAsync("/crash");
                Assert.Equal(HttpStatusCode.InternalServerError, crash.StatusCode);
                body = await crash.Content.ReadAsStringAsync();
                // An unexpected exception becomes a 500 carrying both its message and the inner
                // message, but the resource type name does not appear in the page.
                Assert.Contains("panne", body);
                Assert.Contains("cause", body);
                Assert.DoesNotContain("fe-ss", body);
                Assert.DoesNotContain(nameof(HttpResourceFromStream), body);
            }
            finally { server.Stop(); }
        }

        [Fact]
        public void BanListClosesAndRefusesConnections()
        {
            var server = new HttpServer("ban");
            server.AddResource(new HttpResourceFromStream("/", "text/plain", () => new MemoryStream(Encoding.UTF8.GetBytes("ok")), false, HttpZipTransferPolicy.Never));
            int port = Net.FreePort();
            Net.Start(server, port);
            try
            {
                var open = new TcpClient("127.0.0.1", port);
                Assert.Contains("200 OK", Net.RawRequest(open, "GET / HTTP/1.1\r\nHost: x\r\n\r\n"));
                server.BanIP(IPAddress.Loopback, TimeSpan.FromMinutes(1));
                Assert.NotNull(server.GetIsBanned(IPAddress.Loopback));
                // A ban also cuts the connection already open: the same client now gets nothing
                // back, and a new connection is refused the same way.
                Assert.Equal("", Net.RawRequest(open, "GET / HTTP/1.1\r\nHost: x\r\n\r\n"));
                Assert.Equal("", Net.RawRequest(new TcpClient("127.0.0.1", port), "GET / HTTP/1.1\r\nHost: x\r\n\r\n"));

                server.UnbanIP(IPAddress.Loopback);
                Assert.Null(server.GetIsBanned(IPAddress.Loopback));
                Assert.Contains("200 OK", Net.RawRequest(new TcpClient("127.0.0.1", port), "GET / HTTP/1.1\r\nHost: x\r\n\r\n"));

                // A 200 ms ban refuses at once; after 300 ms, BanListPurge drops the expired entry
                // and requests pass again.
                server.BanIP(IPAddress.Loopback, TimeSpan.FromMilliseconds(200));
                Assert.Equal("", Net.RawRequest(new TcpClient("127.0.0.1", port), "GET / HTTP/1.1\r\nHost: x\r\n\r\n"));
                Thread.Sleep(300);
                server.BanListPurge();
                Assert.Null(server.GetIsBanned(IPAddress.Loopback));
                Assert.Contains("200 OK", Net.RawRequest(new TcpClient("127.0.0.1", port), "GET / HTTP/1.1\r\nHost: x\r\n\r\n"));
            }
            finally { server.UnbanIP(IPAddress.Loopback); server.Stop(); }
        }

        [Fact]
        public void NetworkFacts()
        {
            var server = new HttpServer("net");
            int port = Net.FreePort();
            // Binds every interface instead of Net.Start's loopback, so there is a LAN address to
            // find; the fixed 100 ms sleep replaces Net.Start's wait.
            server.Configuration.BindAddresses = new[] { new ListenAddressDirective(IPAddress.Any, port, false) };
            server.RunAsync(false);
            Thread.Sleep(100);
            try
            {
                var listen = Assert.Single(server.CurrentlyListenOn);
                Assert.Equal(port, listen.Port);
                Assert.False(listen.SSL);
                Assert.Equal(LinkType.Local, server.GetLinkType(IPAddress.Loopback));
                // An address outside every local network counts as WAN.
                Assert.Equal(LinkType.WAN, server.GetLinkType(IPAddress.Parse("203.0.113.9")));
                var reachable = server.GetReachableIPAddresses().Select(u => u.Address).ToList();
                Assert.Contains(IPAddress.Loopback, reachable);
                var own = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces().SelectMany(n => n.GetIPProperties().UnicastAddresses)
                    .FirstOrDefault(u => u.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(u.Address) && u.PrefixLength < 31);
                if (own != null)
                {
                    Assert.Equal(LinkType.Host, server.GetLinkType(own.Address));
                    var neighbour = own.Address.GetAddressBytes();
                    neighbour[3] ^= 1;
                    Assert.Equal(LinkType.LAN, server.GetLinkType(new IPAddress(neighbour)));
                }
                var lan = server.GetLanIP();
                Assert.NotNull(lan);
                Assert.False(IPAddress.IsLoopback(lan));
                Assert.Contains(lan, reachable);
                var v6 = server.GetPublicIPv6Address();
                // Having no public IPv6 address is accepted; when one is found, it must be neither
                // link-local nor loopback.
                Assert.True(v6 == null || (!v6.IsIPv6LinkLocal && !IPAddress.IsLoopback(v6)));
            }
            finally { server.Stop(); }
        }

        [Fact]
        public void UsageFiguresPerListenPoint()
        {
            var server = new HttpServer("stats");
            server.AddResource(new HttpResourceFromStream("/", "text/plain", () => new MemoryStream(Encoding.UTF8.GetBytes("0123456789")), false, HttpZipTransferPolicy.Never));
            int port = Net.FreePort();
            Net.Start(server, port);
            try
            {
                var client = new TcpClient("127.0.0.1", port);
                var request = "GET / HTTP/1.1\r\nHost: x\r\n\r\n";
                // Two requests go over one kept-alive connection, giving one connection, two
                // requests and 2 × 27 = 54 bytes received for this 27-byte request.
                var first = Net.RawRequest(client, request);
                var second = Net.RawRequest(client, request);
                var stats = server.GetStatistics()["http://127.0.0.1:" + port];
                Assert.Equal(2, stats.Requests);
                Assert.Equal(1, stats.Connections);
                Assert.Equal(2 * request.Length, stats.BytesReceived);
                // Comparing string lengths with BytesSent holds only while the responses are
                // ASCII, one byte per character.
                Assert.Equal(first.Length + second.Length, stats.BytesSent);
                var usage = Assert.Single(server.GetUsages());
                // The usage entry is keyed by the remote end, which is the client's local port.
                Assert.Equal(((IPEndPoint)client.Client.LocalEndPoint).Port, usage.RemoteEndPoint.Port);
                Assert.Equal(2, usage.Requests);
                client.Close();
            }
            finally { server.Stop(); }
        }

        [Fact]
        public async Task NonHttpClientsGoToCompatibilityHandlers()
        {
            var server = new HttpServer("compat");
            int port = Net.FreePort();
            Net.Start(server, port);
            try
            {
                // sans gestionnaire : fermé
                Assert.Equal("", Net.RawRequest(new TcpClient("127.0.0.1", port), "\x01\x02binaire"));

                var received = new TaskCompletionSource<byte[]>();
                // The handler gets the stream, the bytes the server already read and the TCP link.
                // It answers PONG, hands the bytes to the test through the TaskCompletionSource
                // and closes the link.
                server.CompatibilityRequired += args =>
                {
                    var answer = Encoding.ASCII.GetBytes("PONG");
                    args.NetStream.Write(answer, 0, answer.Length);
                    received.SetResult(args.BufferRead);
                    args.TcpLnk.Close();
                };
                Assert.Equal("PONG", Net.RawRequest(new TcpClient("127.0.0.1", port), "\x01\x02binaire"));
                Assert.Equal("\x01\x02binaire", Encoding.ASCII.GetString(await received.Task));
                // une requête HTTP n'est pas concernée
                Assert.Contains("404", Net.RawRequest(new TcpClient("127.0.0.1", port), "GET /x HTTP/1.1\r\nHost: x\r\n\r\n"));
            }
            finally { server.Stop(); }
        }

        /// <summary>
        /// Records each user:password pair the hook receives and accepts only admin with secret.
        /// </summary>
        class AuthServer : HttpServer
        {
            public List<string> Asked = new List<string>();
            public AuthServer() : base("auth") { }
            protected override Task<bool> OnRequestAuthorizationAsync(HttpResponse response, string user, string password)
            {
                Asked.Add(user + ":" + password);
                return Task.FromResult(user == "admin" && password == "secret");
            }
        }

        [Fact]
        public async Task BasicCredentialsReachTheAuthorizationHook()
        {
            var server = new AuthServer();
            server.AddResource(new HttpResourceFromStream("/", "text/plain", () => new MemoryStream(Encoding.UTF8.GetBytes("ok")), false, HttpZipTransferPolicy.Never));
            int port = Net.FreePort();
            Net.Start(server, port);
            try
            {
                var http = new HttpClient();
                var request = new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1:" + port + "/");
                // Credentials go in the header of the first request, so the hook runs once per
                // request; the wrong password gives a 401 with a Basic challenge.
                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:faux")));
                var refused = await http.SendAsync(request);
                Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
                Assert.Equal("Basic", refused.Headers.WwwAuthenticate.Single().Scheme);

                request = new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1:" + port + "/");
                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:secret")));
                Assert.Equal("ok", await (await http.SendAsync(request)).Content.ReadAsStringAsync());
                // The hook saw both attempts, in order, and nothing else.
                Assert.Equal(new[] { "admin:faux", "admin:secret" }, server.Asked);
            }
            finally { server.Stop(); }
        }
    }
}

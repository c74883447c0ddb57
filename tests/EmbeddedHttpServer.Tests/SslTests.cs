/*
 * Exercises the embedded HTTP server's TLS support end to end over loopback. Self-signed ECDSA
 * certificates are written into a fresh temporary store directory and loaded by domain name. Each
 * one is then checked by fetching a small text resource with a client that accepts only the
 * expected thumbprint. A derived server records the DNS challenge and certificate-generated
 * callbacks, so generation, renewal and a failed renewal can be asserted from outside. A last test
 * points UPnP discovery at a local gateway and checks that starting and stopping a server adds and
 * removes one port mapping.
 */
using EmbeddedHttpServer;
using EmbeddedHttpServer.Constants;
using EmbeddedHttpServer.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace EmbeddedHttpServer.Tests
{
    public class SslTests
    {
        /// <summary>
        /// Builds a self-signed P-256 certificate with subject CN=domain, valid from one day ago
        /// until notAfter, and writes it to file as a PFX with no password. The returned object is
        /// kept to compare thumbprints with what the server later serves.
        /// </summary>
        static X509Certificate2 WritePfx(string file, string domain, DateTimeOffset notAfter)
        {
            using (var key = ECDsa.Create(ECCurve.NamedCurves.nistP256))
            {
                var cert = new CertificateRequest("CN=" + domain, key, HashAlgorithmName.SHA256).CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), notAfter);
                File.WriteAllBytes(file, cert.Export(X509ContentType.Pfx));
                return cert;
            }
        }

        /// <summary>
        /// Each server gets the given store path and one uncompressed resource at /x whose body is
        /// the UTF-8 text "sécurisé", so a successful fetch shows that both the handshake and the
        /// non-ASCII body came through.
        /// </summary>
        static HttpServer NewServer(string name, string certs)
        {
            var server = new HttpServer(name);
            server.Configuration.SSLCertsStorePath = certs;
            server.AddResource(new HttpResourceFromStream("/x", "text/plain", () => new MemoryStream(Encoding.UTF8.GetBytes("sécurisé")), false, HttpZipTransferPolicy.Never));
            return server;
        }

        /// <summary>
        /// The callback ignores chain errors and accepts the connection only when the presented
        /// certificate's thumbprint equals the expected one. A self-signed certificate therefore
        /// passes, while any other certificate makes the request fail.
        /// </summary>
        static Task<string> GetTls(int port, string thumbprint)
        {
            var handler = new HttpClientHandler() { ServerCertificateCustomValidationCallback = (m, c, ch, e) => c.Thumbprint == thumbprint };
            return new HttpClient(handler).GetStringAsync("https://127.0.0.1:" + port + "/x");
        }

        [Fact]
        public async Task HttpsFromPfxOnBoundAndAutomaticListeners()
        {
            var certs = Directory.CreateTempSubdirectory().FullName;
            var cert = WritePfx(Path.Combine(certs, "site.test.pfx"), "site.test", DateTimeOffset.UtcNow.AddYears(1));

            var server = NewServer("https", certs);
            // A domain with no matching file yields false and leaves SSLCertificate null.
            Assert.False(server.LoadCertificate("absent.test", false));
            Assert.Null(server.SSLCertificate);
            // Site.Test finds site.test.pfx, so the test expects domain lookup to ignore case.
            Assert.True(server.LoadCertificate("Site.Test", false));
            Assert.True(server.HaveCertificateFor("site.test"));
            int http = Net.FreePort(), https = Net.FreePort();
            server.Configuration.BindAddresses = new[] { new ListenAddressDirective(IPAddress.Loopback, http, false), new ListenAddressDirective(IPAddress.Loopback, https, true) };
            // RunAsync is not awaited; the next assertion expects both listeners to be open once
            // it returns.
            server.RunAsync();
            try
            {
                Assert.Equal(2, server.CurrentlyListenOn.Length);
                Assert.Equal("sécurisé", await GetTls(https, cert.Thumbprint));
            }
            finally { server.Stop(); }

            // sans adresse SSL configurée, l'écoute SSL automatique prend le port de service + 443
            var auto = NewServer("auto", certs);
            auto.LoadCertificate("site.test", false);
            int port = Net.FreePort();
            // For example, a service port of 5000 gives an automatic SSL listener on 5443.
            Net.Start(auto, port, autoSSL: true);
            try
            {
                Assert.Contains(auto.CurrentlyListenOn, l => l.SSL && l.Port == port + 443);
                Assert.Equal("sécurisé", await GetTls(port + 443, cert.Thumbprint));
            }
            finally { auto.Stop(); }
        }

        /// <summary>
        /// Records each DNS challenge value and each generated certificate as "file name:isRenew",
        /// so the test can tell whether LoadCertificate created, renewed or kept a certificate.
        /// </summary>
        class LeServer : HttpServer
        {
            public List<string> Challenges = new List<string>();
            public List<string> Generated = new List<string>();
            public LeServer(string certs) : base("le") { Configuration.SSLCertsStorePath = certs; }
            protected override void OnDns01Validation(string dnsChallenge) { Challenges.Add(dnsChallenge); }
            protected override void OnCertificateGenerated(string certificateFile, bool isRenew) { Generated.Add(Path.GetFileName(certificateFile) + ":" + isRenew); }
        }

        [Fact]
        public async Task LetsEncryptGeneratesRenewsAndKeepsOnFailure()
        {
            var certs = Directory.CreateTempSubdirectory().FullName;
            var server = new LeServer(certs);
            // With the second argument true and no file in the store, one fresh certificate
            // (isRenew False) is expected after exactly one DNS challenge.
            Assert.True(server.LoadCertificate("le.example.test", true));
            Assert.Equal(new[] { "le.example.test.pfx:False" }, server.Generated);
            // 43 characters of the URL-safe base64 alphabet, the unpadded encoding length of 32
            // bytes.
            Assert.Matches("^[A-Za-z0-9_-]{43}$", Assert.Single(server.Challenges));
            Assert.True(server.HaveCertificateFor("le.example.test"));
            // Generated certificates and the account key live in an "le" subfolder of the store
            // path. The account text is kept to check later that renewal reuses it.
            Assert.True(File.Exists(Path.Combine(certs, "le", "le.example.test.pfx")));
            var account = File.ReadAllText(Path.Combine(certs, "le", "account"));
            Assert.Contains("PRIVATE KEY", account);
            server.AddResource(new HttpResourceFromStream("/x", "text/plain", () => new MemoryStream(Encoding.UTF8.GetBytes("le")), false, HttpZipTransferPolicy.Never));
            int port = Net.FreePort();
            Net.Start(server, port, ssl: true);
            try { Assert.Equal("le", await GetTls(port, server.SSLCertificate.Thumbprint)); }
            finally { server.Stop(); }

            // un certificat qui expire dans moins de 37 jours est renouvelé avec le même compte
            var old = WritePfx(Path.Combine(certs, "le", "renew.example.test.pfx"), "renew.example.test", DateTimeOffset.UtcNow.AddDays(10));
            // The 10-day certificate written just above is under the renewal threshold. Loading it
            // is expected to report isRenew True, serve a new thumbprint valid beyond 60 days, and
            // leave the account file unchanged.
            var renewing = new LeServer(certs);
            Assert.True(renewing.LoadCertificate("renew.example.test", true));
            Assert.Equal(new[] { "renew.example.test.pfx:True" }, renewing.Generated);
            Assert.NotEqual(old.Thumbprint, renewing.SSLCertificate.Thumbprint);
            Assert.True(renewing.SSLCertificate.NotAfter > DateTime.Now.AddDays(60));
            Assert.Equal(account, File.ReadAllText(Path.Combine(certs, "le", "account")));

            // un renouvellement en échec (défi refusé) garde l'ancien certificat
            var kept = WritePfx(Path.Combine(certs, "le", "bad_name.test.pfx"), "bad_name.test", DateTimeOffset.UtcNow.AddDays(10));
            var failing = new LeServer(certs);
            // Still true: nothing is reported as generated, and the old certificate stays in use.
            Assert.True(failing.LoadCertificate("bad_name.test", true));
            Assert.Empty(failing.Generated);
            Assert.Equal(kept.Thumbprint, failing.SSLCertificate.Thumbprint);
        }

        [Fact]
        public void UpnpOpensAndRemovesListenPorts()
        {
            using (var gateway = new UpnpGateway.Gateway(0, Net.FreePort()))
            {
                // DiscoveryAddress is static, so the value set here stays in effect for any later
                // server in the process.
                UPNPBoxManager.DiscoveryAddress = gateway.DiscoveryEndPoint.ToString();
                var server = new HttpServer("upnp");
                server.SetUPNPAutoConfig(false, "service de test");
                int port = Net.FreePort();
                Net.Start(server, port);
                // One start is expected to create exactly one mapping with equal external and
                // internal ports, the loopback client and the configured description; Stop removes
                // it again.
                var mapping = Assert.Single(gateway.Mappings.Values);
                Assert.Equal(port, mapping.ExternalPort);
                Assert.Equal(port, mapping.InternalPort);
                Assert.Equal("127.0.0.1", mapping.InternalClient);
                Assert.Equal("service de test", mapping.Description);
                server.Stop();
                Assert.Empty(gateway.Mappings);
            }
        }
    }
}

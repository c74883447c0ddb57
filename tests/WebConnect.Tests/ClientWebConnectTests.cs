/*
 * Tests ClientWebConnect against an in-process ApiServer that ApiFixture seeds with catalog and
 * client records, one access entry and one photo. The server listens on loopback over HTTP and
 * HTTPS, using a self-signed certificate. xUnit creates one ApiFixture for the test class and
 * shares it across all its tests, so records written by one test stay visible to the others.
 * Assertions such as a new client getting number 3 or a single reservation remaining rely on that
 * shared state. Some tests open their own TcpListener to capture a raw request or to never answer.
 */
using ApiCatalog.Model;
using ApiPolaris.WebConnect.Models;
using EmbeddedHttpServer.Core;
using Newtonsoft.Json.Linq;
using norteRo.Metier.BaseSetup.MetierMagasin;
using norteRo.Metier.Mouvement.MetierMvt;
using norteRo.Metier.Vente.MetierBon;
using ralrifen_Clients.MetierClient;
using ralrifen_Ventes.CdeClient.WebConnect;
using ralrifen_Ventes.MetierDebit;
using solsaVex.ClientApi.WebConnect;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TemplateObjet.API;
using Xunit;

namespace WebConnect.Tests
{
    /// <summary>
    /// Le remplaçant du serveur d'API, en HTTP et en HTTPS, amorcé avec quelques enregistrements
    /// </summary>
    public class ApiFixture : IDisposable
    {
        /// <summary>
        /// Each process picks a block from its id. For example, process 1234 gives 1234 % 500 =
        /// 234, times 4 = 936, so the base is 27936. Interlocked.Increment runs before use, so the
        /// first fixture takes 27937 and 27938.
        /// </summary>
        static int _Port = 27000 + Environment.ProcessId % 500 * 4;
        public readonly ApiServer.ApiServer Server;
        /// <summary>
        /// Field initializers run in declaration order, so HttpPort always gets the lower of the
        /// two ports.
        /// </summary>
        public readonly int HttpPort = Interlocked.Increment(ref _Port), HttpsPort = Interlocked.Increment(ref _Port);
        /// <summary>
        /// A 32-byte key (bytes 1 to 32) encoded in Base64. It is registered for the app1 access in
        /// the seed and sent by HTTPS clients.
        /// </summary>
        public readonly string SharedKey = Convert.ToBase64String(Enumerable.Range(1, 32).Select(i => (byte)i).ToArray());
        public readonly X509Certificate2 Certificate;
        /// <summary>
        /// Record 1 of each catalog list gets Old and records 2 and 3 get Recent, so a query since
        /// a date between them returns 2 of 3.
        /// </summary>
        public static readonly DateTime Old = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc), Recent = new DateTime(2026, 6, 1, 0, 0, 0, DateTimeKind.Utc);

        public ApiFixture()
        {
            var records = new JObject();
            // Three records per list. NoMarque = i % 2 gives 1, 0, 1, so filtering products on
            // brand 1 returns numbers 1 and 3.
            foreach (var name in new[] { "Categories1", "Categories2", "Categories3", "Categories4", "Classifications", "Collections", "GroupesThemes", "Magasins", "Marques", "Niveaux1", "Niveaux2", "Niveaux3", "Niveaux4", "Produits", "Saisons", "Tailles", "Themes" })
                records[name] = new JArray(Enumerable.Range(1, 3).Select(i => new JObject()
                {
                    ["No"] = i, ["Code"] = name + i, ["Libelle"] = name + " " + i, ["Nom"] = "Magasin " + i, ["NoMarque"] = i % 2, ["Niveau"] = i, ["Ville"] = "Ville " + i,
                    ["DateModification"] = i == 1 ? Old : Recent,
                }));
            records["CartesPrePayees"] = new JArray(new JObject() { ["CodeCarte"] = "CP1", ["NoClient"] = 1, ["Solde"] = 25.5, ["DateModification"] = Recent });
            // The first client starts with card code F1, which the Clients test replaces.
            records["Clients"] = new JArray(new JObject() { ["No"] = 1, ["Nom"] = "Martin", ["Email"] = "martin@exemple.fr", ["CodeCarte"] = "F1", ["DateModification"] = Old },
                new JObject() { ["No"] = 2, ["Nom"] = "Durand", ["Email"] = "durand@exemple.fr", ["DateModification"] = Old });
            records["Diffusions"] = new JArray(new JObject() { ["No"] = 4, ["Libelle"] = "Lettre" });
            records["Structure"] = new JObject() { ["Structure"] = "Réseau test", ["Magasins"] = new JArray(1, 2, 3) };
            records["WebCatalogApp"] = new JObject() { ["Titre"] = "Catalogue", ["Url"] = "https://catalogue.exemple" };
            // P1 is active and P2 is not, which is what the promotion filters are checked against.
            records["Promotions"] = new JArray(new JObject() { ["CodePromotion"] = "P1", ["Actif"] = true, ["DateModification"] = Recent }, new JObject() { ["CodePromotion"] = "P2", ["Actif"] = false, ["DateModification"] = Recent });
            records["DetailsPromotions"] = new JArray(new JObject() { ["CodePromotion"] = "P1", ["NoProduit"] = 1, ["Prix"] = 9.9, ["Actif"] = true, ["DateModification"] = Recent },
                new JObject() { ["CodePromotion"] = "P1", ["NoProduit"] = 2, ["Prix"] = 5, ["Actif"] = false, ["DateModification"] = Recent });
            records["Stocks"] = new JArray(new JObject() { ["NoProduit"] = 1, ["NoMagasin"] = 2, ["Quantite"] = 7, ["DateModification"] = Recent });
            // The access entry binds the guid, secret, shared key and session token together;
            // photo 12 is stored as Base64 bytes.
            var seed = new JObject()
            {
                ["accesses"] = new JArray(new JObject() { ["guid"] = "app1", ["secret"] = "s3cret", ["sharedKey"] = SharedKey, ["token"] = "jeton" }),
                ["records"] = records,
                ["photos"] = new JObject() { ["12"] = Convert.ToBase64String(new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 }) },
            };
            Server = new ApiServer.ApiServer(seed);
            // The self-signed certificate is valid from one day ago to 30 days ahead. It is
            // exported and reloaded as PKCS#12 before the server uses it, and tests use its
            // thumbprint for pinning.
            using (var key = RSA.Create(2048))
                Certificate = X509CertificateLoader.LoadPkcs12(new CertificateRequest("CN=api.test", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30)).Export(X509ContentType.Pfx), null);
            Server.SetDefaultSSLCert(Certificate);
            // Both listeners bind only to loopback; the flag is set only on the HTTPS port.
            Server.Configuration.BindAddresses = new[] { new ListenAddressDirective(IPAddress.Loopback, HttpPort, false), new ListenAddressDirective(IPAddress.Loopback, HttpsPort, true) };
            // RunAsync is not awaited; the short sleep gives the listeners time to start before
            // the first test connects.
            Server.RunAsync(false);
            Thread.Sleep(100);
        }

        /// <summary>
        /// HTTPS clients also get the shared key, while HTTP clients authenticate with guid and
        /// secret only.
        /// </summary>
        public ClientWebConnect Client(bool https = false)
        {
            var client = new ClientWebConnect(https ? "https://127.0.0.1:" + HttpsPort + "/api/WebConnect" : "http://127.0.0.1:" + HttpPort + "/api/WebConnect");
            client.SetCredentials("app1", "s3cret", https ? SharedKey : null);
            return client;
        }

        public void Dispose() { Server.Stop(); }
    }

    public class ClientWebConnectTests : IClassFixture<ApiFixture>
    {
        readonly ApiFixture _Api;
        public ClientWebConnectTests(ApiFixture api) { _Api = api; }

        [Fact]
        public void Credentials()
        {
            // Guid and secret over plain HTTP.
            Assert.Equal(3, _Api.Client().CatalogGetMagasins().Total);

            var token = new ClientWebConnect("http://127.0.0.1:" + _Api.HttpPort + "/api/WebConnect");
            // A session token authenticates only when it matches the seeded token; any other value
            // gets 401.
            token.SetSessionToken("jeton");
            Assert.Equal(3, token.CatalogGetSaisons().Total);
            token.SetSessionToken("autre");
            Assert.Equal(HttpStatusCode.Unauthorized, Assert.Throws<ApiException>(() => token.CatalogGetSaisons()).StatusCode);

            // clé partagée : la preuve fixe l'empreinte du certificat, ensuite utilisée à chaque appel
            var shared = _Api.Client(https: true);
            Assert.Equal(3, shared.CatalogGetMarques().Total);
            Assert.Equal("Magasin 2", shared.CatalogGetMagasin(2).Nom);

            var pinned = new ClientWebConnect("https://127.0.0.1:" + _Api.HttpsPort + "/api/WebConnect");
            pinned.SetCredentials("app1", "s3cret");
            // Without a shared key or pin, the self-signed certificate makes the call fail.
            Assert.ThrowsAny<WebException>(() => pinned.CatalogGetMarques());
            // The thumbprint is passed in lower case and still matches.
            pinned.SetPinnedCertificate(_Api.Certificate.Thumbprint.ToLower());
            Assert.Equal(3, pinned.CatalogGetMarques().Total);
            // A value of the same 40-character length that matches no certificate fails again.
            pinned.SetPinnedCertificate(new string('A', 40));
            Assert.ThrowsAny<WebException>(() => pinned.CatalogGetMarques());

            var wrongKey = new ClientWebConnect("https://127.0.0.1:" + _Api.HttpsPort + "/api/WebConnect");
            // A key that differs from the registered one fails with a message containing
            // "homologué".
            wrongKey.SetCredentials("app1", "s3cret", Convert.ToBase64String(new byte[32]));
            Assert.Contains("homologué", Assert.Throws<Exception>(() => wrongKey.CatalogGetMarques()).Message);
            var unknown = new ClientWebConnect("https://127.0.0.1:" + _Api.HttpsPort + "/api/WebConnect");
            // An unregistered guid fails with a message containing "reconnu".
            unknown.SetCredentials("inconnu", "x", _Api.SharedKey);
            Assert.Contains("reconnu", Assert.Throws<Exception>(() => unknown.CatalogGetMarques()).Message);

            // passée d'une clé d'API à une clé partagée, la demande de preuve n'emporte pas l'ancienne clé
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var switched = new ClientWebConnect("https://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/api/WebConnect");
            switched.SetCredentials("app1", "ancien");
            switched.SetCredentials("app1", "s3cret", _Api.SharedKey);
            string head = null;
            // Accepts one connection, captures the first read of the request, and answers 200 with
            // the JSON body null.
            var proof = Task.Run(() =>
            {
                using (var tcp = listener.AcceptTcpClient())
                using (var ssl = new SslStream(tcp.GetStream()))
                {
                    ssl.AuthenticateAsServer(_Api.Certificate);
                    var buffer = new byte[8192];
                    head = Encoding.ASCII.GetString(buffer, 0, ssl.Read(buffer, 0, buffer.Length));
                    ssl.Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 4\r\nConnection: close\r\n\r\nnull"));
                }
            });
            // With that reply the client fails with "reconnu".
            Assert.Contains("reconnu", Assert.Throws<Exception>(() => switched.CatalogGetMarques()).Message);
            // Waiting ensures head is assigned before it is checked, and rethrows any failure from
            // the server task.
            proof.Wait();
            listener.Stop();
            Assert.Contains("SharedKeyProof", head);
            // The proof request must not carry the secret set by the earlier SetCredentials call.
            Assert.DoesNotContain("ancien", head);
        }

        [Fact]
        public void Catalog()
        {
            var c = _Api.Client();
            var since = new DateTime(2025, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            var calls = new Func<DateTime?, PagerConfig, int>[]
            {
                (d, p) => c.CatalogGetCategories1(null, d, p).Items.Count, (d, p) => c.CatalogGetCategories1Ext(null, d, p).Items.Count,
                (d, p) => c.CatalogGetCategories2(null, d, p).Items.Count, (d, p) => c.CatalogGetCategories2Ext(null, d, p).Items.Count,
                (d, p) => c.CatalogGetCategories3(null, d, p).Items.Count, (d, p) => c.CatalogGetCategories3Ext(null, d, p).Items.Count,
                (d, p) => c.CatalogGetCategories4(null, d, p).Items.Count, (d, p) => c.CatalogGetCategories4Ext(null, d, p).Items.Count,
                (d, p) => c.CatalogGetClassifications(null, null, null, d, p).Items.Count, (d, p) => c.CatalogGetClassificationsExt(null, null, null, d, p).Items.Count,
                (d, p) => c.CatalogGetCollections(null, d, p).Items.Count, (d, p) => c.CatalogGetGroupesThemes(null, d, p).Items.Count,
                (d, p) => c.CatalogGetMagasins(null, d, p).Items.Count, (d, p) => c.CatalogGetMagasinsExt(null, d, p).Items.Count,
                (d, p) => c.CatalogGetMarques(null, d, p).Items.Count, (d, p) => c.CatalogGetMarquesExt(null, d, p).Items.Count,
                (d, p) => c.CatalogGetNiveaux1(null, d, p).Items.Count, (d, p) => c.CatalogGetNiveaux1Ext(null, d, p).Items.Count,
                (d, p) => c.CatalogGetNiveaux2(null, d, p).Items.Count, (d, p) => c.CatalogGetNiveaux2Ext(null, d, p).Items.Count,
                (d, p) => c.CatalogGetNiveaux3(null, d, p).Items.Count, (d, p) => c.CatalogGetNiveaux3Ext(null, d, p).Items.Count,
                (d, p) => c.CatalogGetNiveaux4(null, d, p).Items.Count, (d, p) => c.CatalogGetNiveaux4Ext(null, d, p).Items.Count,
                (d, p) => c.CatalogGetProduits(null, d, p).Items.Count, (d, p) => c.CatalogGetSaisons(null, d, p).Items.Count,
                (d, p) => c.CatalogGetTailles(null, d, p).Items.Count, (d, p) => c.CatalogGetThemes(null, d, p).Items.Count,
                (d, p) => c.CatalogGetThemesExt(null, d, p).Items.Count,
            };
            // For every list: 3 records unfiltered, 2 after excluding the Old record, and 1 on
            // page 2 with a page size of 2 (records 1–2, then 3).
            foreach (var call in calls)
            {
                Assert.Equal(3, call(null, null));
                Assert.Equal(2, call(since, null));
                Assert.Equal(1, call(null, new PagerConfig() { Page = 2, PageSize = 2 }));
            }
            // "-No" sorts descending, and Total counts every record regardless of page size.
            var sorted = c.CatalogGetMarques(null, null, new PagerConfig() { Sort = "-No", PageSize = 2 });
            Assert.Equal(new long[] { 3, 2 }, sorted.Items.Select(m => m.No));
            Assert.Equal(3, sorted.Total);
            Assert.Equal(new long[] { 1, 3 }, c.CatalogGetProduits(new FiltreProduit() { NoMarque = 1 }).Items.Select(p => p.No));
            // The third filter argument 2 keeps only record 2.
            Assert.Equal(new long[] { 2 }, c.CatalogGetClassifications(null, null, 2).Items.Select(p => p.No));
            Assert.Equal("Ville 3", c.CatalogGetMagasinsExt().Items.Last().Ville);
            Assert.Equal("Classifications 3", c.CatalogGetClassification(3).Libelle);
            Assert.Equal("Marques1", c.CatalogGetMarque(1).Code);
        }

        [Fact]
        public void Clients()
        {
            var c = _Api.Client();
            // The server stamps DateModification on the created bon.
            var bon = c.ClientsPostBon(new WebConnectBonClientUpdateable() { CodeBon = "B1", NoClient = 1, Montant = 10 });
            Assert.NotNull(bon.DateModification);
            Assert.Equal(10, c.ClientsGetBon("B1").Montant);
            // Querying from one second before that stamp returns the new bon.
            Assert.Single(c.ClientsGetBons(bon.DateModification.Value.AddSeconds(-1)).Items);
            Assert.Equal(25.5m, c.ClientsGetCartePrePaye("CP1").Solde);
            Assert.Single(c.ClientsGetCartePrePayes().Items);

            Assert.Equal("Martin", c.ClientsGetClient(new WebConnectClientId() { Email = "martin@exemple.fr" }).Nom);
            var created = c.ClientsPostClient(new WebConnectClientUpdateable() { Nom = "Petit", Email = "petit@exemple.fr" });
            // Seeded clients are 1 and 2, so the first created client gets 3, provided no other
            // test adds one.
            Assert.Equal(3, created.No);
            // Replaces card F1 of client 1 with F9.
            var changed = c.ClientsPutClientCarte(new WebConnectCarteFideliteModification() { CodeCarte = "F9" }, new WebConnectClientId() { No = 1 }, "F1");
            Assert.Equal("F9", changed.CodeCarte);
            Assert.Equal(new long?[] { 2 }, c.ClientsGetClients(new WebConnectFiltreClient() { Nom = "Durand" }).Items.Select(x => x.No));
            // Deleting returns the removed record, and a later lookup of that number gets 404.
            Assert.Equal("Petit", c.ClientsDeleteClient(new WebConnectClientId() { No = 3 }).Nom);
            Assert.Equal(HttpStatusCode.NotFound, Assert.Throws<ApiException>(() => c.ClientsGetClient(new WebConnectClientId() { No = 3 })).StatusCode);
            Assert.Equal("Lettre", Assert.Single(c.ClientsGetDiffusion()).Libelle);
        }

        [Fact]
        public void Config()
        {
            // Config calls are made over HTTPS with the shared key.
            var c = _Api.Client(https: true);
            Assert.Equal(new long[] { 1, 2, 3 }, c.ConfigGetStruture().Magasins);
            Assert.Equal("Catalogue", c.ConfigGetWebCatalogApp().Titre);
        }

        [Fact]
        public void Media()
        {
            byte[] received = null;
            // The callback copies the response stream while it is open, and the test checks the
            // bytes after the call returns.
            _Api.Client().MediaGetPhoto(args => { var ms = new MemoryStream(); args.ResponseStream.CopyTo(ms); received = ms.ToArray(); }, 12);
            Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 }, received);
        }

        [Fact]
        public void Stocks()
        {
            var c = _Api.Client();
            // Sends 3 units of product 5 from store 1 to store 2; the transfer is not finished
            // yet.
            var t = c.StocksPostTransfert(new WebConnectTransfertCreation() { RefTransfert = "T1", NoMagasinEmetteur = 1, NoMagasinRecepteur = 2, Quantites = new Dictionary<long, decimal>() { { 5, 3 } } });
            Assert.False(t.Termine);
            Assert.Equal(3, c.StocksGetTransfert("T1").Quantites[5]);
            // Confirming 2 received units marks the transfer finished, though 3 were sent.
            var confirmation = c.StocksPostConfirmationTransfert(new WebConnectConfirmationTransfertCreation() { RefTransfert = "T1", QuantitesRecues = new Dictionary<long, decimal>() { { 5, 2 } } });
            Assert.True(confirmation.Termine);
            Assert.True(c.StocksGetTransfert("T1").Termine);
            // By default only active promotions are listed; passing false as the second argument
            // lists both.
            Assert.Equal(new[] { "P1" }, c.StocksGetPromotions().Items.Select(p => p.CodePromotion));
            Assert.Equal(2, c.StocksGetPromotions(null, false).Total);
            // Of P1's details, only the active one (product 1) is returned.
            Assert.Equal(new long[] { 1 }, c.StocksGetDetailsPromotions(null, true, "P1").Items.Select(d => d.NoProduit));
            Assert.Equal(7, Assert.Single(c.StocksGetStocks().Items).Quantite);
        }

        [Fact]
        public void Sales()
        {
            var c = _Api.Client();
            c.VentesPostReservation(new WebConnectReservationCreation() { CodeReservation = "R1", NoClient = 1, NoMagasin = 2, Montant = 40 });
            c.VentesPostReservation(new WebConnectReservationCreation() { CodeReservation = "R2", NoClient = 2, NoMagasin = 2, Montant = 15 });
            // One prepayment of 10 on R1 shows as its only payment.
            var paid = c.VentesPostReservationPrepaiement(new WebConnectReservationPaiements() { ModePaiement = "CB", Montant = 10 }, "R1");
            Assert.Equal(10, Assert.Single(paid.Paiements).Montant);
            Assert.Equal(new[] { "R1" }, c.VentesGetReservations(new WebConnectFiltreReservation() { NoClient = 1 }).Items.Select(r => r.CodeReservation));
            Assert.Equal("R2", c.VentesDeleteReservation("R2").CodeReservation);
            // One reservation is left after deleting R2, assuming no other test posts
            // reservations.
            Assert.Single(c.VentesGetReservations().Items);
            Assert.Equal(99, c.VentesPostVente(new WebConnectVenteUpdateable() { CodeVente = "V1", NoClient = 1, NoMagasin = 2, Montant = 99 }).Montant);
        }

        [Fact]
        public void ErrorsAndOptions()
        {
            var c = _Api.Client();
            var error = Assert.Throws<ApiException>(() => c.ClientsGetBon("absent"));
            Assert.Equal(HttpStatusCode.NotFound, error.StatusCode);
            // Message combines a fixed prefix, the status code and the server's text;
            // Error.Message holds the server's text alone.
            Assert.Equal("Le serveur a renvoyé une erreur 404 : enregistrement introuvable : absent", error.Message);
            Assert.Equal("enregistrement introuvable : absent", error.Error.Message);

            var info = new RestJsonApiResponseInfo();
            // XferInfo collects the response headers of the call.
            c.CatalogGetSaisons(apiArgs: new RestJsonApiArgs() { XferInfo = info });
            Assert.StartsWith("application/json", info.Headers["Content-Type"]);

            // un serveur qui ne répond jamais : les délais s'appliquent
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                var slow = new ClientWebConnect("http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/api/WebConnect");
                slow.SetCredentials("app1", "s3cret");
                // A 300 ms client-wide timeout must fail with Timeout between 200 ms and 5 s.
                slow.SetTimeout(TimeSpan.FromMilliseconds(300));
                var watch = System.Diagnostics.Stopwatch.StartNew();
                Assert.Equal(WebExceptionStatus.Timeout, Assert.Throws<WebException>(() => slow.CatalogGetSaisons()).Status);
                Assert.InRange(watch.ElapsedMilliseconds, 200, 5000);
                // Clears the client-wide timeout so the next failure comes from the per-call
                // Timeout of 300.
                slow.SetTimeout(null);
                watch.Restart();
                Assert.Equal(WebExceptionStatus.Timeout, Assert.Throws<WebException>(() => slow.CatalogGetSaisons(apiArgs: new RestJsonApiArgs() { Timeout = 300 })).Status);
                Assert.InRange(watch.ElapsedMilliseconds, 200, 5000);
            }
            finally { silent.Stop(); }
        }
    }
}

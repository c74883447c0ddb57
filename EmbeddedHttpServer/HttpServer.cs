/*
 * Hosts an embedded HTTP/HTTPS server that maps request paths to resources: exact paths sit in a
 * dictionary and paths containing '*' in a pattern directory. RunAsync starts one listening slot
 * per configured bind address, plus an automatic TLS fallback port when none is configured.
 * LoadCertificate keeps a single default certificate, looking for a per-domain PFX in the
 * configured store and, in Let's Encrypt mode, in its le subfolder, where Certes generates or
 * renews it through a DNS-01 challenge. The slot array _AccessPoints is the shared state: RunAsync
 * fills it, Stop clears it, and CurrentlyListenOn, BanIP, GetUsages and the address helpers read
 * it. Other helpers classify remote addresses, keep a time-limited IP ban list and render error
 * pages from exception chains.
 */
using EmbeddedHttpServer.Core;
using EmbeddedHttpServer.Exceptions;
using EmbeddedHttpServer.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Xml.Serialization;
using logger;
using ICSharpCode.SharpZipLib.Zip;
using EmbeddedHttpServer.Constants;

namespace EmbeddedHttpServer
{
    /// <summary>
    /// Serveur HTTP et hTTPs
    /// </summary>
    public class HttpServer
    {
        /// <summary>
        /// The one certificate the server holds for TLS. LoadCertificate replaces it through
        /// SetDefaultSSLCert, and HaveCertificateFor compares against it.
        /// </summary>
        private X509Certificate2 _SSLCertificate = null;

        /// <summary>
        /// Excluded from XML serialization.
        /// </summary>
        [XmlIgnore]
        public X509Certificate2 SSLCertificate { get { return _SSLCertificate; } }

        /// <summary>
        /// Ajoute le certificat par défaut du serveur
        /// </summary>
        /// <param name="sslCert"></param>
        /// <param name="replaceIfExisting"></param>
        public void SetDefaultSSLCert(X509Certificate2 sslCert, bool replaceIfExisting = true)
        {
            // With replaceIfExisting false, the first certificate set wins and later calls are
            // ignored. With true (the default), the last call wins.
            if (replaceIfExisting == true || _SSLCertificate == null)
                _SSLCertificate = sslCert;
        }

        /// <summary>
        /// Renvoi vrai si le serveur dispose d'un certificat pour le domaine  suivant
        /// </summary>
        /// <param name="domain"></param>
        /// <returns></returns>
        public bool HaveCertificateFor(string domain)
        {
            // Lowercased because the certificate subject is lowercased before the comparison
            // below, making the match case-insensitive.
            domain = domain.ToLower();
            // Read once into a local so a concurrent LoadCertificate replacing the field cannot
            // change the certificate between the null check and its use.
            var cert = _SSLCertificate;
            if (cert == null)
                return false;
            // A subject of "CN=Example.org" becomes "example.org" after lowercasing and stripping
            // the prefix. The comparison is then exact string equality against the whole subject
            // name, with no wildcard handling.
            var certname = cert.SubjectName.Name.ToLower();
            if (certname.StartsWith("cn="))
                certname = certname.Substring(3);
            // Only the single default certificate is checked, so any domain other than its subject
            // returns false.
            if (certname == domain)
                return true;
            return false;
        }

        /// <summary>
        /// Lock object serializing LoadCertificate, so two callers cannot look up, generate or
        /// renew certificates at the same time.
        /// </summary>
        private object _SyncCertificateObj = new object();


        /// <summary>
        /// Returns null in three cases: the file is missing, the file cannot be loaded, or its
        /// subject does not equal domain. The caller must pass domain already lowercased, since the
        /// subject is lowercased before comparing.
        /// </summary>
        private X509Certificate2 LoadCertificateFromFile(string domain, string certFile)
        {
            if (!File.Exists(certFile))
                return null;
            try
            {
                // Loaded from the path alone, with no password argument.
                var cert = new X509Certificate2(certFile);
                // SubjectName peut renvoyer le nom avec le préfix le CN=, virons-le
                var certname = cert.SubjectName.Name.ToLower();
                if (certname.StartsWith("cn="))
                    certname = certname.Substring(3);
                // .. et vérifiions que c'est bien le bon cert
                if (certname != domain)
                    return null;
                // ok, retournons-le
                return cert;
            }
            catch(Exception xx)
            {
                // Load failures become a warning plus null, so callers fall through to the next
                // certificate source or to generation instead of aborting.
                Logs.Warning(xx, "Impossible de charger le certificat contenu dans {0}", certFile);
                return null;
            }
        }

        /// <summary>
        /// Picot : à utiliser pour afficher le nom de domaine TXT challenge à positionner pour Let's Encrypt
        /// </summary>
        protected virtual void OnDns01Validation(string dnsChallenge)
        {

        }

        /// <summary>
        /// Picot : à utiliser pour affecter les bons droits à des certificats créés
        /// </summary>
        protected virtual void OnCertificateGenerated(string certificateFile, bool isRenew)
        {

        }

        /// <summary>
        /// Charge un certificat pour un domain donné
        /// </summary>
        /// <param name="domain"></param>
        /// <param name="useLE"></param>
        /// <returns></returns>
        public bool LoadCertificate(string domain, bool useLE)
        {
            // A null or blank domain returns false before taking the lock.
            if (domain == null || domain.Trim() == "")
                return false;

            // The whole lookup, generation or renewal runs under the lock, so concurrent calls for
            // the same domain do not both write the PFX or account files.
            lock(_SyncCertificateObj)
            {
                try
                {
                    // Lowercasing makes the file name and the subject check agree. For example,
                    // "Example.org" is looked up as "example.org.pfx".
                    domain = domain.ToLower();
                    var defSSLCert = _SSLCertificate;

                    // The store directory is created on first use so the le subfolder and
                    // generated files can be written under it.
                    if (!Directory.Exists(Configuration.SSLCertsStorePath))
                        Directory.CreateDirectory(Configuration.SSLCertsStorePath);

                    // First source is the store root. A certificate found here is used as is: the
                    // expiry check and renewal below apply only to the le subfolder.
                    string certFile = Path.Combine(Configuration.SSLCertsStorePath, domain + ".pfx");

                    // A wrong subject or an unreadable file also yields null here, which sends
                    // Let's Encrypt mode on to the le subfolder.
                    X509Certificate2 publicCert = LoadCertificateFromFile(domain, certFile);

                    if (publicCert == null)
                    {
                        // le certificat pfx n'existe pas
                        if (useLE)
                        {
                            // en mode LE
                            var leFolder = Path.Combine(Configuration.SSLCertsStorePath, "le");
                            // The le subfolder holds the generated PFX files and also the shared
                            // ACME account key, which LetsEncryptGenerate writes next to certFile.
                            if (!Directory.Exists(leFolder))
                                Directory.CreateDirectory(leFolder);


                            // certFile now points into le, so both generation and the log messages
                            // below use this path.
                            certFile = Path.Combine(leFolder, domain + ".pfx");

                            // cherchons donc dans le dossier legacy
                            publicCert = LoadCertificateFromFile(domain, certFile);
                            if (publicCert == null)
                            {
                                // il n'y a pas de certificat, on doit en créer un
                                Logs.Info("Le certificat du domaine '{0}' n'est pas trouvé, génération...", domain);
                                // Blocks synchronously on the async generation. Any failure
                                // surfaces from .Result as an AggregateException, is caught by the
                                // outer catch, logged, and the method returns false.
                                publicCert = LetsEncryptGenerate(domain, certFile, false).Result;
                            }
                            else
                            {
                                // il y a bien un certificat associé à notre domaine dans le dossier legacy
                                // vérifions s'il n'est pas expiré
                                var dt = DateTime.Parse(publicCert.GetExpirationDateString());
                                // Renewal starts 37 days before expiry. For example, a certificate
                                // expiring on the 30th is renewed on any load from the 23rd of the
                                // previous month onward.
                                if (dt.AddDays(-37) < DateTime.UtcNow)
                                {
                                    // il va bientôt expirer, on doit le renouveler
                                    // on applique provisoirement le certificat pour assurer un renouvellement sans interruption
                                    // risque : si le renouvellement échoue, la validité par defaut s'applique
                                    SetDefaultSSLCert(publicCert);
                                    
                                    // The old certificate was already installed as default just
                                    // above, so it stays in service while the renewal runs.
                                    Logs.Info("Le certificat du domaine '{0}' expire le {1}, renouvellement...", domain, dt.ToShortDateString());
                                    // A failed renewal is only logged. publicCert keeps the
                                    // existing certificate, which is applied again below.
                                    try
                                    {
                                        // On success this is the freshly written file reloaded
                                        // through LoadCertificateFromFile. If that reload returns
                                        // null, the method returns false while the older
                                        // certificate remains the default.
                                        publicCert = LetsEncryptGenerate(domain, certFile, true).Result;
                                    }
                                    catch (Exception xx)
                                    {
                                        // echec au renouvellement
                                        // on passe tout de même
                                        Logs.Error(xx, "Erreur au renouvellement du certificat du domaine {0}", domain);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // certificat non trouvé et pas en mode Let's Encrypt
                            // on ne peut rien faire
                            Logs.Warning("le certificat '{0}' est introuvable !", certFile);
                        }
                    }
                    // Whichever source produced a certificate, it becomes the default and the
                    // method reports success.
                    if (publicCert != null)
                    {
                        // Logged only when the thumbprint differs from the current default, so
                        // repeated loads of the same certificate stay quiet.
                        if (_SSLCertificate == null || publicCert.Thumbprint != _SSLCertificate.Thumbprint)
                            Logs.Info("Certificat {0} chargé pour le domaine {1}", certFile, domain);

                        SetDefaultSSLCert(publicCert);
                        return true;
                    }
                }
                catch (Exception xx)
                {
                    // Any exception, including ones from generation or directory creation, is
                    // logged and falls through to return false.
                    Logs.Error(xx, "Erreur au chargement du certificat du domaine {0}", domain);
                }
            }
            return false;
        }

        /// <summary>
        /// Fixed values used for the ACME account contact and the CSR subject fields. A new
        /// instance is created for each generation.
        /// </summary>
        public class DCCAcmeResponse
        {
            public string adminMail = "admin@mail.example";
            public string organization = "Example Organization";
            public string countryName = "FR";
            public string locality = "Paris";
            public string state = "Ile-de-France";
        }

        /// <summary>
        /// Génère un certificat auprès de Let's Encrypt pour le domaine spécifié
        /// </summary>
        /// <param name="domain">domaine</param>
        /// <returns></returns>
        private async Task<X509Certificate2> LetsEncryptGenerate(string domain, string certFile, bool renew)
        {
            // Targets the Let's Encrypt production ACME v2 directory as provided by Certes.
            var leUri = Certes.Acme.WellKnownServers.LetsEncryptV2;
            if (renew)
                Logs.Info("Renouvellement du certificat Let's Encrypt pour '{0}'", domain);
            else
                Logs.Info("Génération d'un certificat Let's Encrypt pour '{0}'", domain);

            DCCAcmeResponse acmeResponse = new DCCAcmeResponse();
            Certes.AcmeContext acme = null;
            Certes.Acme.IAccountContext account = null;

            // The account key is stored as a PEM file named "account" in the same folder as the
            // certificate, so every certificate generated there shares one ACME account.
            var accountFile = Path.Combine(Path.GetDirectoryName(certFile), "account");
            // Reuse path: any error reading the key or fetching the account is swallowed and
            // leaves account null. A new account is then registered and the file rewritten.
            if (File.Exists(accountFile))
            {
                // récupère le compte existant
                try
                {

                    // Rebuilds the ACME context from the stored PEM account key.
                    using (StreamReader accountReader = new StreamReader(accountFile))
                        acme = new Certes.AcmeContext(leUri, Certes.KeyFactory.FromPem(accountReader.ReadToEnd()), default(Certes.Acme.IAcmeHttpClient), 1);
                    account = await acme.Account();
                }
                catch
                { }
            }

            // Registration path, taken when there is no account file or when reusing it failed.
            if (account == null)
            {
                // nouveau compte Let's Encrypt
                using (StreamWriter file = new StreamWriter(accountFile))
                {
                    try
                    {
                        // No key is supplied, so the context holds a new account key. That key is
                        // written to the file only after registration succeeds.
                        acme = new Certes.AcmeContext(leUri, null, default(Certes.Acme.IAcmeHttpClient), 1);
                        // Registers with the fixed admin mail and accepts the terms of service
                        // (second argument true).
                        account = await acme.NewAccount(acmeResponse.adminMail, true);
                    }
                    catch (Exception xx)
                    {
                        // Registration errors are rethrown wrapped with the mail address.
                        // LoadCertificate then catches and logs them.
                        throw new LoadResources.LException(xx, "la création du compte Let's Encrypt '{0}' a échouée", acmeResponse.adminMail);
                    }
                    // Saving the key lets later generations and renewals reuse this account
                    // instead of registering again.
                    file.Write(acme.AccountKey.ToPem());
                }
            }

            try
            {
                // A single-identifier order, so it has exactly one authorization and First() takes
                // it.
                var order = await acme.NewOrder(new[] { domain });

                var auth = (await order.Authorizations()).First();
                // Chooses the DNS-01 challenge, so validation depends on a TXT record rather than
                // on this server answering HTTP.
                var dnsChallenge = await auth.Dns();

                // valeur à programmer dans le TXT _acme-challenge.xxxx
                var txtDnsValue = acme.AccountKey.DnsTxt(dnsChallenge.Token);
                // Hands the TXT value to the overridable hook. The base hook does nothing, so
                // publishing the record is up to an override.
                OnDns01Validation(txtDnsValue);
                // Fixed 10-second pause before requesting validation, leaving time for the record
                // to be published.
                System.Threading.Thread.Sleep(10000);

                // Validate asks the server to check the challenge and returns its status. The loop
                // re-polls every 10 seconds for as long as the status is Pending or Processing,
                // with no attempt limit.
                var chall = await dnsChallenge.Validate();
                while (chall.Status == Certes.Acme.Resource.ChallengeStatus.Pending || chall.Status == Certes.Acme.Resource.ChallengeStatus.Processing)
                {
                    System.Threading.Thread.Sleep(10000);
                    chall = await dnsChallenge.Validate();
                }
                // An Invalid status throws with the server's error detail, which the catch below
                // wraps. Any other final status, normally Valid, goes on to certificate issuance.
                if (chall.Status == Certes.Acme.Resource.ChallengeStatus.Invalid)
                {
                    throw new Exception(chall.Error.Detail);
                }

                // A new ES256 key for the certificate itself, separate from the account key.
                var privateKey = Certes.KeyFactory.NewKey(Certes.KeyAlgorithm.ES256);
                // Finalizes the order with a CSR whose CommonName is the domain and downloads the
                // issued chain.
                var ccert = await order.Generate(new Certes.CsrInfo()
                {
                    CountryName = acmeResponse.countryName,
                    State = acmeResponse.state,
                    Locality = acmeResponse.locality,
                    Organization = acmeResponse.organization,
                    OrganizationUnit = "Polaris",
                    CommonName = domain,
                }, privateKey);
                // Packs the chain and private key into PKCS#12 bytes, passing a friendly name and
                // a password argument to Build.
                byte[] certFileContent = ccert.ToPfx(privateKey).Build("domain", "");

                // File.Create overwrites any existing file. On renewal the old PFX is replaced in
                // place.
                using (FileStream fileStream = File.Create(certFile))
                {
                    fileStream.Write(certFileContent, 0, certFileContent.Length); // Write the data
                }

                // Called only after the file is fully written and closed, so an override can
                // change its permissions.
                OnCertificateGenerated(certFile, renew);
            }
            catch(Exception xx)
            {
                // Any failure from ordering through writing is rethrown wrapped with the domain
                // name.
                throw new LoadResources.LException(xx, "la création du certificat Let's Encrypt '{0}' a échouée", domain);
            }
            // Reloads from disk so the new certificate passes the same subject check as stored
            // ones. A mismatch yields null.
            return LoadCertificateFromFile(domain, certFile);
        }


        /// <summary>
        /// Read directly by RunAsync and LoadCertificate. The public setter rejects null, so the
        /// property never returns null.
        /// </summary>
        internal HttpConfig _Configuration = new HttpConfig();
        /// <summary>
        /// Configuration du serveur
        /// </summary>
        public HttpConfig Configuration
        {
            get
            {
                return _Configuration;
            }
            set
            {
                if (value == null) throw new ArgumentNullException();
                _Configuration = value;
            }
        }

        /// <summary>
        /// Statistiques non exposée
        /// </summary>
        internal readonly IOStatsCollection _Statitics = new IOStatsCollection(false);

        internal bool _UseStatistics = true;

        /// <summary>
        /// Identifiant interne du serveur
        /// </summary>
        public string InternalName { get; private set; }
        
        /// <summary>
        /// Virtual so a subclass can report a different server identifier.
        /// </summary>
        public virtual string ServerTag { get { return "HTTP Embedded Server/1.0"; }}

        /// <summary>
        /// Liste des ressources HTTP exposées
        /// </summary>
        readonly ConcurrentDictionary<string, HttpResource> _QuickResources = new ConcurrentDictionary<string, HttpResource>();

        /// <summary>
        /// Builds a snapshot from the running slots. It is empty before RunAsync publishes the
        /// slots, after Stop clears them, and for slots whose local endpoint is null.
        /// </summary>
        public ListenAddressDirective[] CurrentlyListenOn
        {
            get {
                List<ListenAddressDirective> l_AD = new List<ListenAddressDirective>();
                // Local copy because Stop may set _AccessPoints to null concurrently.
                var local_accessPoint = _AccessPoints;
                if (local_accessPoint != null)
                {
                    foreach (HttpServerSlot hs in local_accessPoint)
                    {
                        IPEndPoint ip = hs.LocalEndPoint;
                        if (ip != null)
                        {
                            l_AD.Add(new ListenAddressDirective(ip.Address, ip.Port, hs.IsSSL));
                        }
                    }
                }
                return l_AD.ToArray();
            }
        }

        /// <summary>
        /// Stays null until SetSessionManager is called.
        /// </summary>
        internal HttpSessionsManager _SessionsManager = null;

        public HttpSessionsManager SessionsManager
        {
            get { return _SessionsManager; }
        }

        /// <summary>
        /// Holds resources whose path contains '*'. FetchResource consults it only when no exact
        /// path matches.
        /// </summary>
        readonly ResourceDirectory _ResourcesDirectory = new ResourceDirectory();

        /// <summary>
        /// Keyed by IPAddress.ToString(), with the UTC time at which the ban ends as the value.
        /// </summary>
        ConcurrentDictionary<string, DateTime> _BanList = new ConcurrentDictionary<string, DateTime>();

        public readonly HttpGuard Guard;

        public readonly logger.ULog Logs;

        /// <summary>
        /// Classe de service HTTP
        /// </summary>
        /// <param name="internalName">Identifiant du service</param>
        /// <param name="logs">journal à utiliser - à défaut, un journal est créé depuis le journal de l'application</param>
        public HttpServer(string internalName, logger.ULog logs = null)
        {
            // Each server gets its own guard bound to this instance.
            Guard = new HttpGuard(this, 20, 5);
            InternalName = internalName;
            Logs = logs;
            // Without an explicit log, a log operation named after the server is derived from the
            // application log.
            if (Logs == null) Logs = ULog.AppLog.CreateLogOperation(internalName);

            // Built-in script resources served under /core/resources, loaded from this assembly's
            // manifest.
            AddResource(new HttpResourceFromManifest("/core/resources/jquery-2.js", "EmbeddedHttpServer.Resources.jquery-2.1.0.js", null, null, false, HttpZipTransferPolicy.Auto));
            AddResource(new HttpResourceFromManifest("/core/resources/jquery-ui-1.js", "EmbeddedHttpServer.Resources.jquery-ui-1.10.4.custom.js", null, null, false, HttpZipTransferPolicy.Auto));

            // Called from this class, so the default calling assembly is this server's own
            // assembly. Entries under the images namespace map to
            // /core/resources/ui-lightness/images/<rest of name>.
            AddResourcesFromManifest("/core/resources/ui-lightness/images", "EmbeddedHttpServer.Resources.ui_lightness.images");
            AddResourcesFromManifest("/core/resources/ui-lightness", "EmbeddedHttpServer.Resources.ui_lightness.css");
        }

        /// <summary>
        /// Active l'ouverture automatique des ports via UPnP
        /// </summary>
        /// <param name="isTLR"></param>
        /// <param name="serviceName"></param>
        public void SetUPNPAutoConfig(bool isTLR, string serviceName)
        {
            // Cleans up the previous manager before replacing it.
            _UPNPBoxManager?.CleanUp();
            _UPNPBoxManager = new UPNPBoxManager(isTLR, serviceName);
        }

        private UPNPBoxManager _UPNPBoxManager;

        /// <summary>
        /// Ajoute une ressource HTTP
        /// </summary>
        /// <param name="resource"></param>
        public void AddResource(HttpResource resource)
        {
            // Any '*' in the path sends the resource to the pattern directory. Other paths go to
            // the exact-match dictionary, where a second resource with the same path replaces the
            // first.
            if (resource.Path.Contains("*"))
            {
                _ResourcesDirectory.Add(resource);
            }
            else
            {
                _QuickResources.AddOrUpdate(resource.Path, resource, 
                    (key, oldValue) =>
                    {
                        return resource;
                    });
            }
        }

        /// <summary>
        /// Recherche pour un chemin donnée la ressource associée
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public HttpResource FetchResource(string path)
        {
            HttpResource svr;
            // An exact path always wins over a wildcard pattern that would also match.
            if (_QuickResources.TryGetValue(path, out svr))
            {
                return svr;
            }
            return _ResourcesDirectory.Fetch(path);
        }

        public void AddResourcesFromManifest(string path, string nameSpace, System.Reflection.Assembly assembly = null, string contentType = null, bool cacheNeverExpire = false)
        {
            // Without an explicit assembly, resources come from whichever assembly called this
            // method.
            if (assembly == null)
            {
                assembly = System.Reflection.Assembly.GetCallingAssembly();
            }
            // A name ending in ".zip" is one embedded archive, and its entries become resources
            // under path.
            if (nameSpace.EndsWith(".zip", StringComparison.InvariantCultureIgnoreCase))
            {
                // ressource ZIP
                using (var stream = assembly.GetManifestResourceStream(nameSpace))
                using (var zipStream = new ZipInputStream(stream))
                    AddResourcesFromZip(path, zipStream);
            }
            else
            {
                // Prefix match on the namespace plus a dot. With nameSpace "A.B", the manifest
                // name "A.B.site.css" is served at Path.Combine(path, "site.css"); any further
                // dots stay in the file name.
                string search = nameSpace + ".";
                foreach (string name in assembly.GetManifestResourceNames())
                {
                    if (name.StartsWith(search))
                    {
                        var res = new HttpResourceFromManifest(System.IO.Path.Combine(path, name.Substring(search.Length)), name, assembly, contentType, cacheNeverExpire, HttpZipTransferPolicy.Auto);
                        AddResource(res);
                    }
                }
            }
        }

        public void AddResourcesFromZip(string path, ZipInputStream zipStream)
        {

            // Reads the archive sequentially. Each entry's bytes are copied into memory at
            // registration time, so the stream can be closed afterwards.
            ZipEntry zipEntry;
            while ((zipEntry = zipStream.GetNextEntry()) != null)
            {
                MemoryStream cacheStream = new MemoryStream();
                zipStream.CopyTo(cacheStream);
                var buffer = cacheStream.ToArray();
                // Content type comes from the entry's extension. Every request gets a new
                // MemoryStream over the same buffer, so concurrent readers do not share a
                // position.
                AddResource(new HttpResourceFromStream(System.IO.Path.Combine(path, zipEntry.Name), HttpResource.GetContentTypeFromFileExtension(System.IO.Path.GetExtension(zipEntry.Name)), () => 
                    {
                        return new MemoryStream(buffer);
                    }, false, HttpZipTransferPolicy.Never));
                // si c'est un index.html, on fait en sorte qu'il soit directement servi sur le répertoire (comme un index pour apache)
                if (zipEntry.Name.EndsWith("index.html"))
                {
                    // Also serves index.html at its directory. Under path "/app",
                    // "docs/index.html" gives dir "docs/" and is also served at
                    // Path.Combine("/app", "docs/"), while a root "index.html" gives dir "" and is
                    // served at "/app/".
                    string dir = zipEntry.Name.Substring(0, zipEntry.Name.Length - "index.html".Length);
                    AddResource(new HttpResourceFromStream(dir != "" ? System.IO.Path.Combine(path, dir) : path + "/", HttpResource.GetContentTypeFromFileExtension(System.IO.Path.GetExtension(zipEntry.Name)), () => 
                        { 
                            return new MemoryStream(buffer); 
                        }, false, HttpZipTransferPolicy.Never));
                }
            }
        }

        /// <summary>
        /// Fournisseur par défaut de ressources depuis un chemin disque
        /// utiliser le serveur WEB comme un dossier
        /// </summary>
        public void AddResourcesFromDisk(string path, string diskPath)
        {
            // A .zip file on disk is unpacked into in-memory resources, the same way as an
            // embedded archive.
            if (diskPath.EndsWith(".zip", StringComparison.InvariantCultureIgnoreCase))
            {
                // ressource ZIP
                using (var stream = File.OpenRead(diskPath))
                using (var zipStream = new ZipInputStream(stream))
                    AddResourcesFromZip(path, zipStream);
            }
            else
            {
                // Recurses into subdirectories first, then files. Only files present at call time
                // are registered; later additions on disk are not picked up.
                foreach(string d in Directory.GetDirectories(diskPath))
                {
                    AddResourcesFromDisk(Path.Combine(path, Path.GetFileName(d)), d);
                }
                foreach (string f in Directory.GetFiles(diskPath))
                {
                    // Each file is served from disk under path plus its file name, with a null
                    // third argument.
                    AddResource(new HttpResourceFromFile(Path.Combine(path, Path.GetFileName(f)), f, null));
                }
            }
        }

        /// <summary>
        /// Démarre les services du serveur HTTP
        /// </summary>
        public async void RunAsync(bool autoFindSSL = true)
        {
            // Declared async void, so callers cannot await it. Control returns to the caller at
            // the first await, and the slots keep running in the background.
            Logs.Info("démarrage du service {0}", InternalName);
            HttpConfig configuration = _Configuration;
            ListenAddressDirective[] listenPoints = configuration.BindAddresses; // force duplicate
            bool 
                haveSSL = false, // si non, on écoute en auto...
                useIPv4 = true, // on utilise une connection IPv4
                useIPv6 = false; // on utilise une connection IPv6

            // Slots are collected locally and published to _AccessPoints only once all are
            // started, so readers never see a half-built array.
            var local_accessPoints = new List<HttpServerSlot>();

            foreach (var listen in listenPoints)
            {
                try
                {
                    // Records the address families in use so the SSL fallback below binds the
                    // matching "any" addresses.
                    if (listen.Address.AddressFamily == AddressFamily.InterNetworkV6)
                        useIPv6 = true;
                    else if (listen.Address.AddressFamily == AddressFamily.InterNetwork)
                        useIPv4 = true;
                    if (listen.SSL)
                        haveSSL = true;
                    // Each bind directive gets its own slot and its own statistics bucket. A
                    // failure to bind is logged, and the remaining directives still start.
                    HttpServerSlot ssvr = new HttpServerSlot(this, new TcpListener(new IPEndPoint(listen.Address, listen.Port)), listen.SSL, _Statitics.GetOrCreateForLAD(listen));
                    ssvr.Start();
                    local_accessPoints.Add(ssvr);
                    Logs.Info("démarrage de l'écoute sur {0}", listen.ToString());
                }
                catch (Exception xx)
                {
                    Logs.Error(xx, "ne peut écouter sur {0}", listen.ToString());
                }
            }
            // The fallback SSL port is searched only when no configured directive is SSL and
            // autoFindSSL is true.
            if (haveSSL == false && autoFindSSL == true)
            {
                // on recherche un port libre pour SSL
                // à partir du port de base, on en essaie 500 consécutifs
                int basePortSSL = configuration.DefaultServicePort;
                // The base port is raised to at least 3000, then 443 is added. For example,
                // DefaultServicePort 8080 tries ports 8523 to 9022, and 80 tries 3443 to 3942.
                if (basePortSSL < 3000)
                    basePortSSL = 3000;
                basePortSSL += 443;
                for(int p = basePortSSL; p < (basePortSSL + 500); ++p)
                {
                    // Tracks the slots started on this port so that, if any family fails to bind,
                    // those already started are stopped and the port is used for all families or
                    // none.
                    var local_accessPointToStopOnFailure = new List<HttpServerSlot>();
                    try
                    {
                        List<ListenAddressDirective> local_ListenSSLFallback = new List<ListenAddressDirective>();
                        if (useIPv4)
                            local_ListenSSLFallback.Add(new ListenAddressDirective(IPAddress.Any, p, true)); // fallback SSL
                        if (useIPv6)
                            local_ListenSSLFallback.Add(new ListenAddressDirective(IPAddress.IPv6Any, p, true)); // fallback SSL

                        foreach (var bd in local_ListenSSLFallback)
                        {
                            HttpServerSlot ssvr = new HttpServerSlot(this, new TcpListener(new IPEndPoint(bd.Address, bd.Port)), true, _Statitics.GetOrCreateForLAD(bd));
                            ssvr.Start();
                            local_accessPointToStopOnFailure.Add(ssvr);
                        }
                        // à que là, on a réussi
                        foreach(var ssvr in local_accessPointToStopOnFailure)
                        {
                            Logs.Info("écoute automatique en SSL sur {0}", ssvr.LocalEndPoint.ToString());
                            local_accessPoints.Add(ssvr);
                        }
                        // Stops at the first port on which every family bound successfully.
                        break;
                    }
                    catch
                    {
                        // a priori, le port était déjà pris, on ne démarre pas...
                        foreach (HttpServerSlot ssvr in local_accessPointToStopOnFailure)
                            ssvr.BeginStop();
                        local_accessPointToStopOnFailure.Clear();
                    }

                }
            }
            // Published only after all binding attempts have finished.
            _AccessPoints = local_accessPoints.ToArray();

            // Asks the UPnP manager, when one is set, to open the ports actually being listened
            // on.
            _UPNPBoxManager?.OpenPortsFor(Logs, CurrentlyListenOn);

            var local_accessPointRunning = new List<Task>(); 
            foreach (var v in _AccessPoints)
                local_accessPointRunning.Add(v.RunAsync());
            await Task.WhenAll(local_accessPointRunning).ConfigureAwait(false);
        }

        /// <summary>
        /// Null before RunAsync and after Stop. Readers copy it to a local first.
        /// </summary>
        HttpServerSlot[] _AccessPoints;

        public void SetSessionManager(HttpSessionsManager sessionsManager)
        {
            _SessionsManager = sessionsManager;
        }

        /// <summary>
        /// Arrête les services du serveur HTTP
        /// </summary>
        public void Stop()
        {
            // Defaults to waiting for termination with a 30-second timeout.
            Stop(true, 30);
        }
        /// <summary>
        /// Arrête les services du serveur HTTP
        /// </summary>
        /// <param name="waitForTermination">Attend la fin des connexion en cours</param>
        public void Stop(bool waitForTermination)
        {
            Stop(waitForTermination, 30);
        }
        
        /// <summary>
        /// Renvoi les statistiques d'utilisation du serveur
        /// </summary>
        /// <returns></returns>
        public IOStatsCollection GetStatistics()
        {
            // Returns a copy, so callers get a snapshot that later traffic does not change.
            return _Statitics.Copy();
        }

        public List<HttpUsage> GetUsages()
        {
            var l = new List<HttpUsage>();
            // Before start or after Stop the slot array is null, and an empty list is returned.
            foreach(var v in _AccessPoints ?? new HttpServerSlot[0])
            {
                v.CollectUsages(l);
            }
            return l;
        }

        /// <summary>
        /// Arrête les services du serveur HTTP
        /// </summary>
        /// <param name="waitForTermination">Attend la fin des connexion en cours</param>
        /// <param name="timeout">Temps en second d'attente de la fin des connexions</param>
        public void Stop(bool waitForTermination, int timeout)
        {
            // cas d'arrêt global de l'application
            if (_AccessPoints != null)
                Logs.Info("demande d'arrêt du service {0}", InternalName);
            // The field is cleared before the slots are stopped, so a second Stop call finds null
            // and does nothing, and CurrentlyListenOn becomes empty at once.
            var ap = _AccessPoints;
            if (ap != null)
            {
                Logs.Info("arrêt du service {0}", InternalName);
                _AccessPoints = null;

                // Every slot is asked to stop before the UPnP mappings are cleaned up.
                foreach (HttpServerSlot ssvr in ap)
                    ssvr.BeginStop();

                _UPNPBoxManager?.CleanUp();

                if (waitForTermination)
                {
                    DateTime tStart = DateTime.UtcNow;
                }
            }
        }

        public delegate void CompatibilityEventHandler (CompatibilityEventArgs args);
        public class CompatibilityEventArgs
        {
            /// <summary>
            /// The raw stream, the TCP client and the bytes already consumed let a handler take
            /// over a connection whose opening data did not fit normal HTTP handling.
            /// </summary>
            public readonly NetworkStream NetStream;
            public readonly TcpClient TcpLnk;
            public readonly byte[] BufferRead;
            internal CompatibilityEventArgs(NetworkStream netStream, TcpClient tcpClient, byte[] buffer)
            {
                NetStream = netStream;
                BufferRead = buffer;
                TcpLnk = tcpClient;
            }
        };

        /// <summary>
        /// Evénement déclanché lorsque le serveur rencontre un client qui nécessite une compatibilité particulière
        /// </summary>
        public event CompatibilityEventHandler CompatibilityRequired;
        /// <summary>
        /// Returns true when a handler is attached and has been invoked synchronously, telling the
        /// caller that the connection was handed off. Returns false when nobody is subscribed.
        /// </summary>
        internal bool OnCompatibiltyRequired(NetworkStream originalStream, TcpClient tcpClient, byte[] alreadyRead)
        {
            if (CompatibilityRequired != null)
            {
                CompatibilityRequired(new CompatibilityEventArgs(originalStream, tcpClient, alreadyRead));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Generation des pages d'erreur
        /// </summary>
        /// <param name="response"></param>
        /// <param name="error"></param>
        public virtual void OnBuildExceptionPage(HttpResponse response, Exception error)
        {
            // The status comes from the innermost exception: an HttpErrorException's own code, 404
            // for FileNotFoundException, and 500 for everything else.
            HttpStatusCode errorCode = HttpStatusCode.InternalServerError;
            // traverse inner exceptions
            Exception deepestError = error;
            var errorTable = new List<Exception>();
            while (error != null)
            {
                deepestError = error;
                // Inserting at the front leaves the list innermost first. Outer(Middle(Root))
                // yields [Root, Middle, Outer].
                errorTable.Insert(0, error);
                error = error.InnerException;
            }
            if (deepestError is HttpErrorException)
                errorCode = ((HttpErrorException)deepestError).ErrorCode;
            else if (deepestError is FileNotFoundException)
                errorCode = HttpStatusCode.NotFound;
            else
                errorCode = HttpStatusCode.InternalServerError;

            using (var strmWriter = new StreamWriter(response.ConfigureResponseStream("text/html; charset=utf-8", errorCode, 10)))
            {
                // Checks the content type the response actually ended up with before writing the
                // HTML markup.
                if (response.ContentType.StartsWith("text/html"))
                {
                    // si la page est dans le bon format, on affiche des infos
                    strmWriter.Write("<!-- ##!! ERROR !!## -->");
                    strmWriter.Write("<div class='fatal-error'>");
                    // traverse inner exceptions
                    foreach (Exception e in errorTable)
                    {
                        // Opens one nested div per exception, innermost first.
                        strmWriter.Write("<div class='fe-encapsulated'>");
                        strmWriter.Write("<p class='fe-titre'>");
                        // Messages are HTML-encoded before being written into the page.
                        strmWriter.Write(WebUtility.HtmlEncode(e.Message));
                        strmWriter.Write("</p>");
                        // For any status other than 500, only the innermost message is shown, and
                        // the loop stops after it.
                        if (errorCode != HttpStatusCode.InternalServerError)
                        {
                            // pas d'infos de debug
                            break;
                        }
                        // la pile d'appels n'est pas envoyée au client
                    }
                    foreach (Exception e in errorTable)
                    {
                        strmWriter.Write("</div>");
                    }
                    strmWriter.Write("</div>");
                }
                else
                {
                    // sinon au format texte simple, on affiche les messages (sans la pile d'appels)
                    foreach (Exception e in errorTable)
                    {
                        // The plain-text branch lists every message, innermost first, one per
                        // line.
                        strmWriter.Write("* ");
                        strmWriter.Write(e.Message);
                        strmWriter.Write("\r\n");
                    }
                }
            }

        }

        public virtual void OnBuildGenericResponsePage(HttpResponse response, System.Net.HttpStatusCode errorCode)
        {
            // The body is the enum name of the status. NotFound, for example, produces the text
            // "NotFound".
            response.ConfigureResponseString(errorCode.ToString(), "text/plain; charset=utf-8", errorCode);
        }

        internal async Task<bool> RequestAuthorizationAsync(HttpResponse response, string user, string password) {
            // Internal entry point forwarding to the overridable check.
            return await OnRequestAuthorizationAsync(response, user, password);
        }

        protected virtual async Task<bool> OnRequestAuthorizationAsync(HttpResponse response, string user, string password)
        {
            // The base implementation rejects all credentials. Task.Yield only keeps the method
            // genuinely asynchronous, so an override must supply the real check.
            await System.Threading.Tasks.Task.Yield();
            return false;
        }

        public DateTime? GetIsBanned(IPAddress address)
        {
            DateTime to;
            // An active ban returns its UTC end time. An expired entry triggers a purge of all
            // expired entries, and null is returned.
            if (_BanList.TryGetValue(address.ToString(), out to))
            {
                if (to > DateTime.UtcNow)
                    return to;
                else BanListPurge();
            }
            return null;
        }

        public void BanListPurge()
        {
            // ConcurrentDictionary allows removal while it is being enumerated, so expired entries
            // can be removed during this loop.
            foreach (var kv in _BanList)
            {
                if (kv.Value < DateTime.UtcNow)
                {
                    DateTime trash;
                    _BanList.TryRemove(kv.Key, out trash);
                }
            }
        }

        public void BanIP(IPAddress addr, TimeSpan time)
        {
            // Re-banning replaces the end time rather than extending it: a 10-minute ban followed
            // by a 1-minute ban ends after 1 minute. Existing connections from the address are
            // then closed in every running slot.
            _BanList.AddOrUpdate(addr.ToString(), DateTime.UtcNow.Add(time), (k, o) => { return DateTime.UtcNow.Add(time); });
            var ap = _AccessPoints;
            if (ap == null)
                return;
            // Iterates over a copy of the slot array.
            foreach (var svr in ap.ToArray())
            {
                svr.CloseClients(addr, false);
            }
        }

        public void UnbanIP(IPAddress addr)
        {
            DateTime to;
            // Removing an address that is not banned is a silent no-op.
            _BanList.TryRemove(addr.ToString(), out to);
        }

        /// <summary>
        /// Lazily built caches of local IPv4 subnets and IPv6 addresses, used by GetLinkType.
        /// </summary>
        private IPSubnet[] _OurSubnets = null;
        private IPAddress[] _IPs6 = null;

        /// <summary>
        /// Raffraichit les sous-réseaux détectés
        /// </summary>
        public void RefreshSubnets()
        {
            // Only the subnet cache is cleared, but GetLinkType rebuilds both caches whenever
            // either is null.
            _OurSubnets = null;
        }

        /// <summary>
        /// Vérifie si l'adresse IP distante figure sur un des sous-réseaux habituels
        /// </summary>
        /// <param name="remoteAddr"></param>
        /// <returns></returns>
        public LinkType GetLinkType(IPAddress remoteAddr)
        {
            // Loopback is classified as Local before any interface lookup.
            if (IPAddress.IsLoopback(remoteAddr))
                return LinkType.Local;
            IPSubnet[] nets = _OurSubnets;
            IPAddress[] ip6s = _IPs6;
            // Rebuilds the caches from every interface's unicast addresses: IPv4 addresses with
            // their mask become subnets, and IPv6 addresses are kept as a plain list. A failing
            // address is logged and skipped.
            if (nets == null || ip6s == null)
            {
                List<IPSubnet> l_Subnets = new List<IPSubnet>();
                List<IPAddress> l_Ips6 = new List<IPAddress>();
                foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    IPInterfaceProperties ipInterfaceProperties = networkInterface.GetIPProperties();
                    if (ipInterfaceProperties != null)
                    {
                        foreach (UnicastIPAddressInformation unicastIPAddressInformation in ipInterfaceProperties.UnicastAddresses)
                        {
                            if (unicastIPAddressInformation != null)
                            {
                                try
                                {
                                    if (unicastIPAddressInformation.Address.AddressFamily == AddressFamily.InterNetwork)
                                        l_Subnets.Add(new IPSubnet(unicastIPAddressInformation.Address, unicastIPAddressInformation.IPv4Mask));
                                    else if (unicastIPAddressInformation.Address.AddressFamily == AddressFamily.InterNetworkV6)
                                        l_Ips6.Add(unicastIPAddressInformation.Address);
                                }
                                catch (Exception xx)
                                {
                                    Logs.Error(xx, "erreur lors de la détection des paramètres de la carte pour l'IP {0}", unicastIPAddressInformation.Address);
                                }
                            }
                        }
                    }
                }
                nets = l_Subnets.ToArray();
                ip6s = l_Ips6.ToArray();
                // Both caches are published together after the scan.
                _OurSubnets = nets;
                _IPs6 = ip6s;
            }

            // IPv6 gets no subnet test. An exact match with one of our addresses is Host, a
            // link-local address is LAN, and everything else is WAN.
            if (remoteAddr.AddressFamily == AddressFamily.InterNetworkV6)
            {
                // détection des requêtes en IPv6 qui concernent une machine du sous-réseau local
                foreach (IPAddress v6 in ip6s)
                    if (v6.Equals(remoteAddr))
                        return LinkType.Host;
                if (remoteAddr.IsIPv6LinkLocal == true)
                    return LinkType.LAN;
                return LinkType.WAN;
            }
            else
            {
                LinkType lt = LinkType.WAN;
                foreach (var subnet in nets)
                {
                    if (subnet.Address.Equals(remoteAddr))
                    {
                        return LinkType.Host;
                    }
                    else if (subnet.IsOnSubnet(remoteAddr))
                    {
                        lt = LinkType.LAN;
                    }
                }
                return lt;
            }
        }
        
        /// <summary>
        /// Renvoi la liste des adresses IP sur lesquelles le serveur est lui-même joignable
        /// </summary>
        /// <returns></returns>
        public List<UnicastIPAddressInformation> GetReachableIPAddresses()
        {
            List<UnicastIPAddressInformation> l = new List<UnicastIPAddressInformation>();
            foreach (var ntfc in NetworkInterface.GetAllNetworkInterfaces())
            {
                var props = ntfc.GetIPProperties();
                foreach (var ipManageable in props.UnicastAddresses)
                {
                    foreach (var controlPoint in CurrentlyListenOn)
                    {
                        if (controlPoint.Address.AddressFamily == ipManageable.Address.AddressFamily) // même protocole
                        {
                            if (controlPoint.Address.AddressFamily == AddressFamily.InterNetworkV6)
                            {
                                // test pour IPv6
                                if (controlPoint.Address.ToString() == IPAddress.IPv6Any.ToString() || controlPoint.Address.ToString() == ipManageable.Address.ToString())
                                    l.Add(ipManageable);
                            }
                            else
                            {
                                // test pour IPv4
                                if (controlPoint.Address.ToString() == "0.0.0.0" || controlPoint.Address.ToString() == ipManageable.Address.ToString())
                                    l.Add(ipManageable);
                            }
                        }
                    }
                }
            }
            return l;
        }

        /// <summary>
        /// Renvoi l'IP public d'identification sur le réseau local
        /// </summary>
        /// <returns></returns>
        public IPAddress GetLanIP()
        {
            // 1. y a-t-il de la détection réseau ?
            List<IPSubnet> nets = new List<IPSubnet>();
            IPAddress notA = IPAddress.Parse("255.255.255.255");
            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                IPInterfaceProperties ipInterfaceProperties = networkInterface.GetIPProperties();
                if (ipInterfaceProperties != null)
                {
                    foreach (UnicastIPAddressInformation unicastIPAddressInformation in ipInterfaceProperties.UnicastAddresses)
                    {
                        if (unicastIPAddressInformation != null)
                        {
                            try
                            {
                                if (unicastIPAddressInformation.Address.AddressFamily == AddressFamily.InterNetwork)
                                {
                                    if (!notA.Equals(unicastIPAddressInformation.IPv4Mask))
                                        nets.Add(new IPSubnet(unicastIPAddressInformation.Address, unicastIPAddressInformation.IPv4Mask));
                                }
                            }
                            catch (Exception xx)
                            {
                                Logs.Error(xx, "erreur lors de la détection des paramètres de la carte pour l'IP {0}", unicastIPAddressInformation.Address);
                            }
                        }
                    }
                }
            }

            // 2. on liste les adresses IP publiques publiée
            // et on vérifie si l'une d'entre elle est sur un sous-réseau priorisé
            foreach (var ipInfo in GetReachableIPAddresses())
            {
                // Returns the first reachable, non-loopback IPv4 address that lies in one of those
                // subnets, in interface enumeration order, or null when there is none.
                if (ipInfo.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(ipInfo.Address))
                {
                    foreach (IPSubnet isn in nets)
                    {
                        if (isn.IsOnSubnet(ipInfo.Address))
                            return ipInfo.Address;
                    }
                }
            }
            // chou
            return null;
        }

        /// <summary>
        /// Returns the first reachable IPv6 address that is neither link-local nor loopback and is
        /// DNS eligible, or null when the server listens on no matching IPv6 address.
        /// </summary>
        public IPAddress GetPublicIPv6Address()
        {
            // 1. on liste les adresses IP publiques publiée
            // et on vérifie si l'une d'entre elle est sur un sous-réseau priorisé
            foreach (var ipInfo in GetReachableIPAddresses())
            {
                if (ipInfo.Address.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    // on ignore les addresses LocalLink
                    if (ipInfo.Address.IsIPv6LinkLocal == true || IPAddress.IsLoopback(ipInfo.Address) == true)
                        continue;
                    if (ipInfo.IsDnsEligible == true)
                        return ipInfo.Address;
                }
            }
            // chou
            return null;
        }
    }
}

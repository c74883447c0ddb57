// STAND-IN: remplace le serveur des API WebConnect et Core, qui ne peut être obtenu. Petit serveur
// construit sur EmbeddedHttpServer (HTTP, et HTTPS avec le pfx qu'on lui donne) : il garde les
// enregistrements du fichier JSON d'amorçage donné au démarrage et ceux qu'on lui envoie, et répond
// aux routes qu'appelle ClientWebConnect sous /api/WebConnect/ ainsi qu'à /api/Core/App/SharedKeyProof.
// Lancement : dotnet run --project stubs/ApiServer -- <amorce.json> <portHttp> [<portHttps> <fichier.pfx>]
using EmbeddedHttpServer;
using EmbeddedHttpServer.Constants;
using EmbeddedHttpServer.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace ApiServer
{
    public class ApiServer : HttpServer
    {
        /// <summary>route → (collection, champ clé, argument de la clé)</summary>
        static readonly Dictionary<string, string[]> _Routes = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "Catalog/Classification", new[] { "Classifications", "No", "no" } },
            { "Catalog/Magasin", new[] { "Magasins", "No", "no" } },
            { "Catalog/Marque", new[] { "Marques", "No", "no" } },
            { "Clients/Bon", new[] { "Bons", "CodeBon", "codeBon" } },
            { "Clients/Bons", new[] { "Bons" } },
            { "Clients/CartePrePaye", new[] { "CartesPrePayees", "CodeCarte", "codeCarte" } },
            { "Clients/CartePrePayes", new[] { "CartesPrePayees" } },
            { "Clients/Client", new[] { "Clients", "No", "id" } },
            { "Clients/ClientCarte", new[] { "Clients", "No", "id" } },
            { "Clients/Clients", new[] { "Clients" } },
            { "Clients/Diffusion", new[] { "Diffusions" } },
            { "Stocks/ConfirmationTransfert", new[] { "Transferts", "RefTransfert", "refTransfert" } },
            { "Stocks/DetailsPromotions", new[] { "DetailsPromotions" } },
            { "Stocks/Promotions", new[] { "Promotions" } },
            { "Stocks/Stocks", new[] { "Stocks" } },
            { "Stocks/Transfert", new[] { "Transferts", "RefTransfert", "refTransfert" } },
            { "Ventes/Reservation", new[] { "Reservations", "CodeReservation", "codeReservation" } },
            { "Ventes/ReservationPrepaiement", new[] { "Reservations", "CodeReservation", "codeReservation" } },
            { "Ventes/Reservations", new[] { "Reservations" } },
            { "Ventes/Vente", new[] { "Ventes", "CodeVente", "codeVente" } },
        };

        readonly JObject _Seed;
        readonly object _Sync = new object();

        public ApiServer(JObject seed) : base("api")
        {
            _Seed = seed;
            AddResource(new Route("/api/WebConnect/*", this, HandleWebConnect));
            AddResource(new Route("/api/Core/App/SharedKeyProof", this, HandleSharedKeyProof));
            AddResource(new Route("/api/Core/App/Binding", this, HandleBinding));
        }

        JArray Collection(string name)
        {
            var records = (JObject)(_Seed["records"] ?? (_Seed["records"] = new JObject()));
            return (JArray)(records[name] ?? (records[name] = new JArray()));
        }

        JObject Access(Func<JObject, bool> predicate)
        {
            return ((JArray)_Seed["accesses"] ?? new JArray()).OfType<JObject>().FirstOrDefault(predicate);
        }

        class Route : HttpResource
        {
            readonly ApiServer _Server;
            readonly Func<HttpRequest, object> _Handler;

            public Route(string path, ApiServer server, Func<HttpRequest, object> handler) : base(path, "application/json; charset=utf-8", false, HttpZipTransferPolicy.Auto)
            {
                _Server = server;
                _Handler = handler;
            }

            public override void Process(HttpRequest request, HttpResponse response)
            {
                object result;
                try
                {
                    lock (_Server._Sync)
                        result = _Handler(request);
                }
                catch (ApiError e)
                {
                    response.ConfigureResponseString(JsonConvert.SerializeObject(new { Message = e.Message }), ContentType, e.Code);
                    return;
                }
                if (result is byte[] bytes)
                    using (var s = response.ConfigureResponseStream("application/octet-stream"))
                        s.Write(bytes, 0, bytes.Length);
                else
                    response.ConfigureResponseString(result is string text ? text : JsonConvert.SerializeObject(result), ContentType);
            }
        }

        class ApiError : Exception
        {
            public readonly HttpStatusCode Code;
            public ApiError(HttpStatusCode code, string message) : base(message) { Code = code; }
        }

        /// <summary>
        /// Preuve de la clé partagée : HMAC-SHA256, clé partagée de l'accès, de l'empreinte (majuscules) du certificat présenté
        /// </summary>
        object HandleSharedKeyProof(HttpRequest request)
        {
            string guid;
            request.Query.TryGetValue("guid", out guid);
            var access = Access(a => (string)a["guid"] == guid);
            if (access == null || access["sharedKey"] == null || SSLCertificate == null || !request.IsSSL)
                return "";
            using (var hmac = new HMACSHA256(Convert.FromBase64String((string)access["sharedKey"])))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(SSLCertificate.GetCertHashString().ToUpper())));
        }

        void Authorize(HttpRequest request)
        {
            var key = request.GetHeader("X-API-Key");
            var token = request.GetHeader("X-API-Token");
            var access = key != null ? Access(a => (string)a["guid"] + "/" + (string)a["secret"] == key) : token != null ? Access(a => (string)a["token"] == token) : null;
            if (access == null)
                throw new ApiError(HttpStatusCode.Unauthorized, "accès refusé");
        }

        /// <summary>
        /// Association d'une application : nouveau secret et nouvelle clé partagée pour ce guid
        /// </summary>
        object HandleBinding(HttpRequest request)
        {
            Authorize(request);
            if (request.Method != "PUT")
                throw new ApiError(HttpStatusCode.MethodNotAllowed, request.Method);
            string guid;
            if (!request.Query.TryGetValue("guid", out guid) || guid == "")
                throw new ApiError(HttpStatusCode.BadRequest, "guid manquant");
            var accesses = (JArray)(_Seed["accesses"] ?? (_Seed["accesses"] = new JArray()));
            Access(a => (string)a["guid"] == guid)?.Remove();
            var access = new JObject()
            {
                ["guid"] = guid,
                ["secret"] = Convert.ToBase64String(RandomNumberGenerator.GetBytes(18)).Replace('/', '_').Replace('+', '-'),
                ["sharedKey"] = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)),
            };
            accesses.Add(access);
            return new JObject() { ["Guid"] = guid, ["Secret"] = access["secret"], ["SharedKey"] = access["sharedKey"] };
        }

        object HandleWebConnect(HttpRequest request)
        {
            Authorize(request);

            var route = request.Path.Substring("/api/WebConnect/".Length);
            var body = request.Body.Length > 0 ? JToken.Parse(Encoding.UTF8.GetString(request.Body)) : null;
            switch (route)
            {
                case "Config/Struture": return _Seed["records"]?["Structure"];
                case "Config/WebCatalogApp": return _Seed["records"]?["WebCatalogApp"];
                case "Clients/Diffusion": return Collection("Diffusions");
                case "Media/Photo":
                    var photo = _Seed["photos"]?[request.Query["noPhoto"]];
                    if (photo == null)
                        throw new ApiError(HttpStatusCode.NotFound, "photo introuvable");
                    return Convert.FromBase64String((string)photo);
            }
            string[] def;
            if (!_Routes.TryGetValue(route, out def))
            {
                // les listes du catalogue : Catalog/Xxx et Catalog/XxxExt lisent la collection Xxx
                if (!route.StartsWith("Catalog/"))
                    throw new ApiError(HttpStatusCode.NotFound, "route inconnue : " + route);
                var name = route.Substring(8);
                def = new[] { name.EndsWith("Ext") ? name.Substring(0, name.Length - 3) : name };
            }
            var records = Collection(def[0]);
            if (def.Length == 1)
                return List(records, request.Query);

            switch (request.Method + " " + route)
            {
                case "POST Stocks/ConfirmationTransfert":
                    var transfert = Find(records, def[1], (string)body["RefTransfert"]);
                    transfert["Termine"] = bool.Parse(request.Query["terminerTransfert"]);
                    transfert["QuantitesRecues"] = body["QuantitesRecues"];
                    transfert["DateModification"] = DateTime.UtcNow;
                    return new JObject() { ["RefTransfert"] = transfert["RefTransfert"], ["Termine"] = transfert["Termine"] };
                case "POST Ventes/ReservationPrepaiement":
                    var reservation = Find(records, def[1], request.Query[def[2]]);
                    var paiements = (JArray)(reservation["Paiements"] is JArray p ? p : (reservation["Paiements"] = new JArray()));
                    paiements.Add(body);
                    reservation["DateModification"] = DateTime.UtcNow;
                    return reservation;
                case "PUT Clients/ClientCarte":
                    var client = Find(records, def[1], request.Query[def[2]]);
                    string oldCode;
                    if (request.Query.TryGetValue("codeCarte", out oldCode) && (string)client["CodeCarte"] != oldCode)
                        throw new ApiError(HttpStatusCode.NotFound, "carte introuvable : " + oldCode);
                    client.Merge(body);
                    client["DateModification"] = DateTime.UtcNow;
                    return client;
            }
            switch (request.Method)
            {
                case "GET":
                    return Find(records, def[1], request.Query.GetValueOrDefault(def[2]));
                case "DELETE":
                    var removed = Find(records, def[1], request.Query.GetValueOrDefault(def[2]));
                    records.Remove(removed);
                    return removed;
                case "POST":
                case "PUT":
                    var record = (JObject)body;
                    if (record[def[1]] == null || record[def[1]].Type == JTokenType.Null)
                        record[def[1]] = records.Select(r => (long?)r[def[1]] ?? 0).DefaultIfEmpty(0).Max() + 1;
                    var existing = records.OfType<JObject>().FirstOrDefault(r => JToken.DeepEquals(r[def[1]], record[def[1]]));
                    if (existing != null)
                        records.Remove(existing);
                    record["DateModification"] = DateTime.UtcNow;
                    records.Add(record);
                    return record;
            }
            throw new ApiError(HttpStatusCode.MethodNotAllowed, request.Method + " " + route);
        }

        /// <summary>
        /// Un enregistrement par sa clé ; une clé JSON (objet) désigne l'enregistrement qui a tous ses champs renseignés, aux mêmes valeurs
        /// </summary>
        static JObject Find(JArray records, string keyField, string value)
        {
            Func<JObject, bool> match = value != null && value.StartsWith("{") ? Matches(JObject.Parse(value), false) : r => (string)r[keyField] == value;
            var found = records.OfType<JObject>().FirstOrDefault(match);
            if (found == null)
                throw new ApiError(HttpStatusCode.NotFound, "enregistrement introuvable : " + value);
            return found;
        }

        /// <param name="absentMatches">vrai : un champ du filtre que l'enregistrement n'a pas ne l'écarte pas (listes)</param>
        static Func<JObject, bool> Matches(JObject filter, bool absentMatches)
        {
            return r => filter.Properties().Where(p => p.Value.Type != JTokenType.Null).All(p =>
            {
                var field = r.GetValue(p.Name, StringComparison.OrdinalIgnoreCase);
                return field == null ? absentMatches : string.Equals(field.ToString(), p.Value.ToString(), StringComparison.OrdinalIgnoreCase);
            });
        }

        object List(JArray records, Dictionary<string, string> query)
        {
            IEnumerable<JObject> items = records.OfType<JObject>();
            var pager = new JObject();
            foreach (var arg in query)
            {
                var name = arg.Key;
                var value = arg.Value;
                if (name == "pager")
                    pager = JObject.Parse(value);
                else if (name == "derniereModification" || name == "derniereModifDate")
                {
                    var since = DateTime.Parse(value, null, System.Globalization.DateTimeStyles.AdjustToUniversal);
                    items = items.Where(r => r["DateModification"] != null && r["DateModification"].Type != JTokenType.Null && ((DateTime)r["DateModification"]).ToUniversalTime() >= since);
                }
                else if (name == "onlyActive")
                    items = items.Where(r => !bool.Parse(value) || (bool?)r["Actif"] == true);
                else if (name == "filtreProduit")
                {
                    // les lignes qui portent NoProduit sont filtrées par leur produit
                    var produit = Matches(JObject.Parse(value), true);
                    var produits = Collection("Produits").OfType<JObject>().Where(produit).Select(p => (string)p["No"]).ToList();
                    items = items.Where(r => r["NoProduit"] == null ? produit(r) : produits.Contains((string)r["NoProduit"]));
                }
                else if (value.StartsWith("{"))
                    items = items.Where(Matches(JObject.Parse(value), true));
                else
                    items = items.Where(Matches(new JObject() { [name] = value }, true));
            }
            var list = items.ToList();
            var sort = (string)pager["Sort"];
            if (!string.IsNullOrEmpty(sort))
            {
                var field = sort.TrimStart('-');
                Func<JObject, JToken> sortKey = r => r.GetValue(field, StringComparison.OrdinalIgnoreCase);
                var comparer = Comparer<JToken>.Create((a, b) => a == null ? (b == null ? 0 : -1) : b == null ? 1 : Comparer<object>.Default.Compare(((JValue)a).Value, ((JValue)b).Value));
                list = (sort.StartsWith("-") ? list.OrderByDescending(sortKey, comparer) : list.OrderBy(sortKey, comparer)).ToList();
            }
            int page = (int?)pager["Page"] ?? 1, size = (int?)pager["PageSize"] ?? 100;
            return new JObject() { ["Items"] = new JArray(list.Skip((page - 1) * size).Take(size)), ["Total"] = list.Count };
        }

        static void Main(string[] args)
        {
            var server = new ApiServer(JObject.Parse(File.ReadAllText(args[0])));
            var listen = new List<ListenAddressDirective>() { new ListenAddressDirective(IPAddress.Loopback, int.Parse(args[1]), false) };
            if (args.Length > 3)
            {
                server.SetDefaultSSLCert(new X509Certificate2(args[3]));
                listen.Add(new ListenAddressDirective(IPAddress.Loopback, int.Parse(args[2]), true));
                Console.WriteLine("empreinte du certificat : " + server.SSLCertificate.Thumbprint);
            }
            server.Configuration.BindAddresses = listen.ToArray();
            server.RunAsync(false);
            Console.WriteLine("API sur " + string.Join(", ", listen) + " ; Entrée pour arrêter");
            // entrée fermée (lancé en arrière-plan) : tourne jusqu'à l'arrêt du processus
            if (Console.ReadLine() == null)
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            server.Stop();
        }
    }
}

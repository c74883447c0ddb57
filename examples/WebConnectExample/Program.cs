/*
 * Calls WebConnect API endpoints named on the command line; after base URL, uid and secret come an
 * optional shared key and the calls, run and printed in order.
 */
using solsaVex.ClientApi.WebConnect;
using System;
using System.IO;
using System.Linq;

// Exemple : quelques appels de l'API WebConnect.
// usage : WebConnectExample <urlDeBase> <uid> <secret> [cléPartagée] [magasins|produits|structure|photo:N ...]
if (args.Length < 3)
{
    Console.Error.WriteLine("usage : WebConnectExample <urlDeBase> <uid> <secret> [cléPartagée] [magasins|produits|structure|photo:N ...]");
    return 2;
}
var client = new ClientWebConnect(args[0]);
var calls = args.Skip(3).ToList();
// The first extra argument counts as the shared key only when at least 40 characters long and free
// of ':', so call names and photo:N never qualify.
string sharedKey = calls.Count > 0 && calls[0].Length >= 40 && !calls[0].Contains(':') ? calls[0] : null;
if (sharedKey != null)
    calls.RemoveAt(0);
client.SetCredentials(args[1], args[2], sharedKey);
// Without calls, structure, stores and products are fetched.
if (calls.Count == 0)
    calls.AddRange(new[] { "structure", "magasins", "produits" });
foreach (var call in calls)
{
    if (call == "magasins")
        foreach (var m in client.CatalogGetMagasins().Items)
            Console.WriteLine("magasin {0} {1} {2}", m.No, m.Code, m.Nom);
    else if (call == "produits")
        foreach (var p in client.CatalogGetProduits().Items)
            Console.WriteLine("produit {0} {1} {2}", p.No, p.Code, p.Libelle);
    else if (call == "structure")
        Console.WriteLine("structure {0}", client.ConfigGetStruture().Structure);
    else if (call.StartsWith("photo:"))
        client.MediaGetPhoto(a => { var ms = new MemoryStream(); a.ResponseStream.CopyTo(ms); Console.WriteLine("photo {0} : {1} octets", call.Substring(6), ms.Length); }, long.Parse(call.Substring(6)));
}
return 0;

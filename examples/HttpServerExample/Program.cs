using EmbeddedHttpServer;
using EmbeddedHttpServer.Core;
using System;
using System.Net;

// Exemple : sert un dossier ou un .zip sur un port, jusqu'à Entrée ou la fin de l'entrée standard.
// usage : HttpServerExample <dossier|fichier.zip> <port> [--https <domaine>] [--upnp]
if (args.Length < 2)
{
    Console.Error.WriteLine("usage : HttpServerExample <dossier|fichier.zip> <port> [--https <domaine>] [--upnp]");
    return 2;
}
int port = int.Parse(args[1]);
var server = new HttpServer("exemple");
server.Configuration.DefaultServicePort = port;
server.Configuration.BindAddresses = new[] { new ListenAddressDirective(IPAddress.Any, port, false) };
server.AddResourcesFromDisk("/", args[0]);
bool autoSSL = false;
for (int i = 2; i < args.Length; ++i)
{
    if (args[i] == "--https" && i + 1 < args.Length)
    {
        // certificat <domaine>.pfx du dossier des certificats, sinon généré (Let's Encrypt)
        autoSSL = server.LoadCertificate(args[++i], true);
    }
    else if (args[i] == "--upnp")
    {
        server.SetUPNPAutoConfig(false, "HttpServerExample");
    }
}
server.RunAsync(autoSSL);
System.Threading.Thread.Sleep(300);
foreach (var lad in server.CurrentlyListenOn)
    Console.WriteLine("écoute sur " + lad);
Console.WriteLine("Entrée pour arrêter");
Console.ReadLine();
server.Stop();
return 0;

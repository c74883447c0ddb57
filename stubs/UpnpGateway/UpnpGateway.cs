// STAND-IN: remplace une passerelle Internet UPnP (un appareil). Elle répond à la découverte SSDP
// (M-SEARCH en UDP) sur l'adresse qu'on lui donne, sert la description de l'appareil et reçoit les
// appels SOAP AddPortMapping / DeletePortMapping, dont elle tient la table des redirections.
// Construite sur EmbeddedHttpServer. Lancement : dotnet run --project stubs/UpnpGateway -- [portUdp]
using EmbeddedHttpServer;
using EmbeddedHttpServer.Constants;
using EmbeddedHttpServer.Core;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace UpnpGateway
{
    public class PortMapping
    {
        public string Protocol, InternalClient, Description;
        public int ExternalPort, InternalPort;
    }

    public class Gateway : IDisposable
    {
        const string ServiceType = "urn:schemas-upnp-org:service:WANIPConnection:1";
        readonly UdpClient _Udp;
        readonly HttpServer _Http;
        readonly int _HttpPort;

        /// <summary>table des redirections : "TCP:port" → redirection</summary>
        public readonly ConcurrentDictionary<string, PortMapping> Mappings = new ConcurrentDictionary<string, PortMapping>();

        public event Action Changed;

        public IPEndPoint DiscoveryEndPoint { get { return (IPEndPoint)_Udp.Client.LocalEndPoint; } }

        public Gateway(int udpPort, int httpPort)
        {
            _HttpPort = httpPort;
            _Http = new HttpServer("passerelle");
            _Http.Configuration.BindAddresses = new[] { new ListenAddressDirective(IPAddress.Loopback, httpPort, false) };
            _Http.AddResource(new HttpResourceFromStream("/desc.xml", "text/xml", () => new MemoryStream(Encoding.UTF8.GetBytes(
                "<?xml version=\"1.0\"?><root xmlns=\"urn:schemas-upnp-org:device-1-0\"><device><deviceType>urn:schemas-upnp-org:device:InternetGatewayDevice:1</deviceType>" +
                "<serviceList><service><serviceType>" + ServiceType + "</serviceType><controlURL>/ctl/IPConn</controlURL></service></serviceList></device></root>")), false, HttpZipTransferPolicy.Never));
            _Http.AddResource(new ControlResource(this));
            _Http.RunAsync(false);
            _Udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, udpPort));
            Task.Run(DiscoveryLoop);
        }

        async Task DiscoveryLoop()
        {
            while (true)
            {
                UdpReceiveResult r;
                try { r = await _Udp.ReceiveAsync(); } catch { return; }
                var text = Encoding.ASCII.GetString(r.Buffer);
                // An M-SEARCH is answered whenever its text merely contains the gateway type or
                // ssdp:all; the MAN header and the exact ST line are not checked, as a UPnP device
                // checks them.
                if (!text.StartsWith("M-SEARCH") || !(text.Contains("InternetGatewayDevice") || text.Contains("ssdp:all")))
                    continue;
                var answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nCACHE-CONTROL: max-age=120\r\nST: urn:schemas-upnp-org:device:InternetGatewayDevice:1\r\n" +
                    "USN: uuid:upnp-gateway-stand-in::urn:schemas-upnp-org:device:InternetGatewayDevice:1\r\nLOCATION: http://127.0.0.1:" + _HttpPort + "/desc.xml\r\n\r\n");
                await _Udp.SendAsync(answer, answer.Length, r.RemoteEndPoint);
            }
        }

        class ControlResource : HttpResource
        {
            readonly Gateway _Gw;
            public ControlResource(Gateway gw) : base("/ctl/IPConn", "text/xml; charset=utf-8", false, HttpZipTransferPolicy.Never) { _Gw = gw; }

            public override void Process(HttpRequest request, HttpResponse response)
            {
                var action = XDocument.Parse(Encoding.UTF8.GetString(request.Body)).Descendants().First(e => e.Name.LocalName == "Body").Elements().First();
                Func<string, string> arg = n => action.Elements().FirstOrDefault(e => e.Name.LocalName == n)?.Value;
                // Mappings are keyed only by protocol and external port. NewRemoteHost and
                // NewLeaseDuration are ignored, so entries never expire, and an add overwrites any
                // entry already held for that key.
                var key = arg("NewProtocol") + ":" + arg("NewExternalPort");
                // An unknown action, or a delete of an absent entry, gives a plain HTTP 500 here
                // rather than the SOAP fault with a UPnP error code that a real gateway returns.
                if (action.Name.LocalName == "AddPortMapping")
                    _Gw.Mappings[key] = new PortMapping() { Protocol = arg("NewProtocol"), ExternalPort = int.Parse(arg("NewExternalPort")), InternalPort = int.Parse(arg("NewInternalPort")), InternalClient = arg("NewInternalClient"), Description = arg("NewPortMappingDescription") };
                else if (action.Name.LocalName != "DeletePortMapping" || !_Gw.Mappings.TryRemove(key, out _))
                    throw new EmbeddedHttpServer.Exceptions.HttpErrorException(HttpStatusCode.InternalServerError, "action refusée : " + action.Name.LocalName + " " + key);
                _Gw.Changed?.Invoke();
                response.ConfigureResponseString("<?xml version=\"1.0\"?><s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><u:" + action.Name.LocalName + "Response xmlns:u=\"" + ServiceType + "\"/></s:Body></s:Envelope>", ContentType);
            }
        }

        public void Dispose()
        {
            _Udp.Dispose();
            _Http.Stop();
        }

        static void Main(string[] args)
        {
            int udpPort = args.Length > 0 ? int.Parse(args[0]) : 1900;
            using (var gw = new Gateway(udpPort, args.Length > 1 ? int.Parse(args[1]) : 49152))
            {
                gw.Changed += () => Console.WriteLine("redirections : " + string.Join(", ", gw.Mappings.Values.Select(m => m.Protocol + " " + m.ExternalPort + " -> " + m.InternalClient + ":" + m.InternalPort + " (" + m.Description + ")")));
                Console.WriteLine("passerelle UPnP sur udp://" + gw.DiscoveryEndPoint + " ; Entrée pour arrêter");
                // entrée fermée (lancé en arrière-plan) : tourne jusqu'à l'arrêt du processus
                if (Console.ReadLine() == null)
                    System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
        }
    }
}

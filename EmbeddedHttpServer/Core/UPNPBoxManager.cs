/*
 * Opens the server's ports on the network gateway through UPnP IGD. Discover sends one SSDP
 * M-SEARCH over UDP and reads replies until a LOCATION leads to a description offering a
 * WANIPConnection or WANPPPConnection service, whose type and control URL are then cached.
 * OpenPortsFor sends an AddPortMapping SOAP request for each IPv4 listen point, with the same
 * external and internal port, and records every port that succeeds. CleanUp later sends
 * DeletePortMapping for those recorded ports. Errors are logged rather than thrown to the caller.
 */
using logger;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace EmbeddedHttpServer.Core
{
    /// <summary>
    /// Ouverture des ports d'écoute sur la passerelle du réseau (UPnP IGD : découverte SSDP puis appels SOAP)
    /// </summary>
    internal class UPNPBoxManager
    {
        /// <summary>
        /// Adresse de découverte SSDP ; la variable d'environnement UPNP_DISCOVERY_ADDRESS la remplace (ex. 127.0.0.1:1900)
        /// </summary>
        public static string DiscoveryAddress = Environment.GetEnvironmentVariable("UPNP_DISCOVERY_ADDRESS") ?? "239.255.255.250:1900";

        readonly string _ServiceName;
        /// <summary>
        /// Protocol and port of each successful mapping, kept for CleanUp.
        /// </summary>
        readonly List<KeyValuePair<string, int>> _OpenedPorts = new List<KeyValuePair<string, int>>();
        Uri _ControlUrl;
        string _ServiceType;
        /// <summary>
        /// Stored by OpenPortsFor for CleanUp's logging; it stays null if CleanUp runs first, hence
        /// the null-conditional call there.
        /// </summary>
        ULog _Logs;

        public bool IsTLR { get; private set; }

        public UPNPBoxManager(bool isTLR, string serviceName)
        {
            IsTLR = isTLR;
            _ServiceName = serviceName;
        }

        /// <summary>
        /// Demande à la passerelle d'ouvrir chaque port d'écoute
        /// </summary>
        public void OpenPortsFor(ULog logs, ListenAddressDirective[] listenPoints)
        {
            _Logs = logs;
            try
            {
                if (!Discover())
                {
                    logs.Warning("aucune passerelle UPnP trouvée");
                    return;
                }
                // Only IPv4 listen points are mapped; IPv6 ones are skipped.
                foreach (var lp in listenPoints.Where(l => l.Address.AddressFamily == AddressFamily.InterNetwork))
                {
                    // A wildcard listen address is replaced by this machine's address on the route
                    // to the gateway; a specific address is sent as is.
                    var internalClient = IPAddress.Any.Equals(lp.Address) ? LocalAddressTowards(_ControlUrl.Host) : lp.Address.ToString();
                    Soap("AddPortMapping", new Dictionary<string, string>()
                    {
                        { "NewRemoteHost", "" }, { "NewExternalPort", lp.Port.ToString() }, { "NewProtocol", "TCP" },
                        { "NewInternalPort", lp.Port.ToString() }, { "NewInternalClient", internalClient }, { "NewEnabled", "1" },
                        { "NewPortMappingDescription", _ServiceName }, { "NewLeaseDuration", "0" },
                    });
                    // Recorded only after the SOAP call returns, so CleanUp only deletes mappings
                    // that were created.
                    lock (_OpenedPorts)
                        _OpenedPorts.Add(new KeyValuePair<string, int>("TCP", lp.Port));
                    logs.Info("port {0} ouvert sur la passerelle UPnP pour {1}", lp.Port, _ServiceName);
                }
            }
            catch (Exception xx)
            {
                logs.Error(xx, "erreur lors de l'ouverture des ports UPnP");
            }
        }

        /// <summary>
        /// Retire de la passerelle les ports ouverts
        /// </summary>
        public void CleanUp()
        {
            KeyValuePair<string, int>[] opened;
            // Copying and clearing under the lock means a second CleanUp sends nothing again. The
            // slow SOAP calls run outside the lock.
            lock (_OpenedPorts)
            {
                opened = _OpenedPorts.ToArray();
                _OpenedPorts.Clear();
            }
            foreach (var port in opened)
            {
                try
                {
                    Soap("DeletePortMapping", new Dictionary<string, string>() { { "NewRemoteHost", "" }, { "NewExternalPort", port.Value.ToString() }, { "NewProtocol", port.Key } });
                }
                catch (Exception xx)
                {
                    // Each port is deleted independently, so one failure does not stop the rest.
                    _Logs?.Error(xx, "erreur lors de la fermeture du port UPnP {0}", port.Value);
                }
            }
        }

        bool Discover()
        {
            // After one successful discovery the cached control URL is reused without another
            // search.
            if (_ControlUrl != null)
                return true;
            var parts = DiscoveryAddress.Split(':');
            var target = new IPEndPoint(IPAddress.Parse(parts[0]), int.Parse(parts[1]));
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Any, 0)))
            {
                // Receive throws SocketException after 3 seconds without a reply, which ends
                // discovery with false.
                udp.Client.ReceiveTimeout = 3000;
                var search = Encoding.ASCII.GetBytes("M-SEARCH * HTTP/1.1\r\nHOST: " + DiscoveryAddress + "\r\nST: urn:schemas-upnp-org:device:InternetGatewayDevice:1\r\nMAN: \"ssdp:discover\"\r\nMX: 2\r\n\r\n");
                udp.Send(search, search.Length, target);
                try
                {
                    while (true)
                    {
                        IPEndPoint from = null;
                        var answer = Encoding.ASCII.GetString(udp.Receive(ref from));
                        var location = Regex.Match(answer, @"^LOCATION:\s*(\S+)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                        // A reply whose description has no suitable service is skipped and the
                        // next reply awaited. A download or parse error is not a SocketException,
                        // so it reaches OpenPortsFor's catch.
                        if (location.Success && ReadDescription(new Uri(location.Groups[1].Value)))
                            return true;
                    }
                }
                catch (SocketException)
                {
                    return false; // délai dépassé
                }
            }
        }

        bool ReadDescription(Uri location)
        {
            XDocument doc;
            using (var web = new WebClient())
                doc = XDocument.Parse(web.DownloadString(location));
            // Matches on LocalName, so the description's XML namespace does not matter; the first
            // suitable service wins.
            foreach (var service in doc.Descendants().Where(e => e.Name.LocalName == "service"))
            {
                var type = service.Elements().FirstOrDefault(e => e.Name.LocalName == "serviceType")?.Value ?? "";
                if (type.Contains(":WANIPConnection:") || type.Contains(":WANPPPConnection:"))
                {
                    _ServiceType = type;
                    // controlURL is resolved against the description's own URL, so a relative path
                    // such as "/ctl" keeps the gateway's host and port.
                    _ControlUrl = new Uri(location, service.Elements().First(e => e.Name.LocalName == "controlURL").Value);
                    return true;
                }
            }
            return false;
        }

        static string LocalAddressTowards(string host)
        {
            // Connecting a UDP socket sends nothing; it only lets the OS pick the local address
            // for that route. The port merely completes the endpoint.
            using (var s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                s.Connect(host, 1900);
                return ((IPEndPoint)s.LocalEndPoint).Address.ToString();
            }
        }

        void Soap(string action, Dictionary<string, string> args)
        {
            var body = new StringBuilder();
            body.Append("<?xml version=\"1.0\"?><s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\" s:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\"><s:Body>");
            body.Append("<u:").Append(action).Append(" xmlns:u=\"").Append(_ServiceType).Append("\">");
            foreach (var a in args)
                body.Append('<').Append(a.Key).Append('>').Append(WebUtility.HtmlEncode(a.Value)).Append("</").Append(a.Key).Append('>');
            body.Append("</u:").Append(action).Append("></s:Body></s:Envelope>");
            using (var web = new WebClient())
            {
                web.Headers["Content-Type"] = "text/xml; charset=\"utf-8\"";
                // The SOAPAction header is the quoted service type and action joined by '#'.
                web.Headers["SOAPAction"] = "\"" + _ServiceType + "#" + action + "\"";
                // WebClient throws on an error status, which the callers' catch blocks log.
                web.UploadString(_ControlUrl, "POST", body.ToString());
            }
        }
    }
}

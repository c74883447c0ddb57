/*
 * Holds an address and a mask, and tests whether another address belongs to the same network by
 * masking both addresses byte by byte with the same mask and comparing the results.
 */
using System;
using System.Net;

namespace EmbeddedHttpServer.Utils
{
    /// <summary>
    /// Sous-réseau IPv4 : une adresse et son masque
    /// </summary>
    public class IPSubnet
    {
        public IPAddress Address { get; private set; }
        public IPAddress Mask { get; private set; }

        public IPSubnet(IPAddress address, IPAddress mask)
        {
            if (address == null || mask == null) throw new ArgumentNullException();
            Address = address;
            Mask = mask;
        }

        /// <summary>
        /// Vrai si l'adresse est sur ce sous-réseau
        /// </summary>
        public bool IsOnSubnet(IPAddress other)
        {
            byte[] a = Address.GetAddressBytes(), m = Mask.GetAddressBytes(), o = other.GetAddressBytes();
            if (o.Length != a.Length || m.Length != a.Length)
                return false;
            for (int i = 0; i < a.Length; ++i)
                if ((a[i] & m[i]) != (o[i] & m[i]))
                    return false;
            return true;
        }
    }
}

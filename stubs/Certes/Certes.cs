// STAND-IN: remplace la bibliothèque ACME Certes, qui n'est pas servie ici, pour les seuls appels
// que fait HttpServer.LetsEncryptGenerate. Aucune autorité n'est contactée : le certificat est
// émis localement (vraie paire de clés, vrai certificat X.509 dont le sujet est le domaine, signé
// par une autorité locale créée au démarrage) et exporté en PFX. Le défi DNS-01 est refusé
// (statut Invalid) pour un nom qui n'est pas un nom de domaine valide.
using Certes.Acme;
using Certes.Acme.Resource;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Certes
{
    public enum KeyAlgorithm { ES256 }

    public interface IKey
    {
        KeyAlgorithm Algorithm { get; }
        string ToPem();
        /// <summary>valeur TXT du défi DNS-01 : base64url(SHA-256(jeton + "." + empreinte JWK))</summary>
        string DnsTxt(string token);
    }

    internal class EcKey : IKey
    {
        internal readonly AsymmetricCipherKeyPair Pair;

        internal EcKey(AsymmetricCipherKeyPair pair) { Pair = pair; }

        public KeyAlgorithm Algorithm { get { return KeyAlgorithm.ES256; } }

        public string ToPem()
        {
            var text = new StringWriter();
            new PemWriter(text).WriteObject(Pair.Private);
            return text.ToString();
        }

        public string DnsTxt(string token)
        {
            var pub = (ECPublicKeyParameters)Pair.Public;
            var jwk = "{\"crv\":\"P-256\",\"kty\":\"EC\",\"x\":\"" + Base64Url(pub.Q.AffineXCoord.GetEncoded()) + "\",\"y\":\"" + Base64Url(pub.Q.AffineYCoord.GetEncoded()) + "\"}";
            using (var sha = SHA256.Create())
            {
                var thumbprint = Base64Url(sha.ComputeHash(Encoding.UTF8.GetBytes(jwk)));
                return Base64Url(sha.ComputeHash(Encoding.UTF8.GetBytes(token + "." + thumbprint)));
            }
        }

        internal static string Base64Url(byte[] data)
        {
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }

    public static class KeyFactory
    {
        /// <summary>
        /// The algorithm argument is ignored here and a P-256 key is always made, whereas Certes
        /// builds the key for whichever algorithm is asked.
        /// </summary>
        public static IKey NewKey(KeyAlgorithm algorithm)
        {
            var gen = GeneratorUtilities.GetKeyPairGenerator("ECDSA");
            gen.Init(new ECKeyGenerationParameters(SecObjectIdentifiers.SecP256r1, new SecureRandom()));
            return new EcKey(gen.GenerateKeyPair());
        }

        public static IKey FromPem(string pem)
        {
            var pair = new PemReader(new StringReader(pem)).ReadObject() as AsymmetricCipherKeyPair;
            if (pair == null)
                throw new ArgumentException("clé PEM invalide");
            return new EcKey(pair);
        }
    }

    public class CsrInfo
    {
        public string CountryName { get; set; }
        public string State { get; set; }
        public string Locality { get; set; }
        public string Organization { get; set; }
        public string OrganizationUnit { get; set; }
        public string CommonName { get; set; }
    }

    public class AcmeContext
    {
        /// <summary>autorité locale qui signe les certificats émis</summary>
        static readonly IKey _IssuerKey = KeyFactory.NewKey(KeyAlgorithm.ES256);
        internal static readonly X509Name IssuerName = new X509Name("CN=Local ACME stand-in");

        public Uri DirectoryUri { get; private set; }
        public IKey AccountKey { get; private set; }

        /// <summary>
        /// The HTTP client and the bad-nonce retry count are ignored in this stub, while Certes
        /// uses them for its requests to the directory.
        /// </summary>
        public AcmeContext(Uri directoryUri, IKey accountKey = null, IAcmeHttpClient http = null, int badNonceRetryCount = 1)
        {
            DirectoryUri = directoryUri;
            AccountKey = accountKey ?? KeyFactory.NewKey(KeyAlgorithm.ES256);
        }

        /// <summary>
        /// Gives a new, empty account context at once, whereas Certes looks up on the server the
        /// account tied to the account key.
        /// </summary>
        public Task<IAccountContext> Account()
        {
            return Task.FromResult<IAccountContext>(new AccountContext());
        }

        public Task<IAccountContext> NewAccount(string email, bool termsOfServiceAgreed)
        {
            if (!termsOfServiceAgreed)
                throw new InvalidOperationException("les conditions d'utilisation doivent être acceptées");
            return Task.FromResult<IAccountContext>(new AccountContext() { Email = email });
        }

        public Task<IOrderContext> NewOrder(IList<string> identifiers)
        {
            return Task.FromResult<IOrderContext>(new OrderContext(identifiers.ToArray()));
        }

        class AccountContext : IAccountContext
        {
            public string Email;
        }

        class OrderContext : IOrderContext
        {
            readonly string[] _Identifiers;
            readonly List<ChallengeContext> _Challenges;

            public OrderContext(string[] identifiers)
            {
                _Identifiers = identifiers;
                _Challenges = identifiers.Select(d => new ChallengeContext(d)).ToList();
            }

            public Task<IEnumerable<IAuthorizationContext>> Authorizations()
            {
                return Task.FromResult(_Challenges.Select(c => (IAuthorizationContext)c));
            }

            public Task<CertificateChain> Generate(CsrInfo csr, IKey key)
            {
                if (_Challenges.Any(c => c.Status != ChallengeStatus.Valid))
                    throw new InvalidOperationException("la commande n'est pas validée");
                var gen = new X509V3CertificateGenerator();
                gen.SetSerialNumber(new BigInteger(64, new SecureRandom()).Add(BigInteger.One));
                gen.SetIssuerDN(IssuerName);
                // comme une autorité publique, seul le nom commun est repris de la demande
                gen.SetSubjectDN(new X509Name("CN=" + csr.CommonName));
                gen.SetNotBefore(DateTime.UtcNow.AddMinutes(-5));
                gen.SetNotAfter(DateTime.UtcNow.AddDays(90));
                gen.SetPublicKey(((EcKey)key).Pair.Public);
                gen.AddExtension(X509Extensions.SubjectAlternativeName, false, new GeneralNames(_Identifiers.Select(d => new GeneralName(GeneralName.DnsName, d)).ToArray()));
                var cert = gen.Generate(new Asn1SignatureFactory("SHA256WITHECDSA", ((EcKey)_IssuerKey).Pair.Private));
                return Task.FromResult(new CertificateChain(cert));
            }
        }

        class ChallengeContext : IAuthorizationContext, IChallengeContext
        {
            readonly string _Domain;
            public ChallengeStatus Status = ChallengeStatus.Pending;

            public ChallengeContext(string domain)
            {
                _Domain = domain;
                var token = new byte[32];
                new SecureRandom().NextBytes(token);
                Token = EcKey.Base64Url(token);
            }

            public string Token { get; private set; }

            public Task<IChallengeContext> Dns()
            {
                return Task.FromResult<IChallengeContext>(this);
            }

            /// <summary>
            /// Only the syntax of the name is checked, and the status is final at once; no TXT
            /// record is looked up. An ACME server instead compares the published record with the
            /// DnsTxt value, and Certes hands back whatever status the server reports.
            /// </summary>
            public Task<Challenge> Validate()
            {
                var valid = Regex.IsMatch(_Domain, @"^(?=.{1,253}$)([a-z0-9]([a-z0-9-]{0,61}[a-z0-9])?\.)+[a-z]{2,63}$", RegexOptions.IgnoreCase);
                Status = valid ? ChallengeStatus.Valid : ChallengeStatus.Invalid;
                return Task.FromResult(new Challenge()
                {
                    Status = Status,
                    Error = valid ? null : new AcmeError() { Detail = "DNS problem: invalid domain name " + _Domain }
                });
            }
        }
    }

    public class CertificateChain
    {
        readonly Org.BouncyCastle.X509.X509Certificate _Certificate;

        internal CertificateChain(Org.BouncyCastle.X509.X509Certificate certificate)
        {
            _Certificate = certificate;
        }

        public PfxBuilder ToPfx(IKey key)
        {
            return new PfxBuilder(_Certificate, key);
        }
    }

    public class PfxBuilder
    {
        readonly Org.BouncyCastle.X509.X509Certificate _Certificate;
        readonly IKey _Key;

        internal PfxBuilder(Org.BouncyCastle.X509.X509Certificate certificate, IKey key)
        {
            _Certificate = certificate;
            _Key = key;
        }

        public byte[] Build(string friendlyName, string password)
        {
            var store = new Pkcs12StoreBuilder().Build();
            store.SetKeyEntry(friendlyName, new AsymmetricKeyEntry(((EcKey)_Key).Pair.Private), new[] { new X509CertificateEntry(_Certificate) });
            using (var ms = new MemoryStream())
            {
                store.Save(ms, (password ?? "").ToCharArray(), new SecureRandom());
                return ms.ToArray();
            }
        }
    }
}

namespace Certes.Acme
{
    public static class WellKnownServers
    {
        public static readonly Uri LetsEncryptV2 = new Uri("https://acme-v02.api.letsencrypt.org/directory");
    }

    public interface IAcmeHttpClient { }

    public interface IAccountContext { }

    public interface IOrderContext
    {
        Task<IEnumerable<IAuthorizationContext>> Authorizations();
        Task<CertificateChain> Generate(CsrInfo csr, IKey key);
    }

    public interface IAuthorizationContext
    {
        Task<IChallengeContext> Dns();
    }

    public interface IChallengeContext
    {
        string Token { get; }
        Task<Challenge> Validate();
    }
}

namespace Certes.Acme.Resource
{
    public enum ChallengeStatus { Pending, Processing, Valid, Invalid }

    public class AcmeError
    {
        public string Detail { get; set; }
    }

    public class Challenge
    {
        public ChallengeStatus Status { get; set; }
        public AcmeError Error { get; set; }
    }
}

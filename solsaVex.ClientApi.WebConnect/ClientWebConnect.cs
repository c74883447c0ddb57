/*
 * Wraps a JSON web service behind one HttpWebRequest-based method per route, for catalogue reads
 * and for client, stock, sale and media calls. Init sets the base URL and one shared
 * JsonSerializer, which handles query values, request bodies, replies and error bodies alike.
 * SetCredentials, SetSessionToken and SetPinnedCertificate fill two shared fields: a pending
 * key-proof request, and the current header plus pinned thumbprint. Each endpoint method builds
 * its URL with GetCompleteURL and runs Authenticate while a proof is pending. It then configures
 * the request, writes any body through SendRequestBody, and passes the reply to HandleHttpResponse
 * or HandleHttpResponseStream. There, HandleHttpErrors turns every non-200 status into
 * ApiException.
 */
using ApiCatalog.Model;
using System;
using System.Text;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Threading;
using TemplateObjet.API;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Globalization;
using System.Security.Cryptography;
using Newtonsoft.Json;
using WebServiceCore.SQL;
using norteRo.Metier.BaseSetup.MetierTheme;
using norteRo.Metier.BaseSetup.MetierNiveau;
using norteRo.Metier.BaseSetup.MetierMarque;
using norteRo.Metier.BaseSetup.MetierMagasin;
using norteRo.Metier.BaseSetup.MetierGroupeThemes;
using norteRo.Metier.BaseSetup.MetierCollection;
using norteRo.Metier.BaseSetup.MetierClassification;
using norteRo.Metier.BaseSetup.MetierCategorie;
using ralrifen_Clients.MetierClient;
using ApiPolaris.WebConnect.Models;
using norteRo.Metier.MetierCliDiffusion;
using ralrifen_Ventes.MetierCPCarte;
using norteRo.Metier.Vente.MetierBon;
using norteRo.Metier.Mouvement.MetierMvt;
using norteRo.Metier.BaseSetup.MetierSaison;
using norteRo.Metier.BaseSetup.MetierTaille;
using RepCommon;
using ralrifen_Ventes.CdeClient.WebConnect;
using ralrifen_Ventes.MetierDebit;

namespace solsaVex.ClientApi.WebConnect
{    
    public class ClientWebConnect : RepClient.Api.IApiClient, IDisposable 
    {
        	/// <summary>
        	/// Init sets this to true at its end and Close sets it to false. Close is the only
        	/// method that tests it.
        	/// </summary>
        	private bool _Inited;
		/// <summary>
		/// Null until Init runs. GetCompleteURL and CustomCertificateValidation both read it
		/// without a null check, so Init must come before any request.
		/// </summary>
		private System.Uri _BaseUrl;
		/// <summary>
		/// One instance serves four jobs: query values in QueryArg.GetValueString, JSON bodies in
		/// SendRequestBody, reply parsing in HandleHttpResponse and structured errors in
		/// HandleHttpErrors. Changing its settings changes all four at once.
		/// </summary>
		private Newtonsoft.Json.JsonSerializer _Serializer;
		/// <summary>
		/// A non-null value means a key proof is still owed. Every endpoint method tests it before
		/// creating its request, and Authenticate sets it back to null once the proof succeeds.
		/// </summary>
		private AuthRequestInfo _AuthRequestInfo;
		/// <summary>
		/// Holds the header name and value sent with each request, plus the thumbprint that the
		/// certificate callback accepts. Readers copy it to a local first. Writers replace the
		/// whole object, except SetPinnedCertificate, which edits the thumbprint in place.
		/// </summary>
		private AuthInfo _AuthInfo;
		/// <summary>
		/// Signature of an optional hook that builds the whole proof URL from the pending request,
		/// guid included.
		/// </summary>
		private delegate string AuthenticateURLGetter(AuthRequestInfo info);
		/// <summary>
		/// While this is null, Authenticate builds the SharedKeyProof URL itself with
		/// GetCompleteURL.
		/// </summary>
		private AuthenticateURLGetter GetAuthenticateCallback = null;
		/// <summary>
		/// A semaphore with a single slot acts as a lock around Authenticate. Unlike the lock
		/// statement, its Wait accepts the caller's cancellation token, and each successful Wait
		/// must be paired with a Release in a finally block.
		/// </summary>
		private SemaphoreSlim _AuthMutex = new SemaphoreSlim(1, 1);
		/// <summary>
		/// Sent as the User-Agent header on the proof request and on every endpoint request.
		/// </summary>
		private string _UserAgent = "Vega API-Rester v1";
		/// <summary>
		/// In milliseconds. Each request copies it into both Timeout and ReadWriteTimeout when it
		/// is created, so a later SetTimeout only affects requests built afterwards.
		/// </summary>
		private int _DefaultTimeout = 600000; // 10 mns
		/// <summary>
		/// When false, endpoint requests use the platform's usual chain validation instead of the
		/// pinning callback. The key proof always pins.
		/// </summary>
		private bool _CustomCertValidation = true; // Attention, ne pas mettre à false au risque de ne plus pouvoir se connecter
		/// <summary>
		/// Header name for the "uid/secret" key. SetCredentials uses it, and so does the AuthInfo
		/// that Authenticate installs after a successful proof.
		/// </summary>
		private string _HttpHeaderApiKey = "X-API-Key";
		/// <summary>
		/// This is the service's root route. GetCompleteURL itself uses _BaseUrl, so that URL is
		/// expected to already include this path.
		/// </summary>
		public string GetRootPath()
		{
			// A fixed route string. GetCompleteURL and Authenticate do not call this method, so
			// changing it does not change how this class builds URLs.
			return "/api/WebConnect";
		}
		/// <summary>
		/// Leaves every field at its initialiser and sets no base URL. Init must follow before
		/// credentials are set or any request is made.
		/// </summary>
		public ClientWebConnect()
		{
		}
		/// <summary>
		/// Chains to the parameterless constructor, then runs Init with the given host.
		/// </summary>
		public ClientWebConnect(Uri host)
			 : this()
		{
			Init(host);
		}
		/// <summary>
		/// The string is parsed with new Uri, which throws UriFormatException for a relative or
		/// malformed address before Init is reached.
		/// </summary>
		public ClientWebConnect(string host)
			 : this(new Uri(host))
		{
		}
		/// <summary>
		/// Only delegates to Close. Each request disposes its own response inside a using block, so
		/// no open streams are left to release here.
		/// </summary>
		public void Dispose()
		{
			Close();
		}
		private void Close()
		{
			// Resets only the flag. The base URL, serializer, credentials and pin stay in place.
			if (_Inited)
			{
				_Inited = false;
			}
		}
		/// <summary>
		/// Re-initialising replaces the base URL and serializer. Credentials and pins are kept, and
		/// callbacks still compare against the new host.
		/// </summary>
		public void Init(Uri host)
		{
			// Close runs first so the flag is false while the fields are replaced, and becomes
			// true again only once the serializer is ready.
			Close();
			// Relative endpoints are appended to this URI, so its path should already include the
			// service root, such as a path ending in /api/WebConnect.
			_BaseUrl = host;
			// ISO dates and included defaults apply both to JSON bodies and to object query
			// arguments. With DefaultValueHandling.Include, zero and false fields are still sent.
			_Serializer = new JsonSerializer();
			_Serializer.DateFormatHandling = DateFormatHandling.IsoDateFormat;
			_Serializer.DefaultValueHandling = DefaultValueHandling.Include;
			_Inited = true;
		}
		public void SetTimeout(TimeSpan? ts)
		{
			if (ts.HasValue)
			{
				// Example: TimeSpan.FromMinutes(2) gives 120000 ms. A span above int.MaxValue
				// milliseconds, about 24.8 days, makes Convert.ToInt32 throw OverflowException.
				_DefaultTimeout = Convert.ToInt32(ts.Value.TotalMilliseconds);
			}
			else
			{
				// Null restores the 600000 ms default, which is 10 minutes.
				_DefaultTimeout = 600000;
			}
		}
		/// <summary>
		/// Switching to a session token discards any pending key proof and any previous pin,
		/// because a new AuthInfo is created without a thumbprint.
		/// </summary>
		public void SetSessionToken(string token)
		{
			_AuthRequestInfo = null;
			// The header is X-API-Token, not _HttpHeaderApiKey. With _CustomCertValidation on, a
			// later SetPinnedCertificate is what lets TLS requests through the certificate
			// callback.
			_AuthInfo = new AuthInfo("X-API-Token", token);
		}
		/// <summary>
		/// With a shared key, the key proof runs lazily on the first endpoint call. Without one, a
		/// plain "uid/secret" API key is sent straight away. The sharedKey must be valid Base64,
		/// otherwise Convert.FromBase64String throws FormatException.
		/// </summary>
		public void SetCredentials(string uid, string secret, string sharedKey = null)
		{
			// Over plain HTTP there is no certificate to pin, so the shared key is dropped and the
			// client falls back to the plain API key. Init must run before this call for the
			// scheme to be seen. With no base URL, the key is kept.
			if (_BaseUrl != null && _BaseUrl.Scheme == Uri.UriSchemeHttp)
			{ // sachant que
			  // * sur une URI https, utiliser le pinning de certificat n'est pas trop embêtant : il suffit
			  // par ex. de générer une PFX depuis le service puis coller le hash affiché dans cette méthode comme certificat homologué
			  // * sur une URI plain-old HTTP, le pinning de certificate, c'est fini : tous les acteurs en coupe réglée peuvent jouer du ssl-stripping, interception bidon, etc.
				sharedKey = null;
			}
			// Only null is tested here. Any key that survived the plain-HTTP check above selects
			// the proof path.
			if (sharedKey != null)
			{
				// An earlier key or token is dropped: the proof request accepts any certificate,
				// so it must not carry it.
				_AuthInfo = null;
				// The key is decoded to bytes now, so a bad Base64 string fails in this call and
				// not during the first request. Guid later becomes the proof's guid query
				// argument, and Guid with Secret forms the API key once the proof passes.
				_AuthRequestInfo = new AuthRequestInfo()
				{
					Guid = uid,
					Secret = secret,
					SharedKey = Convert.FromBase64String(sharedKey)
				};
			}
			else
			{
				// Clearing any pending proof means endpoint calls stop running Authenticate and
				// send this key directly.
				_AuthRequestInfo = null;
				// Example: uid "a1" and secret "s2" give the header value "a1/s2".
				var apiKey = uid + "/" + secret;
				// The existing AuthorizedCertThumbprint is not carried over. A new AuthInfo starts
				// with no pin.
				_AuthInfo = new AuthInfo(_HttpHeaderApiKey, apiKey);
			}
		}
		/// <summary>
		/// Accepts a certificate only for requests to the configured host and port. The
		/// SharedKeyProof path accepts any certificate and records its thumbprint for later
		/// verification. Every other path needs an exact match with the pinned thumbprint.
		/// Returning false rejects the connection whatever the normal chain validation said.
		/// </summary>
		private bool CustomCertificateValidation(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			// Requests other than HttpWebRequest, or requests to another host or port, fall
			// through to rejection.
			var req = sender as HttpWebRequest;
			// Uri.Port reports the scheme's default when none is written. A base URL without an
			// explicit port therefore matches a request on port 443 over https.
			if (req != null && req.RequestUri.Host == _BaseUrl.Host && req.RequestUri.Port == _BaseUrl.Port)
			{
				// The path is compared exactly, so a base URL with a path prefix would not match
				// here. It matches the URL Authenticate builds from the root.
				if (req.RequestUri.AbsolutePath == "/api/Core/App/SharedKeyProof")
				{ // c'est la requête de la phase de vérification initiale
					// Read once, so a concurrent SetCredentials or SetSessionToken cannot swap the
					// field between the null test and the write.
					var ari = _AuthRequestInfo;
					if (ari != null)
					{
						// Stored in uppercase so it compares equal to pins normalised the same way
						// in SetPinnedCertificate and later checks.
						ari.CertificateThumbprint = certificate.GetCertHashString().ToUpper();
					}
					// Accepting here lets the proof reply be read. Authenticate then rejects that
					// reply unless its HMAC matches the thumbprint captured here. With no pending
					// request, the certificate is still accepted but nothing is recorded.
					return true;
				}
				else
				{
					// Copied once, so the comparison uses the thumbprint of a single AuthInfo even
					// if another thread replaces the field during the handshake.
					var ai = _AuthInfo;
					// A null AuthInfo, or one with no thumbprint, rejects every connection on this
					// path. A pin has to be set either by the key proof or by SetPinnedCertificate
					// before any endpoint call can succeed over TLS.
					if (ai != null && ai.AuthorizedCertThumbprint == certificate.GetCertHashString().ToUpper())
					{
						// This is an ordinal comparison of two uppercase hex strings.
						// GetCertHashString yields a SHA-1 hash of 40 hex characters, so a pin of
						// any other length never matches.
						return true;
					}
				}
			}
			// Reached for other hosts or ports, for senders that are not HttpWebRequest, and for
			// pin mismatches. The platform then aborts the handshake, and the request fails with a
			// WebException that has no Response.
			return false;
		}
		/// <summary>
		/// Sets the thumbprint accepted for all non-proof requests. It is uppercased so it compares
		/// with GetCertHashString output, which is uppercased the same way. Passing null clears the
		/// pin.
		/// </summary>
		public void SetPinnedCertificate(string fingerprint)
		{
			if (fingerprint != null)
			{
				// Example: a pin given as "ab12" is stored as "AB12". Separators such as colons or
				// spaces are not removed, so the pin has to be given as plain hex.
				fingerprint = fingerprint.ToUpper();
			}
			// Copied to a local so the null test and the update act on the same object.
			var ai = _AuthInfo;
			if (ai == null)
			{
				// When no credentials exist yet, a placeholder header is created just to carry the
				// thumbprint. It is sent with every request until credentials replace this object.
				_AuthInfo = new AuthInfo("X-Comments", "binding", fingerprint);
			}
			else
			{
				// This mutates the shared AuthInfo in place, so requests already built with it see
				// the new pin at their next handshake.
				ai.AuthorizedCertThumbprint = fingerprint;
			}
		}
		/// <summary>
		/// Runs the shared-key proof. It sends a GET to SharedKeyProof with the guid, and during
		/// that handshake CustomCertificateValidation records the server thumbprint. The reply must
		/// equal the HMAC of that thumbprint under the shared key. On success, the API key and the
		/// proven pin replace _AuthInfo. Every endpoint method calls this while _AuthRequestInfo is
		/// set.
		/// </summary>
		private void Authenticate(CancellationToken ct = default(CancellationToken))
		{
			// Only one thread at a time may run the key proof. Callers that queued behind the
			// first one find _AuthRequestInfo already null at the check below and return without a
			// second round trip.
			_AuthMutex.Wait(ct);
			// The try block starts only after Wait has returned. A cancelled Wait therefore throws
			// before it, and finally only ever releases a slot that was actually taken.
			try
			{
				// The field is read once into a local so the rest of the method works on one
				// consistent object even if SetCredentials replaces the field meanwhile.
				var authReq = _AuthRequestInfo; // pour que le compilateur ne me dise pas que jusqu'à là c'est bon...
				if (authReq == null)
				{
					return;
				}
				// The handshake URL is built from the root path, not from the base URL's relative
				// prefix, because the endpoint starts with "/". A callback, when set, replaces
				// this URL entirely.
				var authReqUri = GetAuthenticateCallback == null ? GetCompleteURL("/api/Core/App/SharedKeyProof", new QueryArg[] { new QueryArg() { Name = "guid", Value = authReq.Guid } }) : GetAuthenticateCallback(authReq);
				// CreateHttp accepts only http and https URIs. Any other scheme, including one
				// returned by the hook, throws NotSupportedException.
				var authReqHttp = WebRequest.CreateHttp(authReqUri);
				// The proof uses the client-wide timeout. The RestJsonApiArgs of the endpoint call
				// that triggered it are not passed here, so their timeout does not apply.
				authReqHttp.Timeout = _DefaultTimeout;
				authReqHttp.ReadWriteTimeout = _DefaultTimeout;
				authReqHttp.UserAgent = _UserAgent;
				// JSON is requested, but the body is read as a raw string and compared as text,
				// never deserialised.
				authReqHttp.Accept = "application/json";
				authReqHttp.KeepAlive = false; // On évite ce nouvellement très commun (et chiant) Keep-Alive en pré-auth pour ne pas laisser l'API verbeuse même quand elle n'a pas besoin de l'être...
				// Redirects are refused so the proof and the captured certificate both come from
				// the configured host.
				authReqHttp.AllowAutoRedirect = false;
				// This callback is set unconditionally, unlike the endpoint methods. The proof
				// request is the one place where the certificate thumbprint gets recorded.
				authReqHttp.ServerCertificateValidationCallback = CustomCertificateValidation;
				var ai = _AuthInfo;
				if (ai != null)
				{
					// Only a header set after SetCredentials, for example one from
					// SetPinnedCertificate, is sent along with the proof request.
					authReqHttp.Headers.Add(ai.Header, ai.Value);
				}
				// A GET with no body, so no content type is set and no request stream is opened
				// before GetResponse.
				authReqHttp.Method = "GET";
				string authReqRsrc;
				// Unlike the endpoint methods, this call has no catch that converts a
				// WebException. A 4xx or 5xx proof reply escapes as a WebException, and the
				// finally block still releases the semaphore.
				using (var httpResponse = authReqHttp.GetResponse() as HttpWebResponse)
				{
					// Passing null for the args works because HandleHttpResponseString does not
					// read them. A 3xx reply arrives without an exception, since redirects are
					// off, and is raised here as ApiException.
					authReqRsrc = HandleHttpResponseString(httpResponse, null);
				}
				// An empty body or the JSON literal null means the service did not recognise the
				// guid. This check runs before any HMAC comparison.
				if (authReqRsrc == null || authReqRsrc == "" || authReqRsrc == "null")
				{
					// Callers receive a plain Exception, not ApiException, so no status code comes
					// with this failure.
					throw new Exception("L'identifiant n'a pas été reconnu par le service");
				}
				// This re-reads the field rather than the local copy taken under the mutex. In the
				// code shown, the field is cleared only by this method, SetSessionToken and
				// SetCredentials.
				var askingPinningCert = _AuthRequestInfo != null;
				if (askingPinningCert)
				{
					// The thumbprint is only filled by CustomCertificateValidation during the
					// handshake of the SharedKeyProof request. If it is still null, no certificate
					// was captured for this exchange, so there is nothing to check the proof
					// against.
					if (authReq.CertificateThumbprint == null)
					{
						// Also a plain Exception, raised before the shared key is used at all.
						throw new Exception("Impossible de lire le certificat distant !");
					}
					// The service's answer must equal the Base64 HMAC-SHA256 of the uppercase
					// thumbprint captured during the handshake, keyed with the shared key. A reply
					// only proves knowledge of the key if it is bound to the exact certificate
					// this connection saw.
					using (var hash = new HMACSHA256(authReq.SharedKey))
					{
						// Worked size: the hash input is the UTF-8 bytes of the 40-character
						// thumbprint, and SHA-256 yields 32 bytes. Base64 encodes those as 44
						// characters ending in one "=", so a reply of any other length fails the
						// test below.
						var expectedResponse = Convert.ToBase64String(hash.ComputeHash(System.Text.Encoding.UTF8.GetBytes(authReq.CertificateThumbprint)));
						if (authReqRsrc != expectedResponse)
						{
							// The comparison is exact and case-sensitive, so the reply body must
							// carry no surrounding quotes and no trailing newline.
							throw new Exception("Le certificat présenté par le service n'est pas homologué !");
						}
					}
					// From here on, every request sends the API key and is accepted only if the
					// server presents this same certificate. The pin comes from the proven
					// handshake, not from configuration.
					_AuthInfo = new AuthInfo(_HttpHeaderApiKey, authReq.Guid + "/" + authReq.Secret, authReq.CertificateThumbprint);
				}
				// Clearing the request info stops the endpoint methods from calling Authenticate
				// again. If authentication throws before this line, the info stays set and the
				// next call retries the proof.
				_AuthRequestInfo = null;
			}
			finally
			{
				// Runs on every path, including the early return for a proof that another thread
				// already completed.
				_AuthMutex.Release();
			}
		}
		/// <summary>
		/// Builds the full request URL. A relative endpoint is appended to the base URL text, while
		/// one starting with "/" is resolved with new Uri(base, endpoint), which replaces the base
		/// path. Example: with base path /api/WebConnect, "Catalog/Marque" gives
		/// /api/WebConnect/Catalog/Marque. "/api/Core/App/SharedKeyProof" gives that path on the
		/// same host and port.
		/// </summary>
		private string GetCompleteURL(string endpoint, QueryArg[] args = null)
		{
			var str = new StringBuilder();
			// Only the first character decides the branch. An endpoint string that already
			// contains "?" keeps it in both branches.
			if (!endpoint.StartsWith("/"))
			{
				// Appending the Uri object writes its ToString form, so a trailing slash given in
				// the base URL is preserved.
				str.Append(_BaseUrl);
				// This avoids a double slash when the base URL already ends with "/".
				if (!_BaseUrl.AbsolutePath.EndsWith("/"))
				{
					str.Append("/");
				}
				str.Append(endpoint);
			}
			else
			{
				// Resolving against the base also drops any query string the base URL had.
				str.Append(new Uri(_BaseUrl, endpoint).ToString());
			}
			// A null or empty array yields the bare path with no "?" at all.
			if (args != null && args.Length > 0)
			{
				// The "?" is added only when the endpoint has none. Each argument then starts with
				// "&", so the first query part comes out as "?&name=value".
				if (!endpoint.Contains("?"))
				{
					str.Append("?");
				}
				// Arguments keep their array order, so the URL lists them in the order each
				// endpoint method declares them.
				foreach (var qarg in args)
				{
					// Null values are left out entirely, so an omitted optional parameter never
					// reaches the server, not even as an empty value.
					if (qarg.Value != null)
					{
						// Example: arguments no = 7 and pager = null give "?&no=7", with the pager
						// left out entirely.
						str.Append("&");
						// Names and values are percent-escaped independently. JSON-serialised
						// objects travel as one escaped value.
						str.Append(Uri.EscapeDataString(qarg.Name));
						str.Append("=");
						// Example: the value "A B/1" is written as "A%20B%2F1". The braces and
						// quotes of JSON values are escaped the same way.
						str.Append(Uri.EscapeDataString(qarg.GetValueString(_Serializer)));
					}
				}
			}
			return str.ToString();
		}
		/// <summary>
		/// Signature for code that writes a request body itself through the args' RequestStream.
		/// SendRequestStream calls it once and closes the stream afterwards.
		/// </summary>
		public delegate void SendStreamCallback(SendStreamCallbackArgs args);
		/// <summary>
		/// Wraps one outgoing request for a SendStreamCallback. It opens the request stream only
		/// when the callback first asks for it, and Dispose closes that stream.
		/// </summary>
		public class SendStreamCallbackArgs : IDisposable
		{
			/// <summary>
			/// The request this wrapper serves, set once in the constructor.
			/// </summary>
			private HttpWebRequest _Request;
			/// <summary>
			/// Null until RequestStream is first read, and null again after Dispose.
			/// </summary>
			private Stream _RequestStream;
			/// <summary>
			/// Lets the callback set ContentLength, ContentType or other headers. These must be set
			/// before RequestStream is first read.
			/// </summary>
			public HttpWebRequest Request
			{
				get
				{
					return _Request;
				}
			}
			/// <summary>
			/// The stream is opened lazily, on first access. If no length was set, chunked transfer
			/// is switched on first, because it cannot be changed once the stream exists.
			/// </summary>
			public Stream RequestStream
			{
				get
				{
					if (_RequestStream == null)
					{
						// HttpWebRequest reports -1 until a length is set. Example: setting
						// ContentLength to 2048 first gives a fixed-length upload of exactly 2048
						// bytes, while leaving it unset gives a chunked upload.
						if (_Request.ContentLength < 0)
						{
							_Request.SendChunked = true;
						}
						// Opening the stream commits the request headers, so changing a header
						// after this point throws InvalidOperationException.
						_RequestStream = _Request.GetRequestStream();
					}
					return _RequestStream;
				}
			}
			public SendStreamCallbackArgs(HttpWebRequest request)
			{
				_Request = request;
				// The content type is fixed at construction. A callback may still override it
				// before touching RequestStream.
				_Request.ContentType = "application/octet-stream";
			}
			/// <summary>
			/// Closing the request stream completes the upload. GetResponse should be called only
			/// after this Dispose, which SendRequestStream guarantees through its using block.
			/// </summary>
			public void Dispose()
			{
				// Only a stream that was actually opened is closed. A callback that never touched
				// RequestStream leaves no stream to close here.
				if (_RequestStream != null)
				{
					_RequestStream.Dispose();
					// Clearing the field makes a second Dispose do nothing.
					_RequestStream = null;
				}
			}
		}
		/// <summary>
		/// Signature for code that consumes a reply body as a stream, as MediaGetPhoto uses it.
		/// </summary>
		public delegate void ReceiveStreamCallback(ReceiveStreamCallbackArgs args);
		/// <summary>
		/// Carries the live response and its body stream to a ReceiveStreamCallback. It neither
		/// owns nor disposes either of them.
		/// </summary>
		public class ReceiveStreamCallbackArgs
		{
			private HttpWebResponse _Response;
			private Stream _ResponseStream;
			/// <summary>
			/// Gives the callback the status, headers and content type, for example to size a
			/// buffer from ContentLength, which is -1 when the server sends no length.
			/// </summary>
			public HttpWebResponse Response
			{
				get
				{
					return _Response;
				}
			}
			/// <summary>
			/// The same stream the caller opened from Response. It can be read once, forwards only.
			/// </summary>
			public Stream ResponseStream
			{
				get
				{
					return _ResponseStream;
				}
			}
			/// <summary>
			/// The stream belongs to the caller of this constructor. HandleHttpResponseStream
			/// disposes it after the callback returns, so the callback must not keep it.
			/// </summary>
			public ReceiveStreamCallbackArgs(HttpWebResponse response, Stream responseStream)
			{
				_Response = response;
				_ResponseStream = responseStream;
			}
		}
		/// <summary>
		/// The callback runs inside a using block, so the body is always closed, even if the
		/// callback throws. A null callback sends nothing.
		/// </summary>
		protected void SendRequestStream(HttpWebRequest request, SendStreamCallback callback)
		{
			if (callback != null)
			{
				using (var args = new SendStreamCallbackArgs(request))
				{
					callback(args);
				}
			}
		}
		/// <summary>
		/// A null body sends no bytes, only a JSON content type. Strings go as UTF-8 text/plain.
		/// Objects go as JSON without a byte-order mark. Primitives go as invariant-culture text
		/// with no content type set here.
		/// </summary>
		protected void SendRequestBody(HttpWebRequest request, object obj)
		{
			// A null body still sets a JSON content type but never opens the request stream, so a
			// POST or PUT goes out with an empty body.
			if (obj == null)
			{
				request.ContentType = "application/json";
				return;
			}
			// Strings are tested before the non-primitive branch, so they go out as raw text and
			// not as a quoted JSON string.
			if (obj is string)
			{
				request.ContentType = "text/plain; charset=utf-8";
				// The request stream has to be opened after headers and method are final. After
				// this point they can no longer be changed.
				using (var reqStream = request.GetRequestStream())
				{
					// Example: "é" is one character but two UTF-8 bytes. The number of bytes
					// written is the array length, not the string length.
					var buffer = Encoding.UTF8.GetBytes(obj as string);
					reqStream.Write(buffer, 0, buffer.Length);
				}
				return;
			}
			// IsPrimitive is false for decimal, DateTime, enums and every class, so all of those
			// take the JSON branch.
			if (!obj.GetType().IsPrimitive)
			{
				request.ContentType = "application/json; charset=utf-8";
				using (var reqStream = request.GetRequestStream())
				{
					// UTF8Encoding(false) keeps a BOM out of the body, where it would precede the
					// opening brace of the JSON.
					using (var writer = new StreamWriter(reqStream, new UTF8Encoding(false)))
					{
						// The serializer writes with the settings from Init, so dates are ISO
						// formatted and default-valued fields are included.
						_Serializer.Serialize(writer, obj);
					}
				}
				return;
			}
			// Only primitives reach this point, such as int, long, double or bool. No content type
			// is set for them.
			using (var reqStream = request.GetRequestStream())
			{
				// Example: true is written as "True" and 1.5 as "1.5", whatever the thread
				// culture.
				var buffer = Encoding.UTF8.GetBytes(Convert.ToString(obj, CultureInfo.InvariantCulture));
				reqStream.Write(buffer, 0, buffer.Length);
			}
		}
		/// <summary>
		/// A null response means a network-level failure with no HTTP reply. It returns here so the
		/// caller rethrows the original WebException. Any status other than 200, including 201 or
		/// 204, becomes an ApiException.
		/// </summary>
		private void HandleHttpErrors(HttpWebResponse httpResponse)
		{
			if (httpResponse == null)
			{
				return;
			}
			// Only 200 counts as success. Because redirects are off, a 3xx that reaches this point
			// is raised too.
			if (httpResponse.StatusCode != HttpStatusCode.OK)
			{
				// Example: a 404 gives "Le serveur a renvoyé une erreur 404", and the server's
				// message is appended to it below.
				var errString = string.Format("Le serveur a renvoyé une erreur {0}", (int)httpResponse.StatusCode);
				string respMsg;
				// The error body is read in full before any parsing, so a large error page is held
				// in memory as one string.
				using (var respStream = httpResponse.GetResponseStream())
				{
					using (var reader = new StreamReader(respStream)) // auto-dispose
					{
						respMsg = reader.ReadToEnd();
					}
				}
				// Only a body starting with "{" is parsed as a structured error. Anything else,
				// such as HTML or text, is put verbatim into the message.
				if (respMsg.StartsWith("{"))
				{ // ok, there is a JSON error body
					// A JSON body that does not fit RestApiError can make this throw a serializer
					// exception instead of ApiException.
					var obj = _Serializer.Deserialize<TemplateObjet.API.RestApiError>(new JsonTextReader(new StringReader(respMsg)));
					// obj.Message becomes part of the exception text, and the whole parsed error
					// travels with the exception so callers can inspect it.
					throw new ApiException(httpResponse.StatusCode, errString + " : " + obj.Message, obj);
				}
				else
				{
					// The raw text, which may be empty, is appended after " : ", and no parsed
					// error object is attached.
					throw new ApiException(httpResponse.StatusCode, errString + " : " + respMsg, null);
				}
			}
		}
		/// <summary>
		/// This keeps the header collection of the live response. The rest of the response is
		/// disposed when the calling method returns.
		/// </summary>
		private void FillTransferInfo(RestJsonApiResponseInfo xferInfo, HttpWebResponse httpResponse)
		{
			// Only the headers are recorded. The status code and the body are not copied into the
			// caller's XferInfo.
			xferInfo.Headers = httpResponse.Headers;
		}
		/// <summary>
		/// Errors are checked before the body is read, so an error body is never returned as a
		/// normal result.
		/// </summary>
		private string HandleHttpResponseString(HttpWebResponse httpResponse, RestJsonApiArgs args)
		{
			HandleHttpErrors(httpResponse);
			using (var respStream = httpResponse.GetResponseStream())
			{
				using (var reader = new StreamReader(respStream)) // auto-dispose
				{
					// The whole body is returned as one string, decoded with StreamReader's
					// default UTF-8 handling.
					return reader.ReadToEnd();
				}
			}
		}
		/// <summary>
		/// The callback must read all it needs before returning, because the response stream is
		/// disposed right after it.
		/// </summary>
		private void HandleHttpResponseStream(HttpWebResponse httpResponse, ReceiveStreamCallback receiveCallback, RestJsonApiArgs args)
		{
			HandleHttpErrors(httpResponse);
			using (var respStream = httpResponse.GetResponseStream())
			{
				// With a null callback, the stream is opened and closed without being read.
				if (receiveCallback != null)
				{
					// The args wrap this same response and stream. Once the callback returns, the
					// using block closes the stream.
					receiveCallback(new ReceiveStreamCallbackArgs(httpResponse, respStream));
				}
			}
		}
		/// <summary>
		/// An empty 200 body deserialises to null or the type's default, not an exception.
		/// </summary>
		private ResponseType HandleHttpResponse<ResponseType>(HttpWebResponse httpResponse, RestJsonApiArgs args)
		{
			HandleHttpErrors(httpResponse);
			using (var respStream = httpResponse.GetResponseStream())
			{
				using (var reader = new StreamReader(respStream)) // auto-dispose
				{
					using (var jreader = new JsonTextReader(reader))
					{
						// The JSON reader pulls from the stream while it parses, so the body is
						// never copied into a single string first.
						return _Serializer.Deserialize<ResponseType>(jreader);
					}
				}
			}
		}
		/// <summary>
		/// A name and value pair for the query string. A null Value makes GetCompleteURL leave the
		/// whole pair out.
		/// </summary>
		protected class QueryArg
		{
			/// <summary>
			/// Escaped with Uri.EscapeDataString when the URL is built.
			/// </summary>
			public string Name;
			/// <summary>
			/// Stored boxed, so a nullable argument that has a value arrives here as its underlying
			/// type. For example, a DateTime? arrives as a DateTime and a long? as a long.
			/// </summary>
			public object Value;
			/// <summary>
			/// This is how one query value is converted. Strings pass through unchanged. Dates keep
			/// milliseconds and their UTC offset. Non-primitive types, including enums, decimals
			/// and nullable wrappers, are serialised as JSON. Primitives use the invariant culture,
			/// so 1.5 never becomes "1,5".
			/// </summary>
			public string GetValueString(JsonSerializer serializer)
			{
				if (Value == null)
				{
					// GetCompleteURL skips null values before calling this method, so that call
					// path never reaches this empty result.
					return "";
				}
				if (Value is string)
				{
					// Returned unchanged. Escaping happens later, in GetCompleteURL.
					return Value as string;
				}
				// Boxing unwraps DateTime?, so every derniereModification or derniereModifDate
				// argument takes this branch rather than going through the serializer.
				if (Value is DateTime)
				{
					// Example: 2024-03-05 14:07:09.120 at +01:00 gives
					// "2024-03-05T14:07:09.120+01:00". A DateTime of kind Utc gets "+00:00" from
					// zzz.
					return ((DateTime)Value).ToString("yyyy-MM-dd'T'HH:mm:ss.fffzzz", DateTimeFormatInfo.InvariantInfo);
				}
				// Enums such as PhotoSize are not primitive, so they go through the serializer and
				// follow its enum settings, not ToString.
				if (!Value.GetType().IsPrimitive)
				{
					var stringified = new StringBuilder();
					// Serialising a string value here would add quotes. Strings are caught
					// earlier, so they never reach this branch.
					serializer.Serialize(new StringWriter(stringified), Value);
					// Example: an object whose only field X is 2 gives {"X":2}. GetCompleteURL
					// then escapes that as %7B%22X%22%3A2%7D.
					return stringified.ToString();
				}
				// Example: a long 123 gives "123" and a bool true gives "True". Arguments such as
				// onlyActive and terminerTransfert therefore go out as "True" or "False".
				return Convert.ToString(Value, CultureInfo.InvariantCulture);
			}
		}
		/// <summary>
		/// Instances are replaced rather than locked. Readers copy the reference into a local
		/// before use, so a request sees one consistent header and value.
		/// </summary>
		private class AuthInfo // objet potentiellement partagé entre plusieurs threads
		{
			/// <summary>
			/// The header name: X-API-Token, the API-key header, or the X-Comments placeholder.
			/// </summary>
			public string Header;
			/// <summary>
			/// The header value. When it is null, the endpoint methods add no header, but the pin
			/// still applies.
			/// </summary>
			public string Value;
			/// <summary>
			/// Uppercase hex that CustomCertificateValidation compares with every non-proof server
			/// certificate. When it is null, all of those certificates are rejected.
			/// </summary>
			public string AuthorizedCertThumbprint;
			public AuthInfo(string header, string value, string authorizedCertThumbprint = null)
			{
				Header = header;
				Value = value;
				AuthorizedCertThumbprint = authorizedCertThumbprint;
			}
		}
		/// <summary>
		/// This holds the shared key and secret until the key proof succeeds, then the field
		/// referencing it is set to null.
		/// </summary>
		private class AuthRequestInfo // objet propre à un thread client
		{
			/// <summary>
			/// Decoded from Base64 in SetCredentials and used only as the HMAC-SHA256 key in
			/// Authenticate.
			/// </summary>
			public byte[] SharedKey;
			/// <summary>
			/// Sent as the proof's guid query argument, and used as the first half of the resulting
			/// API key.
			/// </summary>
			public string Guid;
			/// <summary>
			/// Never sent during the proof itself. It is joined with Guid as "uid/secret" only
			/// after the HMAC check passes.
			/// </summary>
			public string Secret;
			/// <summary>
			/// Filled by CustomCertificateValidation during the proof handshake. If it is still
			/// null afterwards, no certificate was seen.
			/// </summary>
			public string CertificateThumbprint;
		}
		// Catalog/Categories1
		public PagedResult<WebConnectCategorie> CatalogGetCategories1(FiltreProduit filtreProduit = null, DateTime? derniereModification = null, PagerConfig pager = null, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// Every argument is sent as a query string, so the filter and pager objects become
			// JSON inside the URL. Null arguments are omitted.
			var queryArgs = new QueryArg[]
			{
				new QueryArg() { Name = "filtreProduit", Value = filtreProduit, },
				new QueryArg() { Name = "derniereModification", Value = derniereModification, },
				new QueryArg() { Name = "pager", Value = pager, },
			};
			// Example: with only pager set, the URL ends in Catalog/Categories1?&pager= followed
			// by the escaped JSON of the pager. filtreProduit and derniereModification do not
			// appear.
			var url = GetCompleteURL("Catalog/Categories1", queryArgs);
			// The pending key proof runs before the request is built, so the AuthInfo read below
			// already carries the pinned API key.
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "GET";
			// KeepAlive lets later calls to the same host and port reuse this connection from the
			// pool.
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			// Read and write timeouts follow the overall timeout, unless apiArgs overrides both
			// below.
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			// A zero continue timeout means a POST does not wait for a 100-Continue before sending
			// its body.
			webRequest.ContinueTimeout = 0;
			// The User-Agent is the same one the proof request sends.
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			// Redirects are not followed, so a 3xx reaches HandleHttpErrors and is raised as an
			// error instead of leaving the pinned host.
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				// The callback is attached to this request only, not set globally on
				// ServicePointManager, so other HTTP code in the process keeps its own validation.
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				// A timeout of -1 means no limit. Any other negative value makes the
				// HttpWebRequest setter throw ArgumentOutOfRangeException.
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			// The AuthInfo reference is read once, so its header and value come from the same
			// object even if another thread replaces it meanwhile.
			var ai = _AuthInfo;
			// A placeholder AuthInfo with a null value sends no header, but its pin still applies
			// in the certificate callback.
			if (ai != null && ai.Value != null)
			{
				// The header names this class uses are custom ones, which Headers.Add accepts. A
				// restricted name such as Host would throw ArgumentException here.
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			try
			{
				// The cancellation token is not passed on here. It can only cut short the wait in
				// Authenticate, not this blocking call.
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// An empty body or the JSON literal null yields a null page rather than an
					// empty one, so callers should test the result.
					return HandleHttpResponse<PagedResult<WebConnectCategorie>>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				// Status codes such as 4xx and 5xx arrive as WebException. This call turns them
				// into ApiException. When there is no HTTP response, the original WebException is
				// rethrown unchanged.
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				// A bare throw keeps the WebException's original stack trace. A timeout or a TLS
				// rejection has no Response and reaches this line unchanged.
				throw;
			}
		}
		// Catalog/Categories1Ext
		public PagedResult<WebConnectCategorieComplete> CatalogGetCategories1Ext(FiltreProduit filtreProduit = null, DateTime? derniereModification = null, PagerConfig pager = null, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// Takes the same three arguments as Categories1. With all three null, GetCompleteURL
			// adds no "?" and the request goes to bare Catalog/Categories1Ext.
			var queryArgs = new QueryArg[]
			{
				new QueryArg() { Name = "filtreProduit", Value = filtreProduit, },
				new QueryArg() { Name = "derniereModification", Value = derniereModification, },
				new QueryArg() { Name = "pager", Value = pager, },
			};
			var url = GetCompleteURL("Catalog/Categories1Ext", queryArgs);
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "GET";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// Only the element type differs from Categories1: each item is read as
					// WebConnectCategorieComplete.
					return HandleHttpResponse<PagedResult<WebConnectCategorieComplete>>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Catalog/Categories2
		public PagedResult<WebConnectCategorie> CatalogGetCategories2(FiltreProduit filtreProduit = null, DateTime? derniereModification = null, PagerConfig pager = null, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// A derniereModification value is formatted as yyyy-MM-ddTHH:mm:ss.fff followed by the
			// offset. Its colons and plus sign reach the URL as %3A and %2B.
			var queryArgs = new QueryArg[]
			{
				new QueryArg() { Name = "filtreProduit", Value = filtreProduit, },
				new QueryArg() { Name = "derniereModification", Value = derniereModification, },
				new QueryArg() { Name = "pager", Value = pager, },
			};
			var url = GetCompleteURL("Catalog/Categories2", queryArgs);
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "GET";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// For a 3xx reply, GetResponse returns normally because redirects are off.
					// XferInfo therefore receives the headers, Location included, before
					// HandleHttpResponse raises ApiException.
					return HandleHttpResponse<PagedResult<WebConnectCategorie>>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Catalog/Categories2Ext
		public PagedResult<WebConnectCategorieComplete> CatalogGetCategories2Ext(FiltreProduit filtreProduit = null, DateTime? derniereModification = null, PagerConfig pager = null, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// The filter object travels as one JSON value in the URL, so a large filter lengthens
			// the query string, since this GET sends no body.
			var queryArgs = new QueryArg[]
			{
				new QueryArg() { Name = "filtreProduit", Value = filtreProduit, },
				new QueryArg() { Name = "derniereModification", Value = derniereModification, },
				new QueryArg() { Name = "pager", Value = pager, },
			};
			var url = GetCompleteURL("Catalog/Categories2Ext", queryArgs);
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "GET";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// Parsed as a page of WebConnectCategorieComplete, using the same serializer
					// that encoded the query values.
					return HandleHttpResponse<PagedResult<WebConnectCategorieComplete>>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Catalog/Categories3
		public PagedResult<WebConnectCategorie> CatalogGetCategories3(FiltreProduit filtreProduit = null, DateTime? derniereModification = null, PagerConfig pager = null, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			var queryArgs = new QueryArg[]
			{
				new QueryArg() { Name = "filtreProduit", Value = filtreProduit, },
				new QueryArg() { Name = "derniereModification", Value = derniereModification, },
				new QueryArg() { Name = "pager", Value = pager, },
			};
			// Example: with only the date given, the URL ends in
			// Catalog/Categories3?&derniereModification= followed by the escaped timestamp.
			var url = GetCompleteURL("Catalog/Categories3", queryArgs);
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "GET";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// A 401 or 403 reply, such as one caused by a wrong API key, arrives as a
					// WebException whose Response the catch below turns into ApiException with
					// that status.
					return HandleHttpResponse<PagedResult<WebConnectCategorie>>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Catalog/Categories3Ext
		public PagedResult<WebConnectCategorieComplete> CatalogGetCategories3Ext(FiltreProduit filtreProduit = null, DateTime? derniereModification = null, PagerConfig pager = null, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// The arguments and their order match the other category routes, so the same filter
			// and pager objects can be reused between them.
			var queryArgs = new QueryArg[]
			{
				new QueryArg() { Name = "filtreProduit", Value = filtreProduit, },
				new QueryArg() { Name = "derniereModification", Value = derniereModification, },
				new QueryArg() { Name = "pager", Value = pager, },
			};
			var url = GetCompleteURL("Catalog/Categories3Ext", queryArgs);
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "GET";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// Items are read as WebConnectCategorieComplete. Fields missing from the JSON
					// keep their default values.
					return HandleHttpResponse<PagedResult<WebConnectCategorieComplete>>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Catalog/Categories4
		public PagedResult<WebConnectCategorie> CatalogGetCategories4(FiltreProduit filtreProduit = null, DateTime? derniereModification = null, PagerConfig pager = null, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// Each argument left null is dropped from the URL rather than sent empty.
			var queryArgs = new QueryArg[]
			{
				new QueryArg() { Name = "filtreProduit", Value = filtreProduit, },
				new QueryArg() { Name = "derniereModification", Value = derniereModification, },
				new QueryArg() { Name = "pager", Value = pager, },
			};
			var url = GetCompleteURL("Catalog/Categories4", queryArgs);
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "GET";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// The XferInfo headers are copied before parsing, so they are available even
					// when the body turns out to be empty.
					return HandleHttpResponse<PagedResult<WebConnectCategorie>>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Catalog/Categories4Ext
		public PagedResult<WebConnectCategorieComplete> CatalogGetCategories4Ext(FiltreProduit filtreProduit = null, DateTime? derniereModification = null, PagerConfig pager = null, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// Takes the same filter, date and pager arguments as Categories4. Only the route name
			// differs.
			var queryArgs = new QueryArg[]
			{
				new QueryArg() { Name = "filtreProduit", Value = filtreProduit, },
				new QueryArg() { Name = "derniereModification", Value = derniereModification, },
				new QueryArg() { Name = "pager", Value = pager, },
			};
			var url = GetCompleteURL("Catalog/Categories4Ext", queryArgs);
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "GET";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// Returns a page of WebConnectCategorieComplete. A serializer error on a
					// malformed body propagates as-is, since the catch only handles WebException.
					return HandleHttpResponse<PagedResult<WebConnectCategorieComplete>>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Catalog/Classification
		public WebConnectClassificationComplete CatalogGetClassification(long no, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// no is a long, which is primitive, so it is written with the invariant culture: 42
			// gives "&no=42". A value of 0 is still sent, because a boxed long is never null.
			var queryArgs = new QueryArg[]
			{
				new QueryArg() { Name = "no", Value = no, },
			};
			var url = GetCompleteURL("Catalog/Classification", queryArgs);
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "GET";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// A single WebConnectClassificationComplete, not a page. An empty 200 body
					// gives null.
					return HandleHttpResponse<WebConnectClassificationComplete>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Catalog/Classifications
		public PagedResult<WebConnectClassification> CatalogGetClassifications(FiltreProduit filtreProduit = null, long? noParent = null, int? niveau = null, DateTime? derniereModification = null, PagerConfig pager = null, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// noParent and niveau box to long and int when set, so a niveau of 2 appears as
			// "&niveau=2". When null, they are dropped from the URL.
			var queryArgs = new QueryArg[]
			{
				new QueryArg() { Name = "filtreProduit", Value = filtreProduit, },
				new QueryArg() { Name = "noParent", Value = noParent, },
				new QueryArg() { Name = "niveau", Value = niveau, },
				new QueryArg() { Name = "derniereModification", Value = derniereModification, },
				new QueryArg() { Name = "pager", Value = pager, },
			};
			// Up to five arguments are written in declaration order. Example: with only niveau 1
			// set, the URL ends in Catalog/Classifications?&niveau=1.
			var url = GetCompleteURL("Catalog/Classifications", queryArgs);
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "GET";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// Returns a page of WebConnectClassification.
					return HandleHttpResponse<PagedResult<WebConnectClassification>>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Catalog/ClassificationsExt
		public PagedResult<WebConnectClassificationComplete> CatalogGetClassificationsExt(FiltreProduit filtreProduit = null, long? noParent = null, int? niveau = null, DateTime? derniereModification = null, PagerConfig pager = null, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// Takes the same five arguments as CatalogGetClassifications, with the same omission
			// of nulls.
			var queryArgs = new QueryArg[]
			{
				new QueryArg() { Name = "filtreProduit", Value = filtreProduit, },
				new QueryArg() { Name = "noParent", Value = noParent, },
				new QueryArg() { Name = "niveau", Value = niveau, },
				new QueryArg() { Name = "derniereModification", Value = derniereModification, },
				new QueryArg() { Name = "pager", Value = pager, },
			};
			var url = GetCompleteURL("Catalog/ClassificationsExt", queryArgs);
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "GET";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// Only the element type changes, to WebConnectClassificationComplete.
					return HandleHttpResponse<PagedResult<WebConnectClassificationComplete>>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Catalog/Collections
		public PagedResult<WebConnectCollection> CatalogGetCollections(FiltreProduit filtreProduit = null, DateTime? derniereModification = null, PagerConfig pager = null, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// Takes the three common catalogue arguments: filter, date and pager.
			var queryArgs = new QueryArg[]
			{
				new QueryArg() { Name = "filtreProduit", Value = filtreProduit, },
				new QueryArg() { Name = "derniereModification", Value = derniereModification, },
				new QueryArg() { Name = "pager", Value = pager, },
			};
			var url = GetCompleteURL("Catalog/Collections", queryArgs);
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "GET";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// Returns a page of WebConnectCollection. An error status never reaches this
					// line, because HandleHttpErrors throws first.
					return HandleHttpResponse<PagedResult<WebConnectCollection>>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Catalog/GroupesThemes
		public PagedResult<WebConnectGroupeThemes> CatalogGetGroupesThemes(FiltreProduit filtreProduit = null, DateTime? derniereModification = null, PagerConfig pager = null, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// Takes the three common catalogue arguments, each dropped from the URL when null.
			var queryArgs = new QueryArg[]
			{
				new QueryArg() { Name = "filtreProduit", Value = filtreProduit, },
				new QueryArg() { Name = "derniereModification", Value = derniereModification, },
				new QueryArg() { Name = "pager", Value = pager, },
			};
			var url = GetCompleteURL("Catalog/GroupesThemes", queryArgs);
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "GET";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// Returns a page of WebConnectGroupeThemes.
					return HandleHttpResponse<PagedResult<WebConnectGroupeThemes>>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Catalog/Magasin
		public WebConnectMagasinComplet CatalogGetMagasin(long no, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// The store number always goes out as "&no=" followed by its invariant digits, with no
			// JSON quoting.
			var queryArgs = new QueryArg[]
			{
				new QueryArg() { Name = "no", Value = no, },
			};
			var url = GetCompleteURL("Catalog/Magasin", queryArgs);
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "GET";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// One WebConnectMagasinComplet. An empty 200 body yields null rather than an
					// exception.
					return HandleHttpResponse<WebConnectMagasinComplet>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Catalog/Magasins
		public PagedResult<WebConnectMagasin> CatalogGetMagasins(FiltreProduit filtreProduit = null, DateTime? derniereModification = null, PagerConfig pager = null, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// Takes filter, date and pager, in the same order as the other catalogue lists.
			var queryArgs = new QueryArg[]
			{
				new QueryArg() { Name = "filtreProduit", Value = filtreProduit, },
				new QueryArg() { Name = "derniereModification", Value = derniereModification, },
				new QueryArg() { Name = "pager", Value = pager, },
			};
			var url = GetCompleteURL("Catalog/Magasins", queryArgs);
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "GET";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// Returns a page of WebConnectMagasin.
					return HandleHttpResponse<PagedResult<WebConnectMagasin>>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Catalog/MagasinsExt
		public PagedResult<WebConnectMagasinComplet> CatalogGetMagasinsExt(FiltreProduit filtreProduit = null, DateTime? derniereModification = null, PagerConfig pager = null, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// Takes the same arguments as CatalogGetMagasins. Only the returned element type
			// differs.
			var queryArgs = new QueryArg[]
			{
				new QueryArg() { Name = "filtreProduit", Value = filtreProduit, },
				new QueryArg() { Name = "derniereModification", Value = derniereModification, },
				new QueryArg() { Name = "pager", Value = pager, },
			};
			var url = GetCompleteURL("Catalog/MagasinsExt", queryArgs);
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "GET";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// Returns a page of WebConnectMagasinComplet.
					return HandleHttpResponse<PagedResult<WebConnectMagasinComplet>>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Catalog/Marque
		public WebConnectMarqueComplete CatalogGetMarque(long no, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// Sends a single primitive argument, so the URL is Catalog/Marque?&no= followed by the
			// number.
			var queryArgs = new QueryArg[]
			{
				new QueryArg() { Name = "no", Value = no, },
			};
			var url = GetCompleteURL("Catalog/Marque", queryArgs);
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "GET";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// One WebConnectMarqueComplete, deserialised straight from the response
					// stream.
					return HandleHttpResponse<WebConnectMarqueComplete>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Catalog/Marques
		public PagedResult<WebConnectMarque> CatalogGetMarques(FiltreProduit filtreProduit = null, DateTime? derniereModification = null, PagerConfig pager = null, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// Takes the three common catalogue arguments.
			var queryArgs = new QueryArg[]
			{
				new QueryArg() { Name = "filtreProduit", Value = filtreProduit, },
				new QueryArg() { Name = "derniereModification", Value = derniereModification, },
				new QueryArg() { Name = "pager", Value = pager, },
			};
			var url = GetCompleteURL("Catalog/Marques", queryArgs);
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "GET";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// Returns a page of WebConnectMarque.
					return HandleHttpResponse<PagedResult<WebConnectMarque>>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Catalog/MarquesExt
		public PagedResult<WebConnectMarqueComplete> CatalogGetMarquesExt(FiltreProduit filtreProduit = null, DateTime? derniereModification = null, PagerConfig pager = null, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// Same arguments as CatalogGetMarques, sent to the Ext route.
			var queryArgs = new QueryArg[]
			{
				new QueryArg() { Name = "filtreProduit", Value = filtreProduit, },
				new QueryArg() { Name = "derniereModification", Value = derniereModification, },
				new QueryArg() { Name = "pager", Value = pager, },
			};
			var url = GetCompleteURL("Catalog/MarquesExt", queryArgs);
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "GET";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// Returns a page of WebConnectMarqueComplete.
					return HandleHttpResponse<PagedResult<WebConnectMarqueComplete>>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Catalog/Niveaux1
		public PagedResult<WebConnectNiveau> CatalogGetNiveaux1(FiltreProduit filtreProduit = null, DateTime? derniereModification = null, PagerConfig pager = null, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// Takes the three common catalogue arguments, filter first.
			var queryArgs = new QueryArg[]
			{
				new QueryArg() { Name = "filtreProduit", Value = filtreProduit, },
				new QueryArg() { Name = "derniereModification", Value = derniereModification, },
				new QueryArg() { Name = "pager", Value = pager, },
			};
			var url = GetCompleteURL("Catalog/Niveaux1", queryArgs);
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "GET";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// Returns a page of WebConnectNiveau.
					return HandleHttpResponse<PagedResult<WebConnectNiveau>>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Catalog/Niveaux1Ext
		public PagedResult<WebConnectNiveauComplete> CatalogGetNiveaux1Ext(FiltreProduit filtreProduit = null, DateTime? derniereModification = null, PagerConfig pager = null, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// Same arguments as CatalogGetNiveaux1.
			var queryArgs = new QueryArg[]
			{
				new QueryArg() { Name = "filtreProduit", Value = filtreProduit, },
				new QueryArg() { Name = "derniereModification", Value = derniereModification, },
				new QueryArg() { Name = "pager", Value = pager, },
			};
			var url = GetCompleteURL("Catalog/Niveaux1Ext", queryArgs);
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "GET";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// Returns a page of WebConnectNiveauComplete.
					return HandleHttpResponse<PagedResult<WebConnectNiveauComplete>>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Catalog/Niveaux2
		public PagedResult<WebConnectNiveau> CatalogGetNiveaux2(FiltreProduit filtreProduit = null, DateTime? derniereModification = null, PagerConfig pager = null, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// The level number is part of the route, not a query argument, so each level has its
			// own method.
			var queryArgs = new QueryArg[]
			{
				new QueryArg() { Name = "filtreProduit", Value = filtreProduit, },
				new QueryArg() { Name = "derniereModification", Value = derniereModification, },
				new QueryArg() { Name = "pager", Value = pager, },
			};
			var url = GetCompleteURL("Catalog/Niveaux2", queryArgs);
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "GET";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// Returns a page of WebConnectNiveau, the same element type as the other
					// Niveaux routes.
					return HandleHttpResponse<PagedResult<WebConnectNiveau>>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Catalog/Niveaux2Ext
		public PagedResult<WebConnectNiveauComplete> CatalogGetNiveaux2Ext(FiltreProduit filtreProduit = null, DateTime? derniereModification = null, PagerConfig pager = null, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// Same arguments as CatalogGetNiveaux2.
			var queryArgs = new QueryArg[]
			{
				new QueryArg() { Name = "filtreProduit", Value = filtreProduit, },
				new QueryArg() { Name = "derniereModification", Value = derniereModification, },
				new QueryArg() { Name = "pager", Value = pager, },
			};
			var url = GetCompleteURL("Catalog/Niveaux2Ext", queryArgs);
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "GET";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// Returns a page of WebConnectNiveauComplete.
					return HandleHttpResponse<PagedResult<WebConnectNiveauComplete>>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Catalog/Niveaux3
		public PagedResult<WebConnectNiveau> CatalogGetNiveaux3(FiltreProduit filtreProduit = null, DateTime? derniereModification = null, PagerConfig pager = null, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// Takes the three common catalogue arguments.
			var queryArgs = new QueryArg[]
			{
				new QueryArg() { Name = "filtreProduit", Value = filtreProduit, },
				new QueryArg() { Name = "derniereModification", Value = derniereModification, },
				new QueryArg() { Name = "pager", Value = pager, },
			};
			var url = GetCompleteURL("Catalog/Niveaux3", queryArgs);
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "GET";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// Returns a page of WebConnectNiveau.
					return HandleHttpResponse<PagedResult<WebConnectNiveau>>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Catalog/Niveaux3Ext
		public PagedResult<WebConnectNiveauComplete> CatalogGetNiveaux3Ext(FiltreProduit filtreProduit = null, DateTime? derniereModification = null, PagerConfig pager = null, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// Same arguments as CatalogGetNiveaux3.
			var queryArgs = new QueryArg[]
			{
				new QueryArg() { Name = "filtreProduit", Value = filtreProduit, },
				new QueryArg() { Name = "derniereModification", Value = derniereModification, },
				new QueryArg() { Name = "pager", Value = pager, },
			};
			var url = GetCompleteURL("Catalog/Niveaux3Ext", queryArgs);
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "GET";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// Returns a page of WebConnectNiveauComplete.
					return HandleHttpResponse<PagedResult<WebConnectNiveauComplete>>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Catalog/Niveaux4
		public PagedResult<WebConnectNiveau> CatalogGetNiveaux4(FiltreProduit filtreProduit = null, DateTime? derniereModification = null, PagerConfig pager = null, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// Takes the three common catalogue arguments.
			var queryArgs = new QueryArg[]
			{
				new QueryArg() { Name = "filtreProduit", Value = filtreProduit, },
				new QueryArg() { Name = "derniereModification", Value = derniereModification, },
				new QueryArg() { Name = "pager", Value = pager, },
			};
			var url = GetCompleteURL("Catalog/Niveaux4", queryArgs);
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "GET";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// Returns a page of WebConnectNiveau.
					return HandleHttpResponse<PagedResult<WebConnectNiveau>>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Catalog/Niveaux4Ext
		public PagedResult<WebConnectNiveauComplete> CatalogGetNiveaux4Ext(FiltreProduit filtreProduit = null, DateTime? derniereModification = null, PagerConfig pager = null, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// Same arguments as CatalogGetNiveaux4.
			var queryArgs = new QueryArg[]
			{
				new QueryArg() { Name = "filtreProduit", Value = filtreProduit, },
				new QueryArg() { Name = "derniereModification", Value = derniereModification, },
				new QueryArg() { Name = "pager", Value = pager, },
			};
			var url = GetCompleteURL("Catalog/Niveaux4Ext", queryArgs);
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "GET";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// Returns a page of WebConnectNiveauComplete.
					return HandleHttpResponse<PagedResult<WebConnectNiveauComplete>>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Catalog/Produits
		public PagedResult<Produit> CatalogGetProduits(FiltreProduit filtreProduit = null, DateTime? derniereModification = null, PagerConfig pager = null, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// The product filter, date and pager all travel in the query string. Each object or
			// date is converted by QueryArg.GetValueString before escaping.
			var queryArgs = new QueryArg[]
			{
				new QueryArg() { Name = "filtreProduit", Value = filtreProduit, },
				new QueryArg() { Name = "derniereModification", Value = derniereModification, },
				new QueryArg() { Name = "pager", Value = pager, },
			};
			var url = GetCompleteURL("Catalog/Produits", queryArgs);
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "GET";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// Returns a page of Produit. The size of each page depends on the pager sent,
					// or on the server's choice when the pager is left out.
					return HandleHttpResponse<PagedResult<Produit>>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Catalog/Saisons
		public PagedResult<WebConnectSaison> CatalogGetSaisons(FiltreProduit filtreProduit = null, DateTime? derniereModification = null, PagerConfig pager = null, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// Takes the three common catalogue arguments.
			var queryArgs = new QueryArg[]
			{
				new QueryArg() { Name = "filtreProduit", Value = filtreProduit, },
				new QueryArg() { Name = "derniereModification", Value = derniereModification, },
				new QueryArg() { Name = "pager", Value = pager, },
			};
			var url = GetCompleteURL("Catalog/Saisons", queryArgs);
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "GET";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// Returns a page of WebConnectSaison.
					return HandleHttpResponse<PagedResult<WebConnectSaison>>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Catalog/Tailles
		public PagedResult<WebConnectTaille> CatalogGetTailles(FiltreProduit filtreProduit = null, DateTime? derniereModification = null, PagerConfig pager = null, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// Takes the three common catalogue arguments.
			var queryArgs = new QueryArg[]
			{
				new QueryArg() { Name = "filtreProduit", Value = filtreProduit, },
				new QueryArg() { Name = "derniereModification", Value = derniereModification, },
				new QueryArg() { Name = "pager", Value = pager, },
			};
			var url = GetCompleteURL("Catalog/Tailles", queryArgs);
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "GET";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// Returns a page of WebConnectTaille.
					return HandleHttpResponse<PagedResult<WebConnectTaille>>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Catalog/Themes
		public PagedResult<WebConnectTheme> CatalogGetThemes(FiltreProduit filtreProduit = null, DateTime? derniereModification = null, PagerConfig pager = null, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// Takes the three common catalogue arguments.
			var queryArgs = new QueryArg[]
			{
				new QueryArg() { Name = "filtreProduit", Value = filtreProduit, },
				new QueryArg() { Name = "derniereModification", Value = derniereModification, },
				new QueryArg() { Name = "pager", Value = pager, },
			};
			var url = GetCompleteURL("Catalog/Themes", queryArgs);
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "GET";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// Returns a page of WebConnectTheme.
					return HandleHttpResponse<PagedResult<WebConnectTheme>>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Catalog/ThemesExt
		public PagedResult<WebConnectThemeComplete> CatalogGetThemesExt(FiltreProduit filtreProduit = null, DateTime? derniereModification = null, PagerConfig pager = null, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// Same arguments as CatalogGetThemes.
			var queryArgs = new QueryArg[]
			{
				new QueryArg() { Name = "filtreProduit", Value = filtreProduit, },
				new QueryArg() { Name = "derniereModification", Value = derniereModification, },
				new QueryArg() { Name = "pager", Value = pager, },
			};
			var url = GetCompleteURL("Catalog/ThemesExt", queryArgs);
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "GET";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// Returns a page of WebConnectThemeComplete.
					return HandleHttpResponse<PagedResult<WebConnectThemeComplete>>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Clients/Bon
		public WebConnectBonClient ClientsPostBon(WebConnectBonClientUpdateable bon, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// There are no query arguments: the bon travels only in the body, so the URL is the
			// base plus Clients/Bon.
			var url = GetCompleteURL("Clients/Bon");
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			// The same route answers GET in ClientsGetBon. Only the method and the body tell the
			// two calls apart.
			webRequest.Method = "POST";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			// Disabling Expect: 100-continue sends the JSON body straight away instead of waiting
			// for an interim reply. The setting applies to the whole ServicePoint for this host,
			// not only this request.
			webRequest.ServicePoint.Expect100Continue = false;
			// The body is written before GetResponse. Writing it fixes the headers, so every
			// header setting above must stay before this call.
			SendRequestBody(webRequest, bon);
			// The try starts after the body is written. A failure while connecting or writing in
			// SendRequestBody therefore escapes as a raw WebException without passing through
			// HandleHttpErrors.
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// The reply is read as WebConnectBonClient.
					return HandleHttpResponse<WebConnectBonClient>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Clients/Bon
		public WebConnectBonClient ClientsGetBon(string codeBon, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// codeBon is a string, so it is sent as-is and only percent-escaped. A null code
			// leaves the argument out, and the request goes to bare Clients/Bon.
			var queryArgs = new QueryArg[]
			{
				new QueryArg() { Name = "codeBon", Value = codeBon, },
			};
			var url = GetCompleteURL("Clients/Bon", queryArgs);
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "GET";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// Returns one WebConnectBonClient, or null for an empty 200 body.
					return HandleHttpResponse<WebConnectBonClient>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Clients/Bons
		public PagedResult<WebConnectBonClient> ClientsGetBons(DateTime? derniereModifDate = null, PagerConfig pager = null, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// The date argument here is named derniereModifDate, unlike the catalogue calls.
			// GetCompleteURL sends names exactly as given.
			var queryArgs = new QueryArg[]
			{
				new QueryArg() { Name = "derniereModifDate", Value = derniereModifDate, },
				new QueryArg() { Name = "pager", Value = pager, },
			};
			var url = GetCompleteURL("Clients/Bons", queryArgs);
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "GET";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// Returns a page of WebConnectBonClient.
					return HandleHttpResponse<PagedResult<WebConnectBonClient>>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Clients/CartePrePaye
		public WebConnectCartePrePayeeClient ClientsGetCartePrePaye(string codeCarte, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// The card code is a string and is dropped from the URL when null.
			var queryArgs = new QueryArg[]
			{
				new QueryArg() { Name = "codeCarte", Value = codeCarte, },
			};
			var url = GetCompleteURL("Clients/CartePrePaye", queryArgs);
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "GET";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// Returns one WebConnectCartePrePayeeClient.
					return HandleHttpResponse<WebConnectCartePrePayeeClient>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Clients/CartePrePayes
		public PagedResult<WebConnectCartePrePayeeClient> ClientsGetCartePrePayes(DateTime? derniereModifDate = null, PagerConfig pager = null, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// Uses derniereModifDate and pager, in that order.
			var queryArgs = new QueryArg[]
			{
				new QueryArg() { Name = "derniereModifDate", Value = derniereModifDate, },
				new QueryArg() { Name = "pager", Value = pager, },
			};
			var url = GetCompleteURL("Clients/CartePrePayes", queryArgs);
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "GET";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// Returns a page of WebConnectCartePrePayeeClient.
					return HandleHttpResponse<PagedResult<WebConnectCartePrePayeeClient>>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Clients/Client
		public WebConnectClient ClientsGetClient(ralrifen_Clients.MetierClient.WebConnectClientId id, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// id is a WebConnectClientId object, so it is serialised to JSON and sent as one
			// escaped query value, not as separate fields.
			var queryArgs = new QueryArg[]
			{
				new QueryArg() { Name = "id", Value = id, },
			};
			var url = GetCompleteURL("Clients/Client", queryArgs);
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "GET";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// Returns one WebConnectClient.
					return HandleHttpResponse<WebConnectClient>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Clients/Client
		public WebConnectClient ClientsDeleteClient(ralrifen_Clients.MetierClient.WebConnectClientId id, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// The id is serialised exactly as in ClientsGetClient, so one value identifies the
			// same client in both calls.
			var queryArgs = new QueryArg[]
			{
				new QueryArg() { Name = "id", Value = id, },
			};
			var url = GetCompleteURL("Clients/Client", queryArgs);
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			// DELETE carries its identifier in the query string and sends no body. It expects the
			// deleted client back as JSON.
			webRequest.Method = "DELETE";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// The reply is read as WebConnectClient. An empty body gives null.
					return HandleHttpResponse<WebConnectClient>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Clients/Client
		public WebConnectClient ClientsPostClient(WebConnectClientUpdateable client, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// There are no query arguments. The client data goes only in the body.
			var url = GetCompleteURL("Clients/Client");
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "POST";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			webRequest.ServicePoint.Expect100Continue = false;
			// The body is a WebConnectClientUpdateable, which is not primitive, so it takes
			// SendRequestBody's JSON branch.
			SendRequestBody(webRequest, client);
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// Returns the client as WebConnectClient.
					return HandleHttpResponse<WebConnectClient>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Clients/ClientCarte
		public WebConnectClient ClientsPutClientCarte(WebConnectCarteFideliteModification carteModification, ralrifen_Clients.MetierClient.WebConnectClientId id, string codeCarte = null, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// id goes out as JSON and codeCarte as plain text. With codeCarte null, only the id
			// appears in the query.
			var queryArgs = new QueryArg[]
			{
				new QueryArg() { Name = "id", Value = id, },
				new QueryArg() { Name = "codeCarte", Value = codeCarte, },
			};
			var url = GetCompleteURL("Clients/ClientCarte", queryArgs);
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			// PUT sends the card change as a JSON body, while the client id and the optional card
			// code travel in the query string.
			webRequest.Method = "PUT";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			webRequest.ServicePoint.Expect100Continue = false;
			// The card change is written as the JSON body before GetResponse, after any
			// AllowWriteStreamBuffering choice from apiArgs has been applied.
			SendRequestBody(webRequest, carteModification);
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// Returns the updated client as WebConnectClient.
					return HandleHttpResponse<WebConnectClient>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Clients/Clients
		public PagedResult<WebConnectClient> ClientsGetClients(ralrifen_Clients.MetierClient.WebConnectFiltreClient filtreClient = null, PagerConfig pager = null, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// filtreClient is a WebConnectFiltreClient object and travels as one JSON query value.
			var queryArgs = new QueryArg[]
			{
				new QueryArg() { Name = "filtreClient", Value = filtreClient, },
				new QueryArg() { Name = "pager", Value = pager, },
			};
			var url = GetCompleteURL("Clients/Clients", queryArgs);
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "GET";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// Returns a page of WebConnectClient.
					return HandleHttpResponse<PagedResult<WebConnectClient>>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Clients/Diffusion
		public List<WebConnecListDiffusionId> ClientsGetDiffusion(CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// There are no arguments, so the URL is the base plus Clients/Diffusion with no query
			// string.
			var url = GetCompleteURL("Clients/Diffusion");
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "GET";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// Returns a plain list, not a PagedResult, so all entries arrive in one reply.
					return HandleHttpResponse<List<WebConnecListDiffusionId>>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Config/Struture
		public InfoConnect ConfigGetStruture(CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// There are no arguments. The route name is sent exactly as written.
			var url = GetCompleteURL("Config/Struture");
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "GET";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// Returns one InfoConnect object.
					return HandleHttpResponse<InfoConnect>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Config/WebCatalogApp
		public InfoCatalogue ConfigGetWebCatalogApp(CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// Takes no arguments and builds no query string.
			var url = GetCompleteURL("Config/WebCatalogApp");
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "GET";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// Returns one InfoCatalogue object.
					return HandleHttpResponse<InfoCatalogue>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Media/Photo
		public void MediaGetPhoto(ReceiveStreamCallback receiveCallback, long noPhoto, PhotoSize photoSize = PhotoSize.Original, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// The photo size enum is sent as its JSON serialisation, like any other non-primitive
			// query value.
			var queryArgs = new QueryArg[]
			{
				new QueryArg() { Name = "noPhoto", Value = noPhoto, },
				new QueryArg() { Name = "photoSize", Value = photoSize, },
			};
			// Example: for photo 12, the URL is Media/Photo?&noPhoto=12&photoSize= followed by the
			// escaped JSON of the size value.
			var url = GetCompleteURL("Media/Photo", queryArgs);
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "GET";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			// The Accept header says JSON even for image bytes. The callback receives the raw
			// stream and no deserialisation happens.
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			try
			{
				// Only a 200 reply reaches the callback. A 3xx or an error status is raised before
				// the stream is handed over.
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// Bytes are streamed straight to the callback. If the callback is null, the
					// response is checked for errors and then discarded.
					HandleHttpResponseStream(httpResponse, receiveCallback, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				// An error status surfaces here as ApiException before the callback is ever
				// invoked.
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Stocks/ConfirmationTransfert
		public WebConnectConfirmationTransfertCreationReponse StocksPostConfirmationTransfert(WebConnectConfirmationTransfertCreation transfert, bool terminerTransfert = true, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// terminerTransfert is a non-nullable bool, so it is always sent. With the default
			// value, the query is "?&terminerTransfert=True".
			var queryArgs = new QueryArg[]
			{
				new QueryArg() { Name = "terminerTransfert", Value = terminerTransfert, },
			};
			var url = GetCompleteURL("Stocks/ConfirmationTransfert", queryArgs);
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "POST";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			webRequest.ServicePoint.Expect100Continue = false;
			// The transfer goes in the JSON body, while the bool stays in the query string.
			SendRequestBody(webRequest, transfert);
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// The reply is read as WebConnectConfirmationTransfertCreationReponse.
					return HandleHttpResponse<WebConnectConfirmationTransfertCreationReponse>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
				// Stocks/DetailsPromotions
		public PagedResult<DetailPromotion> StocksGetDetailsPromotions(DateTime? derniereModification = null, bool onlyActive = true, string codePromotion = null, FiltreProduit filtreProduit = null, PagerConfig pager = null, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// onlyActive is always present, as "True" by default. codePromotion is a plain string
			// and is dropped when null.
			var queryArgs = new QueryArg[]
			{
				new QueryArg() { Name = "derniereModification", Value = derniereModification, },
				new QueryArg() { Name = "onlyActive", Value = onlyActive, },
				new QueryArg() { Name = "codePromotion", Value = codePromotion, },
				new QueryArg() { Name = "filtreProduit", Value = filtreProduit, },
				new QueryArg() { Name = "pager", Value = pager, },
			};
			// Example: with all defaults, the URL ends in
			// Stocks/DetailsPromotions?&onlyActive=True.
			var url = GetCompleteURL("Stocks/DetailsPromotions", queryArgs);
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "GET";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// Returns a page of DetailPromotion.
					return HandleHttpResponse<PagedResult<DetailPromotion>>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Stocks/Promotions
		public PagedResult<Promotion> StocksGetPromotions(DateTime? derniereModification = null, bool onlyActive = true, PagerConfig pager = null, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// onlyActive is a non-nullable bool and is always sent. The date and the pager are
			// sent only when given.
			var queryArgs = new QueryArg[]
			{
				new QueryArg() { Name = "derniereModification", Value = derniereModification, },
				new QueryArg() { Name = "onlyActive", Value = onlyActive, },
				new QueryArg() { Name = "pager", Value = pager, },
			};
			var url = GetCompleteURL("Stocks/Promotions", queryArgs);
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "GET";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// Returns a page of Promotion.
					return HandleHttpResponse<PagedResult<Promotion>>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Stocks/Stocks
		public PagedResult<ReleveStock> StocksGetStocks(FiltreProduit filtreProduit = null, DateTime? derniereModification = null, PagerConfig pager = null, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// Takes the three common catalogue arguments, applied here to stock records.
			var queryArgs = new QueryArg[]
			{
				new QueryArg() { Name = "filtreProduit", Value = filtreProduit, },
				new QueryArg() { Name = "derniereModification", Value = derniereModification, },
				new QueryArg() { Name = "pager", Value = pager, },
			};
			var url = GetCompleteURL("Stocks/Stocks", queryArgs);
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "GET";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// Returns a page of ReleveStock.
					return HandleHttpResponse<PagedResult<ReleveStock>>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Stocks/Transfert
		public WebConnectTransfert StocksPostTransfert(WebConnectTransfertCreation transfert, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// Shares the Stocks/Transfert route with StocksGetTransfert. This POST sends no query
			// string.
			var url = GetCompleteURL("Stocks/Transfert");
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "POST";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			webRequest.ServicePoint.Expect100Continue = false;
			// The transfer object becomes UTF-8 JSON without a byte-order mark.
			SendRequestBody(webRequest, transfert);
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// Returns the created transfer as WebConnectTransfert.
					return HandleHttpResponse<WebConnectTransfert>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Stocks/Transfert
		public WebConnectTransfert StocksGetTransfert(string refTransfert, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// refTransfert is a string and is dropped from the URL when null.
			var queryArgs = new QueryArg[]
			{
				new QueryArg() { Name = "refTransfert", Value = refTransfert, },
			};
			var url = GetCompleteURL("Stocks/Transfert", queryArgs);
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "GET";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// Returns one WebConnectTransfert.
					return HandleHttpResponse<WebConnectTransfert>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Ventes/Reservation
		public WebConnectReservation VentesDeleteReservation(string codeReservation, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// The reservation code is the only argument. It is sent as text and percent-escaped.
			var queryArgs = new QueryArg[]
			{
				new QueryArg() { Name = "codeReservation", Value = codeReservation, },
			};
			var url = GetCompleteURL("Ventes/Reservation", queryArgs);
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			// DELETE with the code only in the query string. No body and no content type are set.
			webRequest.Method = "DELETE";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// Returns the reservation as WebConnectReservation.
					return HandleHttpResponse<WebConnectReservation>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Ventes/Reservation
		public WebConnectReservation VentesPostReservation(WebConnectReservationCreation reservation, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// There are no query arguments. The reservation data goes only in the body.
			var url = GetCompleteURL("Ventes/Reservation");
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "POST";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			webRequest.ServicePoint.Expect100Continue = false;
			// The reservation is created from the JSON body. Any server error status surfaces as
			// ApiException before anything is deserialised.
			SendRequestBody(webRequest, reservation);
			// SendRequestBody has already run, so only failures from GetResponse onward reach the
			// catch below.
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// Returns the created reservation as WebConnectReservation.
					return HandleHttpResponse<WebConnectReservation>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Ventes/ReservationPrepaiement
		public WebConnectReservation VentesPostReservationPrepaiement(WebConnectReservationPaiements paiements, string codeReservation, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// codeReservation names the target in the query, while the payments go in the body. A
			// null code drops the argument.
			var queryArgs = new QueryArg[]
			{
				new QueryArg() { Name = "codeReservation", Value = codeReservation, },
			};
			var url = GetCompleteURL("Ventes/ReservationPrepaiement", queryArgs);
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "POST";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			webRequest.ServicePoint.Expect100Continue = false;
			// The payments object is serialised to JSON with the Init settings.
			SendRequestBody(webRequest, paiements);
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// Returns the updated reservation.
					return HandleHttpResponse<WebConnectReservation>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Ventes/Reservations
		public PagedResult<WebConnectReservation> VentesGetReservations(WebConnectFiltreReservation filtreReservations = null, PagerConfig pager = null, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// The reservation filter is an object sent as one JSON query value, followed by the
			// pager.
			var queryArgs = new QueryArg[]
			{
				new QueryArg() { Name = "filtreReservations", Value = filtreReservations, },
				new QueryArg() { Name = "pager", Value = pager, },
			};
			var url = GetCompleteURL("Ventes/Reservations", queryArgs);
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "GET";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// Returns a page of WebConnectReservation.
					return HandleHttpResponse<PagedResult<WebConnectReservation>>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
		// Ventes/Vente
		public WebConnectVente VentesPostVente(WebConnectVenteUpdateable vente, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
		{
			// There are no query arguments. The sale data goes only in the body.
			var url = GetCompleteURL("Ventes/Vente");
			if (_AuthRequestInfo != null)
			{
				Authenticate(ct);
			}
			var webRequest = WebRequest.CreateHttp(url);
			// POST makes SendRequestBody open the request stream, which commits the headers set
			// above.
			webRequest.Method = "POST";
			webRequest.KeepAlive = true;
			webRequest.Timeout = _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.ContinueTimeout = 0;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			webRequest.AllowAutoRedirect = false;
			if (_CustomCertValidation)
			{
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (apiArgs != null)
			{
				if (apiArgs.Timeout != null)
				{
					webRequest.Timeout = apiArgs.Timeout.Value;
					webRequest.ReadWriteTimeout = apiArgs.Timeout.Value;
				}
				if (apiArgs.AllowReadStreamBuffering != null)
				{
					webRequest.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
				}
				if (apiArgs.AllowWriteStreamBuffering != null)
				{
					webRequest.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
				}
			}
			var ai = _AuthInfo;
			if (ai != null && ai.Value != null)
			{
				webRequest.Headers.Add(ai.Header, ai.Value);
			}
			webRequest.ServicePoint.Expect100Continue = false;
			// The sale is posted with the same body rules as the other POSTs. A null sale sends an
			// empty body with a JSON content type.
			SendRequestBody(webRequest, vente);
			try
			{
				using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						FillTransferInfo(apiArgs.XferInfo, httpResponse);
					}
					// Returns the recorded sale as WebConnectVente.
					return HandleHttpResponse<WebConnectVente>(httpResponse, apiArgs);
				}
			}
			catch (WebException wexc)
			{
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
	}
}

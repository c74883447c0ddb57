/*
 * HTTP client for the service's Core API, used here to request an application binding. Init sets
 * the base address, and SetSessionToken or SetCredentials chooses the authentication header;
 * whichever is called last wins. AppPutBinding sends a PUT and turns any status other than 200
 * into ApiException through HandleHttpErrors. On success it reads the JSON body into an
 * AppBindResponse.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using Parametrage.AppAccess;
using TemplateObjet.API;

namespace solsaVex.ClientApi.Core
{
    /// <summary>
    /// Client de l'API Core du service (association des applications)
    /// </summary>
    public class ClientCore : RepClient.Api.IApiClient
    {
		private System.Uri _BaseUrl;
		private string _AuthHeader;
		private string _AuthValue;
		private string _PinnedThumbprint;
		private string _UserAgent = "Vega API-Rester v1";
		/// <summary>
		/// In milliseconds; also applied as the ReadWriteTimeout of each request.
		/// </summary>
		private int _DefaultTimeout = 600000; // 10 mns
		public string GetRootPath()
		{
			return "/api/Core";
		}
		public void Init(Uri host)
		{
			_BaseUrl = host;
		}
		public void SetTimeout(TimeSpan? ts)
		{
			// Null restores the 10-minute default. Convert.ToInt32 rounds the value and throws
			// OverflowException above Int32.MaxValue milliseconds, about 24.8 days.
			_DefaultTimeout = ts.HasValue ? Convert.ToInt32(ts.Value.TotalMilliseconds) : 600000;
		}
		public void SetSessionToken(string token)
		{
			_AuthHeader = "X-API-Token";
			_AuthValue = token;
		}
		/// <summary>
		/// The API key "uid/secret" is sent on every call. This client makes no key proof: over
		/// HTTPS, the server certificate is accepted only when SetPinnedCertificate names it.
		/// </summary>
		public void SetCredentials(string uid, string secret, string sharedKey = null)
		{
			_AuthHeader = "X-API-Key";
			_AuthValue = uid + "/" + secret;
		}
		public void SetPinnedCertificate(string fingerprint)
		{
			// Upper-cased to match GetCertHashString, which gives the certificate's SHA-1 hash in
			// hex; null turns pinning off.
			_PinnedThumbprint = fingerprint?.ToUpper();
		}
		private bool CustomCertificateValidation(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			// Accepts the certificate only when its hash equals the pinned value, whatever
			// sslPolicyErrors reports.
			return _PinnedThumbprint != null && _PinnedThumbprint == certificate.GetCertHashString().ToUpper();
		}
		private void HandleHttpErrors(HttpWebResponse httpResponse)
		{
			// A null response, as on a WebException with no HTTP reply attached, returns here so
			// the caller's bare throw rethrows the original exception.
			if (httpResponse == null || httpResponse.StatusCode == HttpStatusCode.OK)
			{
				return;
			}
			string respMsg;
			using (var reader = new StreamReader(httpResponse.GetResponseStream()))
			{
				respMsg = reader.ReadToEnd();
			}
			var errString = string.Format("Le serveur a renvoyé une erreur {0}", (int)httpResponse.StatusCode);
			// Only a body starting with '{' is parsed as a RestApiError; otherwise the raw text
			// goes into the message and Error stays null.
			var obj = respMsg.StartsWith("{") ? JsonConvert.DeserializeObject<RestApiError>(respMsg) : null;
			throw new ApiException(httpResponse.StatusCode, errString + " : " + (obj != null ? obj.Message : respMsg), obj);
		}
		// App/Binding
		public MetierAppAccess.AppBindResponse AppPutBinding(string guid, RestJsonApiArgs apiArgs = null)
		{
			// Takes the base path without its trailing '/' and appends /App/Binding, so a base
			// path /x/ becomes /x/App/Binding; the guid is URL-escaped.
			var url = new Uri(_BaseUrl, _BaseUrl.AbsolutePath.TrimEnd('/') + "/App/Binding?guid=" + Uri.EscapeDataString(guid));
			var webRequest = WebRequest.CreateHttp(url);
			webRequest.Method = "PUT";
			webRequest.ContentLength = 0;
			webRequest.Timeout = apiArgs != null && apiArgs.Timeout != null ? apiArgs.Timeout.Value : _DefaultTimeout;
			webRequest.ReadWriteTimeout = webRequest.Timeout;
			webRequest.UserAgent = _UserAgent;
			webRequest.Accept = "application/json";
			// Redirects are not followed, so a 3xx reply comes back from GetResponse and
			// HandleHttpErrors raises it as ApiException.
			webRequest.AllowAutoRedirect = false;
			if (_PinnedThumbprint != null)
			{
				// Set on this request only, so the pin applies just to this call.
				webRequest.ServerCertificateValidationCallback = CustomCertificateValidation;
			}
			if (_AuthValue != null)
			{
				webRequest.Headers.Add(_AuthHeader, _AuthValue);
			}
			try
			{
				using (var response = (HttpWebResponse)webRequest.GetResponse())
				{
					if (apiArgs != null && apiArgs.XferInfo != null)
					{
						// Headers are copied before the status check, so they are filled for any
						// reply GetResponse returns, including non-200 ones that then throw.
						apiArgs.XferInfo.Headers = response.Headers;
					}
					HandleHttpErrors(response);
					using (var reader = new StreamReader(response.GetResponseStream()))
					{
						return JsonConvert.DeserializeObject<MetierAppAccess.AppBindResponse>(reader.ReadToEnd());
					}
				}
			}
			catch (WebException wexc)
			{
				// Error statuses arrive as WebException. HandleHttpErrors turns them into
				// ApiException, so the WebException is rethrown only when no HTTP reply is
				// attached.
				HandleHttpErrors(wexc.Response as HttpWebResponse);
				throw;
			}
		}
    }
}

using System;

namespace RepClient.Api
{
    /// <summary>
    /// Client d'une API REST du service
    /// </summary>
    public interface IApiClient
    {
        string GetRootPath();
        void Init(Uri host);
        void SetTimeout(TimeSpan? ts);
        void SetSessionToken(string token);
        void SetCredentials(string uid, string secret, string sharedKey = null);
        void SetPinnedCertificate(string fingerprint);
    }
}

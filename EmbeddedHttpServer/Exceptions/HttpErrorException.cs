using System;
using System.Net;

namespace EmbeddedHttpServer.Exceptions
{
    /// <summary>
    /// Erreur qui porte le code HTTP à renvoyer au client
    /// </summary>
    public class HttpErrorException : Exception
    {
        public HttpStatusCode ErrorCode { get; private set; }

        public HttpErrorException(HttpStatusCode errorCode, string message, Exception inner = null)
            : base(message, inner)
        {
            ErrorCode = errorCode;
        }
    }
}

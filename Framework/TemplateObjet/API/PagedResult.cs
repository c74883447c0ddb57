using System;
using System.Collections.Generic;
using System.Net;

namespace TemplateObjet.API
{
    /// <summary>
    /// Une page de résultats
    /// </summary>
    public class PagedResult<T>
    {
        public List<T> Items = new List<T>();
        /// <summary>nombre total d'éléments, toutes pages confondues</summary>
        public long Total;
    }

    /// <summary>
    /// Page demandée et tri
    /// </summary>
    public class PagerConfig
    {
        /// <summary>numéro de page, à partir de 1</summary>
        public int Page = 1;
        public int PageSize = 100;
        /// <summary>nom du champ de tri, précédé de '-' pour un tri décroissant</summary>
        public string Sort;
    }

    /// <summary>
    /// Erreur renvoyée par une API REST
    /// </summary>
    public class RestApiError
    {
        public string Message;
    }

    /// <summary>
    /// Options d'un appel REST
    /// </summary>
    public class RestJsonApiArgs
    {
        /// <summary>délai en millisecondes</summary>
        public int? Timeout;
        public bool? AllowReadStreamBuffering;
        public bool? AllowWriteStreamBuffering;
        /// <summary>reçoit les informations de la réponse</summary>
        public RestJsonApiResponseInfo XferInfo;
    }

    public class RestJsonApiResponseInfo
    {
        public WebHeaderCollection Headers;
    }

    public class ApiException : Exception
    {
        public HttpStatusCode StatusCode { get; private set; }
        public RestApiError Error { get; private set; }

        public ApiException(HttpStatusCode statusCode, string message, RestApiError error)
            : base(message)
        {
            StatusCode = statusCode;
            Error = error;
        }
    }
}

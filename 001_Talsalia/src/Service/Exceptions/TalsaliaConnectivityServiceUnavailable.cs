using System;
using System.Net;

namespace Talsalia.Service.Exceptions
{
    /// <summary>
    /// The server answered the call with an HTTP error code.
    /// </summary>
    public class TalsaliaConnectivityServiceUnavailable : Exception
    {
        public HttpStatusCode StatusCode { get; }

        public TalsaliaConnectivityServiceUnavailable(Uri requestUri, HttpStatusCode statusCode)
            : base($"{requestUri} answered {(int)statusCode} {statusCode}")
        {
            StatusCode = statusCode;
        }
    }
}

using System;

namespace Talsalia.Service.Exceptions
{
    /// <summary>
    /// The server answered OK, but its body is not the expected result.
    /// </summary>
    public class TalsaliaServerResponseException : Exception
    {
        public TalsaliaServerResponseException(Uri requestUri, Exception innerException)
            : base($"{requestUri} gave a response that could not be read", innerException)
        {
        }
    }
}

/*
 * Carries the HTTP status code and optional response body of a failed REST request. The
 * constructors chain so that StatusCode is 0 when none is given. ResponseContent stays null unless
 * it is passed, except in the message-plus-inner constructor, which sets it to an empty string.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;

namespace Dratavo.DorriRo.Framework.Security
{
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class RestRequestException : Exception
    {
        /// <summary>
        /// Zero matches no named HttpStatusCode member, so it marks "no status" apart from any real
        /// code.
        /// </summary>
        private const HttpStatusCode DefaultErrorCode = 0;
        private const string StatusCodeKey = "statusCode";
        private const string ResponseContentKey = "responseContent";

        public RestRequestException()
        {
            StatusCode = DefaultErrorCode;
        }

        public RestRequestException(string message)
            : this(message, DefaultErrorCode)
        {
        }

        public RestRequestException(string message, HttpStatusCode statusCode)
            : base(message)
        {
            StatusCode = statusCode;
        }

        public RestRequestException(string message, HttpStatusCode statusCode, string responseContent)
            : base(message)
        {
            StatusCode = statusCode;
            ResponseContent = responseContent;
        }

        public RestRequestException(string message, Exception innerException)
            : this(message, DefaultErrorCode, string.Empty, innerException)
        {
        }

        public RestRequestException(string message, HttpStatusCode statusCode, string responseContent, Exception innerException)
            : base(message, innerException)
        {
            StatusCode = statusCode;
            ResponseContent = responseContent;
        }

        /// <summary>
        /// Both properties have private setters, so they are fixed once the constructor has run.
        /// </summary>
        public HttpStatusCode StatusCode { get; private set; }

        public string ResponseContent { get; private set; }
    }
}

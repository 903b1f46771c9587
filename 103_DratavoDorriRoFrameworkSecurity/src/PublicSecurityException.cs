/*
 * A RestRequestException with no added data. Its constructors leave StatusCode at 0, and the
 * message-plus-inner form sets ResponseContent to an empty string.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.DorriRo.Framework.Security
{
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class PublicSecurityException : RestRequestException
    {
        public PublicSecurityException()
        {
        }

        public PublicSecurityException(string message)
            : base(message)
        {
        }

        public PublicSecurityException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

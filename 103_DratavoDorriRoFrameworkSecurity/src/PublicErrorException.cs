/*
 * A plain Exception subclass with the three standard constructors and no added data; unlike the
 * other Public exceptions it carries no HTTP status code.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.DorriRo.Framework.Security
{
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class PublicErrorException : Exception
    {
        public PublicErrorException()
        {
        }

        public PublicErrorException(string message)
            : base(message)
        {
        }

        public PublicErrorException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

/*
 * A RestRequestException whose status code is always 400 Bad Request; its ResponseContent stays
 * null.
 */
using System.Net;

namespace Dratavo.DorriRo.Framework.Security
{
    public class PublicValidationException : RestRequestException
    {
        public PublicValidationException(string message) : base(message, HttpStatusCode.BadRequest)
        {

        }
    }
}

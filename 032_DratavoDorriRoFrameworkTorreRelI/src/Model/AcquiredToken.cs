/*
 * Pairs an access token string with the DateTime until which it holds.
 */
using System;

namespace Dratavo.DorriRo.Framework.TorreRel.Implementation.Model
{
    internal class AcquiredToken
    {
        public string AccessToken { get; set; }
        public DateTime ValidUntil { get; set; }
    }
}

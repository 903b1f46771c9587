/*
 * Plain record of an OAuth user's name, domain and session ID; no serialization attributes.
 */
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    [ExcludeFromCodeCoverage]
    public class McOAuthUserInfo
    {
        public string Name { get; set; }

        public string McSessionId { get; set; }

        public string Domain { get; set; }
    }
}

/*
 * Plain record for one client row, filled by the provider's read methods.
 */
using System;

namespace Dratavo.DorriRo.Framework.DataAccess.Model
{
    public class ClientsData
    {
        public Int32 Id { get; set; }
        public String DomainName { get; set; }
        public String GrantType { get; set; }
    }
}

/*
 * Plain data holder for a role: its identifiers, the connection it belongs to, group kind, system
 * admin flag and inheritance settings, with no behavior of its own.
 */
using System;
using System.Collections.Generic;

namespace Dratavo.DorriRo.Framework.Security.Models.AccessControl
{
    public class InternalRole
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public Guid McReferenceId { get; set; }
        public string ExternalId { get; set; }
        public string DomainName { get; set; }
        public int ConnectionId { get; set; }
        public string ConnectionName { get; set; }
        public string UserGroupKind { get; set; }
        public bool IsSystemAdmin { get; set; }
        /// <summary>
        /// Nullable, so an unset value stays distinct from false.
        /// </summary>
        public bool? Inherits { get; set; }
        public IEnumerable<int> InheritsFrom { get; set; }
    }
}

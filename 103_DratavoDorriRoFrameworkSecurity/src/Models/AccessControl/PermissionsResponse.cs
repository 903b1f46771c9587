/*
 * Wraps a sequence of permission names.
 */
using System.Collections.Generic;

namespace Dratavo.DorriRo.Framework.Security.Models.AccessControl
{
    public class PermissionsResponse
    {
        public IEnumerable<string> Permissions { get; set; }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    /// <summary>
    /// Treats users as equal when Name, Domain and Kind all match ignoring case, with null equal to
    /// empty.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class McApplicationUserNameComparer : IEqualityComparer<McApplicationUserModel>
    {
        public bool Equals(McApplicationUserModel x, McApplicationUserModel y)
        {
            if (x == null && y == null)
            {
                return true;
            }

            if (x != null && y != null)
            {
                return string.Equals(x.Name ?? string.Empty, y.Name ?? string.Empty, StringComparison.OrdinalIgnoreCase)
                       && string.Equals(x.Domain ?? string.Empty, y.Domain ?? string.Empty, StringComparison.OrdinalIgnoreCase)
                       && string.Equals(x.Kind ?? string.Empty, y.Kind ?? string.Empty, StringComparison.OrdinalIgnoreCase);
            }

            // Exactly one of the two is null.
            return false;
        }

        public int GetHashCode(McApplicationUserModel obj)
        {
            // Hashes only the upper-cased Name, so users equal under Equals always share a hash,
            // a null object gives the seed value, and a null Name hashes the same as an empty one.
            var hash = unchecked((int)2166136261);
            if (obj != null)
            {
                hash = (hash * 16777619) ^ (obj.Name ?? string.Empty).ToUpperInvariant().GetHashCode();
            }

            return hash;
        }
    }
}

/*
 * Compares byte arrays by their contents, so two separately allocated arrays with the same bytes
 * in the same order are equal and hash alike. A null array only equals another null, and it hashes
 * to zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.DorriRo.LocationService.Database.Access.AccessPoints;

public class BssIdComparer : IEqualityComparer<byte[]>
{
    public bool Equals(byte[] x, byte[] y)
    {
        if (ReferenceEquals(x, y))
        {
            return true;
        }

        if (x == null || y == null)
        {
            return false;
        }

        return x.SequenceEqual(y);
    }

    public int GetHashCode(byte[] obj)
    {
        if (obj == null)
        {
            return 0;
        }

        var hash = new HashCode();
        foreach (var b in obj)
        {
            hash.Add(b);
        }

        return hash.ToHashCode();
    }
}

using System.Diagnostics.CodeAnalysis;
using Dratavo.DorriRo.LiveSupport.Share.Model.Users;

namespace Dratavo.DorriRo.LiveSupport.Share.Utils.Comparers;

/// <summary>
///     The UserEntityComparer compares UserEntity by UserId as standard comparer only compares
///     HashCode. Since UserEntity has a very large number of columns, this comparer helps to avoid EF core Unique
///     Constraint Violation.
/// </summary>
public class UserEntityComparer : IEqualityComparer<UserEntity>
{
    /// <summary>
    /// Two nulls are equal; a null and a non-null are not. Equality uses UserId only.
    /// </summary>
    public bool Equals(UserEntity x, UserEntity y)
    {
        if (x == null)
        {
            return y == null;
        }

        return x.UserId == y?.UserId;
    }

    public int GetHashCode(UserEntity obj)
    {
        // Throws on a null entity, because no null check is made before reading UserId.
        return obj.UserId.GetHashCode();
    }
}

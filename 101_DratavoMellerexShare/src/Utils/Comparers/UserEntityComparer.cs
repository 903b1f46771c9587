/*
 * Compares user entities by UserId, treating two nulls as equal and a null against a non-null as
 * unequal; hashing defers to the entity's own GetHashCode.
 */
using Dratavo.Mellerex.Share.Model.Users;
using System.Collections.Generic;

namespace Dratavo.Mellerex.Share.Utils.Comparers
{
    public class UserEntityComparer : IEqualityComparer<UserEntity?>
    {
        /// <summary>
        /// IsEqual check between two userEntity
        /// </summary>
        public bool Equals(UserEntity? x, UserEntity? y)
        {
            if (x == null) return y == null;
            return x.UserId == y?.UserId;
        }

        public int GetHashCode(UserEntity? obj) => obj.GetHashCode();
    }
}

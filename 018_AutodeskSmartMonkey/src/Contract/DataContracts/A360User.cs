/*
 * Describes a user by four serializable strings and supplies an equality comparer that identifies
 * users by AutodeskId alone, so hash-based collections and LINQ Distinct treat records with the
 * same AutodeskId as one user.
 */
namespace Autodesk.SmartMonkey.Contract.DataContracts
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    public class A360User
    {
        [DataMember]
        public string A360Id { get; set; }
        [DataMember]
        public string AutodeskId { get; set; }
        [DataMember]
        public string DisplayName { get; set; }
        [DataMember]
        public string Email { get; set; }
    }

    public class A360UserComparer : IEqualityComparer<A360User>
    {
        public bool Equals(A360User x, A360User y)
        {
            if (object.ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;
            // Uses ordinal string equality, so a differing A360Id, name or email never makes two
            // users unequal.
            return x.AutodeskId == y.AutodeskId;
        }
        public int GetHashCode(A360User obj)
        {
            if (obj == null) return 0;
            // A user whose AutodeskId is null hashes to 0, since Equals treats two such users as
            // equal.
            return obj.AutodeskId == null ? 0 : obj.AutodeskId.GetHashCode();
        }
    }
}

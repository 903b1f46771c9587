using System.Collections;
using System.Collections.Generic;

namespace Dratavo.DorriRo.Service.SystemManagement.Microsoft.Owin
{
    /// <summary>
    /// Provides a strongly typed wrapper over one of the collections used by Owin.
    /// </summary>
    public struct AddressCollection : IEnumerable<Address>
    {
        /// <summary>
        /// The struct holds only this reference, so copies of an AddressCollection share and mutate
        /// the same underlying list.
        /// </summary>
        private readonly IList<IDictionary<string, object>> _list;

        /// <summary>
        /// Creates an object with the given collection that will be used to back the entire structure.
        /// </summary>
        /// <param name="list">The collection underlying the entire struction.</param>
        public AddressCollection(IList<IDictionary<string, object>> list)
        {
            _list = list;
        }

        /// <summary>
        /// The collection underlying the entire structure.
        /// </summary>
        public IList<IDictionary<string, object>> List
        {
            get { return _list; }
        }

        /// <summary>
        /// <inheritdoc cref="ICollection{T}"/>
        /// </summary>
        public int Count => _list.Count;

        /// <summary>
        /// <inheritdoc cref="ICollection{T}"/>
        /// </summary>
        public Address this[int index]
        {
            // Each read wraps the stored dictionary in a new Address; writes go through that
            // wrapper's dictionary, so no state lives in the Address itself.
            get => new Address(_list[index]);
            set => _list[index] = value.Dictionary;
        }

        /// <summary>
        /// <inheritdoc cref="ICollection{T}"/>
        /// </summary>
        public void Add(Address address) => _list.Add(address.Dictionary);

        /// <summary>
        /// <inheritdoc cref="IEnumerable.GetEnumerator"/>
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator() => ((IEnumerable<Address>) this).GetEnumerator();

        /// <summary>
        /// <inheritdoc cref="IEnumerable{T}.GetEnumerator"/>
        /// </summary>
        public IEnumerator<Address> GetEnumerator()
        {
            // Enumeration is deferred and reads the live list, so items added after GetEnumerator
            // is called but before iteration are still seen.
            foreach (var dictionary in List)
                yield return new Address(dictionary);
        }

        /// <summary>
        /// Creates a structure from the default underlying collection.
        /// </summary>
        public static AddressCollection Create()
        {
            var list = new List<IDictionary<string, object>>();
            return new AddressCollection(list);
        }

        /// <summary>
        /// <inheritdoc cref="IEquatable{T}.Equals(T)"/>
        /// </summary>
        public bool Equals(AddressCollection other)
        {
            // Equality is by reference of the backing list, not by contents; two collections over
            // equal but distinct lists are not equal, and two default structs compare equal.
            return Equals(_list, other._list);
        }

        /// <summary>
        /// <inheritdoc cref="object.Equals(object)"/>
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is AddressCollection && Equals((AddressCollection) obj);
        }

        /// <summary>
        /// <inheritdoc cref="object.GetHashCode()"/>
        /// </summary>
        public override int GetHashCode()
        {
            // A default struct has a null list, which hashes to zero rather than throwing.
            return (_list != null ? _list.GetHashCode() : 0);
        }

        /// <summary>
        /// <inheritdoc cref="object.Equals(object)"/>
        /// </summary>
        public static bool operator ==(AddressCollection left, AddressCollection right)
        {
            return left.Equals(right);
        }

        /// <summary>
        /// <inheritdoc cref="object.Equals(object)"/>
        /// </summary>
        public static bool operator !=(AddressCollection left, AddressCollection right)
        {
            return !left.Equals(right);
        }
    }
}

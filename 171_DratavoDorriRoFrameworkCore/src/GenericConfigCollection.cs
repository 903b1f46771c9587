namespace Dratavo.DorriRo.Framework.Core
{
    using System.Collections.Generic;
    using System.Configuration;

    /// <summary>
    /// Provided to be able to get an anonymous type from an elementcollection for enumeration
    /// </summary>
    /// <typeparam name="T">The implementing configuration element type</typeparam>
    public abstract class GenericConfigCollection<T> : ConfigurationElementCollection, IEnumerable<T> where T : ConfigurationElement, new()
    {
        /// <summary>
        /// Gets the property that identifies this object uniquely.
        /// </summary>
        protected abstract string UniqueIdAttribute { get; }

        /// <summary>
        /// Gets the enumerator of the declaring type.
        /// </summary>
        public new IEnumerator<T> GetEnumerator()
        {
            // The base enumerator yields untyped elements; each is cast to T, so a wrong element
            // type fails during enumeration.
            var e = base.GetEnumerator();
            while (e.MoveNext())
            {
                yield return (T)e.Current;
            }
        }

        /// <summary>
        /// The add.
        /// </summary>
        /// <param name="endPoint">
        /// The end point.
        /// </param>
        public void Add(T endPoint)
        {
            // BaseAdd uses GetElementKey, so the element's unique-id attribute decides which
            // entries count as duplicates.
            BaseAdd(endPoint);
        }

        /// <summary>
        /// When overridden in a derived class, creates a new <see cref="T:System.Configuration.ConfigurationElement"/>.
        /// </summary>
        /// <returns>
        /// A new <see cref="T:System.Configuration.ConfigurationElement"/>.
        /// </returns>
        protected override ConfigurationElement CreateNewElement()
        {
            // The new() constraint lets the collection build elements while configuration is read.
            return new T();
        }

        /// <summary>
        /// When overridden in a derived class, gets the element key for a specified configuration element when overridden in a derived class.
        /// </summary>
        /// <param name="element">The <see cref="T:System.Configuration.ConfigurationElement"/> to return the key for.</param>
        /// <returns>
        /// An <see cref="T:System.Object"/> that acts as the key for the specified <see cref="T:System.Configuration.ConfigurationElement"/>.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">element</exception>
        protected override object GetElementKey(ConfigurationElement element)
        {
            if (element == null)
            {
                throw new System.ArgumentNullException(nameof(element));
            }

            // The key is the value of the attribute named by
            // UniqueIdAttribute; a name not defined on the element gives a null key.
            return element.ElementInformation.Properties[UniqueIdAttribute]?.Value;
        }
    }
}

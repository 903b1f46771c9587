/*
 * Pairs an object of type T with a data Stream.
 */
using System.IO;

namespace Dratavo.MobiControl.Contracts.PublicApi
{
    public class Uploadable<T> where T : class, new()
    {
        private T _underlyingObject;

        public Uploadable(T underlyingObject)
        {
            _underlyingObject = underlyingObject;
        }

        public T UnderlyingObject
        {
            // Creates a new T through new() whenever the field is null, so the getter never
            // returns null, even after null was set or passed to the constructor.
            get { return _underlyingObject ?? (_underlyingObject = new T()); }
            set { _underlyingObject = value; }
        }

        public Stream Stream { get; set; }
    }
}

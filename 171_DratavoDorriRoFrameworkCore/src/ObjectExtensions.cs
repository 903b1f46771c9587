namespace Dratavo.DorriRo.Framework.Core
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;

    /// <summary>
    /// Shallow copy extension added to be sued in the repository for a users settings
    /// Currently needed to update internal collections properly
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>
        /// Uses reflection to get the value of a property from any object using the <see cref="PropertyInfo.GetValue(object)"/> method.  
        /// This is treated like a property in .Net 4.0
        /// </summary>
        /// <param name="thisThing">Any object you wish to get a property from</param>
        /// <param name="propertyName">The name of the property on the instance of thisThing</param>
        /// <returns>A pointer to the actual object on the PropertyInfo; does not reset or affect the object referenced in the object passed in</returns>
        public static object GetPropertyValue(this object thisThing, string propertyName)
        {
            if (thisThing == null)
            {
                throw new ArgumentNullException(nameof(thisThing));
            }

            // GetProperty finds public instance members only and throws if the name matches
            // several overloads, such as indexers.
            var myProp = thisThing.GetType().GetProperty(propertyName);
            // An unknown property name returns null, the same as a property whose value is null.
            return myProp == null ? null : myProp.GetValue(thisThing);
        }

        /// <summary>
        /// Determines whether this instance is nullable.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>
        ///   True if the object is nullable.
        /// </returns>
        public static bool IsNullable(this Type type)
        {
            // True only for Nullable<T> value types; reference types return false.
            return Nullable.GetUnderlyingType(type) != null;
        }

        /// <summary>
        /// Uses reflection to set the value of a property from any object using the <see cref="PropertyInfo.SetValue(object,object,object[])"/> method.  
        /// This is treated like a property in .Net 4.0
        /// </summary>
        /// <param name="thisThing">Any object you wish to set a property value in</param>
        /// <param name="propertyName">The name of the property to set on the instance of thisThing</param>
        /// <param name="propertyValue">Any object you wish to have as a property on another object</param>
        /// <exception cref="InvalidOperationException">The property does not exist on the type</exception>
        public static void SetPropertyValue(this object thisThing, string propertyName, object propertyValue)
        {
            if (thisThing == null)
            {
                throw new ArgumentNullException(nameof(thisThing));
            }

            var typeOfThing = thisThing.GetType();
            var myProp = typeOfThing.GetProperty(propertyName);
            if (myProp == null)
            {
                // Unlike GetPropertyValue, a missing property here throws.
                throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, "The property {0} does not exist on type {1}", propertyName, typeOfThing.AssemblyQualifiedName));
            }

            // this is some human generated code for auto translating arrays to a non-array property call when the value is dynamic
            var resultingValueTypeMatches = propertyValue == null || propertyValue.GetType() == myProp.PropertyType || myProp.PropertyType.IsAssignableFrom(propertyValue.GetType());
            // Only a property declared exactly as IEnumerable<T> qualifies; List<T> or arrays do
            // not.
            var destinationEnumerable = myProp.PropertyType.IsGenericType && myProp.PropertyType.GetGenericTypeDefinition() == typeof(System.Collections.Generic.IEnumerable<>);

            if (!resultingValueTypeMatches && destinationEnumerable)
            {
                // A single non-matching value is wrapped in a one-element T[] so it can be
                // assigned to an IEnumerable<T> property, e.g. 5 into IEnumerable<int> becomes
                // [5].
                var safeArray = Array.CreateInstance(myProp.PropertyType.GenericTypeArguments.Single(), 1);
                safeArray.SetValue(propertyValue, 0);
                propertyValue = safeArray;
            }

            // Other mismatched types reach SetValue unchanged and make it throw ArgumentException.
            myProp.SetValue(thisThing, propertyValue);
        }

        /// <summary>
        /// Clones a specified object into a new instance of a type that inherits from the original
        /// </summary>
        /// <typeparam name="T"> new type that is less cumbersome </typeparam>
        /// <typeparam name="TU">the original type</typeparam>
        /// <param name="obj">the object from the original type</param>
        /// <exception cref="System.ArgumentNullException">obj</exception>
        /// <returns>Shallow copy of object</returns>
        public static T ShallowCopy<T, TU>(this TU obj) where T : TU, new()
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            // The copier for each T and TU pair is compiled once on first use and reused after
            // that.
            return ObjectExtensionsCache<T, TU>.ObjectExtensionsShallowCopy(obj);
        }

        /// <summary>
        /// Contains the specified values.
        /// </summary>
        /// <typeparam name="T">The type to find by.</typeparam>
        /// <param name="val">The value.</param>
        /// <param name="values">The selecting nested values.</param>
        /// <returns>True if the val deep value can be found</returns>
        public static bool In<T>(this T val, params T[] values)
        {
            // A null values array throws from Contains.
            return values.Contains(val);
        }

        /// <summary>
        /// Caches the generic cloning implementations so all we have to do is populate this once per type pair
        /// </summary>
        /// <typeparam name="T">The sub type</typeparam>
        /// <typeparam name="TU">The originating super type</typeparam>
        private static class ObjectExtensionsCache<T, TU>
            where T : TU, new()
        {
            /// <summary>
            /// The cloning lambda factory
            /// </summary>
            private static readonly Func<TU, T> Cloner;

            /// <summary>
            /// Initializes static members of the <see cref="ObjectExtensionsCache{T,TU}"/> class.
            /// </summary>
            /// <remarks>
            /// Static constructor generates a shallow copy method for both TU and T
            /// </remarks>
            [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2207:InitializeValueTypeStaticFieldsInline", Justification = "Reviewed. Suppression is OK here.")]
            static ObjectExtensionsCache()
            {
                var param = Expression.Parameter(typeof(TU), "in");   // the function being passed in as TU
                // Only public properties of TU that can be read and written are copied; properties
                // added by T keep their constructor values.
                var memberBindings = typeof(TU).GetProperties()
                    .Where(prop => prop.CanRead && prop.CanWrite)
                    .Select(prop => (MemberBinding)Expression.Bind(prop, Expression.Property(param, prop)))
                    .ToList();

                // Builds new T { P = in.P, ... }, so reference-typed properties share the same
                // instances as the source.
                Cloner = Expression.Lambda<Func<TU, T>>(Expression.MemberInit(Expression.New(typeof(T)), memberBindings), param).Compile();  // returns a new shallow copy
            }

            /// <summary>
            /// Copies the contents of the object (shallow) to the new object
            /// </summary>
            /// <param name="obj">The item found as TU</param>
            /// <returns>The new type T</returns>
            public static T ObjectExtensionsShallowCopy(TU obj)
            {
                return Cloner(obj);
            }
        }
    }
}

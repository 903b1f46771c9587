/*
 * Sorts an in-memory sequence by properties named in strings, including dotted paths to nested
 * properties. Each public extension goes through ApplyOrder, which builds a lambda from the
 * reflected properties, compiles it, and calls the matching Enumerable sorting method by name.
 * ApplyMultipleOrder chains one primary sort with ThenBy calls for the remaining keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;


namespace Dratavo.Api.Metadata.DataRetrieval
{
    public static class OrderUtilities
    {
        public static IOrderedEnumerable<T> OrderBy<T>(this IEnumerable<T> source, string property, bool descending)
        {
            return ApplyOrder<T>(source, property, descending ? "OrderByDescending" : "OrderBy");
        }

        public static IOrderedEnumerable<T> OrderMultipleBy<T>(this IEnumerable<T> source, Dictionary<string, bool> orderDictionary)
        {
            return ApplyMultipleOrder<T>(source, orderDictionary);
        }

        public static IOrderedEnumerable<T> OrderBy<T>(this IEnumerable<T> source, string property)
        {
            return ApplyOrder<T>(source, property, "OrderBy");
        }

        public static IOrderedEnumerable<T> OrderByDescending<T>(this IEnumerable<T> source, string property)
        {
            return ApplyOrder<T>(source, property, "OrderByDescending");
        }

        private static IOrderedEnumerable<T> ApplyOrder<T>(IEnumerable<T> source, string property, string methodName)
        {
            if (property == null)
            {
                throw new ArgumentException("Invalid property name");
            }
            // A path such as "Address.City" splits into two segments, each looked up
            // case-insensitively on the type found for the previous one.
            string[] props = property.Split('.');
            Type elementType = typeof(T);
            var arg = Expression.Parameter(elementType, "x");
            Expression expr = arg;
            foreach (string prop in props)
            {
                // use reflection (not ComponentModel) to mirror LINQ
                PropertyInfo pi = elementType.GetProperty(prop, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (pi == null)
                {
                    throw new ArgumentException("Invalid property name: " + prop);
                }
                expr = Expression.Property(expr, pi);
                elementType = pi.PropertyType;
            }
            // The final member must be a string or a value type, so members of other reference
            // types are rejected.
            if (elementType != typeof(string) && !elementType.IsValueType)
            {
                throw new ArgumentException("Invalid property name: " + property);
            }
            // Enum values sort by their names as text, not by their numeric values.
            if (elementType.IsEnum)
            {
                expr = Expression.Call(expr, "ToString", null);
                elementType = typeof(string);
            }
            var delegateType = typeof(Func<,>).MakeGenericType(typeof(T), elementType);
            LambdaExpression lambda = Expression.Lambda(delegateType, expr, arg);

            var enumerableType = typeof(System.Linq.Enumerable);
            // Picks the overload taking only the source and key selector, leaving out the one that
            // also takes a comparer; Single throws unless exactly one matches.
            var method = enumerableType.GetMethods().Where(m => m.Name == methodName && m.IsGenericMethodDefinition && m.GetGenericArguments().Length == 2 && m.GetParameters().Length == 2).Single();

            var genericMethod = method.MakeGenericMethod(typeof(T), elementType);
            // The compiled delegate fills the Func<T, TKey> parameter, and sorting is deferred
            // until the result is enumerated.
            return (IOrderedEnumerable<T>)genericMethod.Invoke(null, new object[] { source, lambda.Compile() });
        }

        private static IOrderedEnumerable<T> ApplyMultipleOrder<T>(IEnumerable<T> source, Dictionary<string, bool> orderDictionary)
        {
            IOrderedEnumerable<T> retVal = null;
            // Keys are property paths and values mean descending; the first entry becomes the
            // primary sort.
            foreach (var item in orderDictionary)
            {
                // Apply remaining orders as ThenBy or ThenByDescending on the ordered list
                if (retVal != null)
                {
                    retVal = ApplyOrder<T>(retVal, item.Key, item.Value ? "ThenByDescending" : "ThenBy");
                }
                // Apply initial order to IEnumerable
                else
                {
                    retVal = ApplyOrder<T>(source, item.Key, item.Value ? "OrderByDescending" : "OrderBy");
                }
            }
            // An empty dictionary leaves retVal null, so null is returned rather than the source.
            return retVal;
        }
    }
}

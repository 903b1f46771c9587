using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Backend.Tests.TorreRel
{
    /// <summary>
    /// Implements an interface with the given bodies, chosen by method name; any other call fails.
    /// </summary>
    public class Fake<T> : DispatchProxy where T : class
    {
        private Dictionary<string, Func<object[], object>> _bodies;

        public static T Of(params (string Method, Func<object[], object> Body)[] bodies)
        {
            var proxy = Create<T, Fake<T>>();
            ((Fake<T>)(object)proxy)._bodies = bodies.ToDictionary(b => b.Method, b => b.Body);
            return proxy;
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args) =>
            _bodies.TryGetValue(targetMethod.Name, out var body) ? body(args) : throw new NotSupportedException(targetMethod.Name);
    }
}

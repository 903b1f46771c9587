using System.Reflection;

namespace Backend.Tests.SelfHost;

/// <summary>
/// Stands in for any interface: a call runs the handler given for its method name, else answers
/// the return type's default (a completed task for Task, a task of the default for Task&lt;T&gt;).
/// </summary>
public class FakeOf : DispatchProxy
{
    private Dictionary<string, Func<MethodInfo, object[], object>> _handlers = new();

    public static T Create<T>(params (string Method, Func<MethodInfo, object[], object> Handler)[] handlers) where T : class
    {
        var proxy = DispatchProxy.Create<T, FakeOf>();
        ((FakeOf)(object)proxy)._handlers = handlers.ToDictionary(h => h.Method, h => h.Handler);
        return proxy;
    }

    protected override object Invoke(MethodInfo targetMethod, object[] args)
    {
        if (_handlers.TryGetValue(targetMethod.Name, out var handler))
        {
            return handler(targetMethod, args);
        }

        var type = targetMethod.ReturnType;
        if (type == typeof(Task))
        {
            return Task.CompletedTask;
        }

        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
        {
            var result = type.GetGenericArguments()[0];
            return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(result)
                .Invoke(null, new[] { result.IsValueType ? Activator.CreateInstance(result) : null });
        }

        return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
    }
}

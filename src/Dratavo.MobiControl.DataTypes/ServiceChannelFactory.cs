using System.Collections;
using System.Collections.Concurrent;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DataTypes.Messages;

namespace Dratavo.MobiControl.DataTypes
{
    /// <summary>
    /// Remote calls over comm connections: a channel is a proxy of a service interface whose calls
    /// travel as <see cref="RemoteCallMsg"/> to the peer, which runs them on the implementation it
    /// registered for the interface.
    /// </summary>
    /// <remarks>
    /// Arguments and results travel as JSON, except those typed as a <see cref="Message"/>, which
    /// travel as the message's own frame. Methods returning a task complete when the reply comes;
    /// other methods block until then, except those marked <see cref="OneWayOperationAttribute"/>.
    /// </remarks>
    public static class ServiceChannelFactory
    {
        /// <summary>
        /// Time a call waits for its reply, 60 seconds.
        /// </summary>
        private const int CallTimeoutMilliseconds = 60000;

        private static readonly ConcurrentDictionary<string, RegisteredService> Services = new ConcurrentDictionary<string, RegisteredService>();

        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            IncludeFields = true,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { FillReadOnlyCollections } }
        };

        static ServiceChannelFactory()
        {
            MessageFactory.Register(typeof(RemoteCallMsg), false);
        }

        /// <summary>
        /// Gets the connection of the remote call being run.
        /// </summary>
        public static ICommConnection CurrentConnection => RemoteCallMsg.CurrentConnection;

        /// <summary>
        /// Creates a channel to the service the peer registered for <typeparamref name="T"/>.
        /// </summary>
        /// <param name="connection">Connection to the peer.</param>
        /// <param name="useFullName">Names the service by the interface's full name instead of its
        /// simple name.</param>
        /// <returns>A proxy implementing <typeparamref name="T"/>, which is also a
        /// <see cref="Proxy"/>.</returns>
        public static T CreateChannel<T>(this ICommConnection connection, bool useFullName = false)
            where T : class
        {
            var channel = DispatchProxy.Create<T, Proxy>();
            var proxy = (Proxy)(object)channel;
            proxy.Connection = connection;
            proxy.ServiceName = useFullName ? typeof(T).FullName : typeof(T).Name;
            return channel;
        }

        /// <summary>
        /// The form the device servers call; the channel is the same for every kind of peer the
        /// flags name, so they choose nothing here.
        /// </summary>
        public static T CreateChannel<T>(ICommConnection connection, bool isStandAlone, bool isLog, bool isXds, bool useKeepAlive)
            where T : class
        {
            return connection.CreateChannel<T>();
        }

        /// <summary>
        /// Makes <paramref name="service"/> answer the calls peers make through channels of
        /// <typeparamref name="T"/>, under the interface's simple and full names.
        /// </summary>
        /// <param name="service">The implementation.</param>
        /// <param name="mustAuthenticateCommAccess">Refuses calls from connections not marked
        /// authenticated.</param>
        /// <param name="authorize">Runs before each call with the calling connection and refuses the
        /// call by throwing.</param>
        /// <remarks>Methods marked <see cref="AllowAnonymousAttribute"/> skip both checks.</remarks>
        public static void RegisterService<T>(T service, bool mustAuthenticateCommAccess = false, Action<ICommConnection> authorize = null)
            where T : class
        {
            ArgumentNullException.ThrowIfNull(service);
            var registered = new RegisteredService(service, typeof(T), mustAuthenticateCommAccess, authorize);
            Services[typeof(T).Name] = registered;
            Services[typeof(T).FullName] = registered;
        }

        internal static RegisteredService FindService(string name)
        {
            return name != null && Services.TryGetValue(name, out var service) ? service : null;
        }

        internal static byte[] Encode(object value, Type type)
        {
            if (typeof(Message).IsAssignableFrom(type))
            {
                if (value == null)
                {
                    return null;
                }

                using var stream = new MemoryStream();
                ((Message)value).Serialize(stream);
                return stream.ToArray();
            }

            return JsonSerializer.SerializeToUtf8Bytes(value, type, JsonOptions);
        }

        internal static object Decode(byte[] data, Type type)
        {
            if (typeof(Message).IsAssignableFrom(type))
            {
                if (data == null)
                {
                    return null;
                }

                var message = (Message)Activator.CreateInstance(type);
                message.Deserialize(new MemoryStream(data, false));
                return message;
            }

            return data == null ? null : JsonSerializer.Deserialize(data, type, JsonOptions);
        }

        /// <summary>
        /// Lets get-only collections, such as a list created by its owner, be filled from JSON.
        /// </summary>
        private static void FillReadOnlyCollections(JsonTypeInfo typeInfo)
        {
            if (typeInfo.Kind != JsonTypeInfoKind.Object || typeInfo.CreateObject == null)
            {
                return;
            }

            foreach (var property in typeInfo.Properties)
            {
                if (property.Set == null && property.Get != null && property.PropertyType != typeof(string) && typeof(IEnumerable).IsAssignableFrom(property.PropertyType))
                {
                    property.ObjectCreationHandling = JsonObjectCreationHandling.Populate;
                }
            }
        }

        /// <summary>
        /// Base of the channels <see cref="CreateChannel{T}"/> makes.
        /// </summary>
        public class Proxy : DispatchProxy
        {
            private static readonly MethodInfo FromResultMethod = typeof(Task).GetMethod(nameof(Task.FromResult));

            private static readonly MethodInfo CallWithResultMethod = typeof(Proxy).GetMethod(nameof(CallWithResultAsync), BindingFlags.NonPublic | BindingFlags.Instance);

            /// <summary>
            /// Gets or sets the connection the calls go through; it can be swapped for a new
            /// connection to the same peer.
            /// </summary>
            public ICommConnection Connection { get; set; }

            internal string ServiceName { get; set; }

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                var connection = Connection ?? throw new InvalidOperationException($"{ServiceName}.{targetMethod.Name}: The channel has no connection.");
                var parameters = targetMethod.GetParameters();
                var call = new RemoteCallMsg { Service = ServiceName, Method = targetMethod.Name };
                for (int i = 0; i < parameters.Length; i++)
                {
                    call.ParameterTypes.Add(parameters[i].ParameterType.Name);
                    call.Arguments.Add(Encode(args[i], parameters[i].ParameterType));
                }

                var returnType = targetMethod.ReturnType;
                var resultType = returnType.IsGenericType && returnType.GetGenericTypeDefinition() == typeof(Task<>) ? returnType.GetGenericArguments()[0] : null;
                if (targetMethod.IsDefined(typeof(OneWayOperationAttribute), true))
                {
                    connection.Send(call);
                    return returnType == typeof(Task) ? Task.CompletedTask
                        : resultType != null ? FromResultMethod.MakeGenericMethod(resultType).Invoke(null, new[] { DefaultOf(resultType) })
                        : DefaultOf(returnType);
                }

                if (returnType == typeof(Task))
                {
                    return CallAsync(connection, call);
                }

                if (resultType != null)
                {
                    return CallWithResultMethod.MakeGenericMethod(resultType).Invoke(this, new object[] { connection, call });
                }

                var reply = CallAsync(connection, call).GetAwaiter().GetResult();
                return returnType == typeof(void) ? null : Decode(reply.Result, returnType);
            }

            private static object DefaultOf(Type type)
            {
                return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
            }

            private async Task<T> CallWithResultAsync<T>(ICommConnection connection, RemoteCallMsg call)
            {
                var reply = await CallAsync(connection, call).ConfigureAwait(false);
                return (T)Decode(reply.Result, typeof(T));
            }

            /// <exception cref="TimeoutException">No reply came in time.</exception>
            /// <exception cref="TaskCanceledException">The connection closed before the reply.</exception>
            /// <exception cref="InvalidOperationException">The peer refused or failed the call.</exception>
            private async Task<RemoteCallMsg> CallAsync(ICommConnection connection, RemoteCallMsg call)
            {
                var reply = await connection.SendRequestAsync(call, CallTimeoutMilliseconds).ConfigureAwait(false) as RemoteCallMsg;
                if (reply == null)
                {
                    throw new TimeoutException($"{connection}: {call.Service}.{call.Method} got no reply in time.");
                }

                if (!string.IsNullOrEmpty(reply.Error))
                {
                    throw new InvalidOperationException($"{connection}: {call.Service}.{call.Method} failed: {reply.Error}");
                }

                return reply;
            }
        }

        /// <summary>
        /// A service registered with its checks and its methods by name and parameter types.
        /// </summary>
        internal sealed class RegisteredService
        {
            private readonly Dictionary<string, MethodInfo> _methods = new Dictionary<string, MethodInfo>();

            public RegisteredService(object instance, Type contract, bool mustAuthenticate, Action<ICommConnection> authorize)
            {
                Instance = instance;
                MustAuthenticate = mustAuthenticate;
                Authorize = authorize;
                foreach (var method in contract.GetMethods().Concat(contract.GetInterfaces().SelectMany(i => i.GetMethods())))
                {
                    _methods.TryAdd(Key(method.Name, method.GetParameters().Select(p => p.ParameterType.Name)), method);
                }
            }

            public object Instance { get; }

            public bool MustAuthenticate { get; }

            public Action<ICommConnection> Authorize { get; }

            public MethodInfo FindMethod(string name, IEnumerable<string> parameterTypes)
            {
                return _methods.TryGetValue(Key(name, parameterTypes), out var method) ? method : null;
            }

            private static string Key(string name, IEnumerable<string> parameterTypes)
            {
                return string.Join(".", parameterTypes.Prepend(name));
            }
        }
    }
}

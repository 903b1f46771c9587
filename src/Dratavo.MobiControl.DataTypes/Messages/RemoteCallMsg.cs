using System.Reflection;
using Dratavo.Comm;
using Dratavo.Comm.Protocol;

namespace Dratavo.MobiControl.DataTypes.Messages
{
    /// <summary>
    /// A call of a service method made through a channel, and its reply.
    /// </summary>
    public class RemoteCallMsg : Message
    {
        private static readonly AsyncLocal<ICommConnection> Current = new AsyncLocal<ICommConnection>();

        public RemoteCallMsg()
            : base((int)MessageType.RemoteCall)
        {
        }

        /// <summary>
        /// Gets the connection of the call being run, or null outside a call.
        /// </summary>
        public static ICommConnection CurrentConnection => Current.Value;

        /// <summary>
        /// Gets or sets the name of the service interface.
        /// </summary>
        [MessageLog]
        public string Service { get; set; }

        [MessageLog]
        public string Method { get; set; }

        /// <summary>
        /// Gets the type names of the method's parameters, which pick among its overloads.
        /// </summary>
        public List<string> ParameterTypes { get; } = new List<string>();

        /// <summary>
        /// Gets the name of the call: service, method and parameter types joined by dots, such as
        /// "IChannelManager.Register.LocationServiceClientId".
        /// </summary>
        public string CallId => string.Join(".", new[] { Service, Method }.Concat(ParameterTypes));

        /// <summary>
        /// Gets the encoded arguments of a call.
        /// </summary>
        public List<byte[]> Arguments { get; } = new List<byte[]>();

        /// <summary>
        /// Gets or sets the encoded result of a reply.
        /// </summary>
        public byte[] Result { get; set; }

        /// <summary>
        /// Gets or sets the error of a reply to a call that was refused or failed.
        /// </summary>
        [MessageLog]
        public string Error { get; set; }

        public override void Clear()
        {
            base.Clear();
            Service = null;
            Method = null;
            ParameterTypes.Clear();
            Arguments.Clear();
            Result = null;
            Error = null;
        }

        /// <summary>
        /// Runs the call on the registered service and, unless it is one-way, replies with the
        /// result or the error.
        /// </summary>
        public override async Task ProcessAsync()
        {
            if (IsResponse)
            {
                // A reply that came after its call gave up.
                return;
            }

            Current.Value = Connection;
            try
            {
                var service = ServiceChannelFactory.FindService(Service) ?? throw new InvalidOperationException($"Service {Service} is not registered.");
                var method = service.FindMethod(Method, ParameterTypes) ?? throw new MissingMethodException(Service, Method);
                if (!method.IsDefined(typeof(AllowAnonymousAttribute), true))
                {
                    if (service.MustAuthenticate && !Connection.IsAuthenticated)
                    {
                        throw new UnauthorizedAccessException($"{Service}.{Method} needs an authenticated connection.");
                    }

                    service.Authorize?.Invoke(Connection);
                }

                var parameters = method.GetParameters();
                var args = new object[parameters.Length];
                for (int i = 0; i < args.Length; i++)
                {
                    args[i] = ServiceChannelFactory.Decode(Arguments[i], parameters[i].ParameterType);
                }

                object result;
                try
                {
                    result = method.Invoke(service.Instance, args);
                }
                catch (TargetInvocationException ex) when (ex.InnerException != null)
                {
                    throw ex.InnerException;
                }

                var resultType = method.ReturnType;
                if (result is Task task)
                {
                    await task.ConfigureAwait(false);
                    resultType = resultType.IsGenericType ? resultType.GetGenericArguments()[0] : typeof(void);
                    result = resultType == typeof(void) ? null : task.GetType().GetProperty(nameof(Task<object>.Result)).GetValue(task);
                }

                if (IsRequest)
                {
                    Arguments.Clear();
                    Result = resultType == typeof(void) ? null : ServiceChannelFactory.Encode(result, resultType);
                    Connection.SendReply(this);
                }
            }
            catch (Exception ex)
            {
                Log.Error("{0}: Remote call {1}.{2} failed: {3}", Connection, Service, Method, ex);
                if (IsRequest && Connection.DataLink.IsConnected)
                {
                    Arguments.Clear();
                    Error = $"{ex.GetType().Name}: {ex.Message}";
                    Connection.SendReply(this);
                }
            }
            finally
            {
                Current.Value = null;
            }
        }

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            writer.WriteDratavoString(Service);
            writer.WriteDratavoString(Method);
            writer.Write(ParameterTypes.Count);
            foreach (var parameterType in ParameterTypes)
            {
                writer.WriteDratavoString(parameterType);
            }

            writer.Write(Arguments.Count);
            foreach (var argument in Arguments)
            {
                writer.WriteBlob(argument);
            }

            writer.WriteBlob(Result);
            writer.WriteDratavoString(Error);
        }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            Service = reader.ReadDratavoString();
            Method = reader.ReadDratavoString();
            ParameterTypes.Clear();
            for (int count = reader.ReadInt32(); count > 0; count--)
            {
                ParameterTypes.Add(reader.ReadDratavoString());
            }

            Arguments.Clear();
            for (int count = reader.ReadInt32(); count > 0; count--)
            {
                Arguments.Add(reader.ReadBlob());
            }

            Result = reader.ReadBlob();
            Error = reader.ReadDratavoString();
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

using Newtonsoft.Json;

using Dratavo.Api.Metadata;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Security;

namespace Dratavo.DorriRo.Framework.Client.Connection
{
    /// <summary>
    /// Implements a service client interface at run time: each call becomes an HTTP request built
    /// from the method's Dratavo.Api.Metadata attributes, and the JSON response becomes its result.
    /// The route is the interface's RoutePrefix and the method's Route joined by a slash.
    /// Parameters named in the route fill it, a FromBody parameter is sent as JSON, a
    /// CancellationToken cancels the request and every other parameter goes to the query string.
    /// A response that is not a success throws <see cref="RestRequestException"/>.
    /// </summary>
    public class ServiceClientProxy : DispatchProxy
    {
        private static readonly Regex RouteParameter = new Regex(@"\{\*?(\w+)(:[^}?]*)?\??\}", RegexOptions.Compiled);

        private static readonly MethodInfo SendAndReadMethod = typeof(ServiceClientProxy).GetMethod(nameof(SendAndReadAsync), BindingFlags.NonPublic | BindingFlags.Instance);

        internal IConnection Connection { get; set; }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            if (targetMethod.Name == "get_" + nameof(IBasicConnection.Connection) && targetMethod.DeclaringType == typeof(IBasicConnection))
            {
                return Connection;
            }

            if (targetMethod.Name == nameof(IBasicConnection.HealthCheck) && targetMethod.DeclaringType == typeof(IBasicConnection))
            {
                return args[0] is HealthCheckRequestModel request ? Connection.HealthCheck(request) : Connection.HealthCheck((string[])args[0]);
            }

            var returnType = targetMethod.ReturnType;
            var isTask = typeof(Task).IsAssignableFrom(returnType);
            var resultType = returnType.IsGenericType && isTask ? returnType.GetGenericArguments()[0] : isTask || returnType == typeof(void) ? null : returnType;
            var task = (Task)SendAndReadMethod.MakeGenericMethod(resultType ?? typeof(object)).Invoke(this, new object[] { targetMethod, args });

            if (isTask)
            {
                return task;
            }

            // A synchronous method waits for the call.
            task.GetAwaiter().GetResult();
            return resultType == null ? null : task.GetType().GetProperty(nameof(Task<object>.Result)).GetValue(task);
        }

        private async Task<T> SendAndReadAsync<T>(MethodInfo method, object[] args)
        {
            var cancellationToken = CancellationToken.None;
            using var request = BuildRequest(method, args, ref cancellationToken);
            using var response = await Connection.SendAsync(request, cancellationToken).ConfigureAwait(false);
            var content = response.Content == null ? null : await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                throw new RestRequestException(
                    string.Format(CultureInfo.InvariantCulture, "{0} {1} answered {2} {3}", request.Method, request.RequestUri, (int)response.StatusCode, response.ReasonPhrase),
                    response.StatusCode,
                    content);
            }

            if (string.IsNullOrEmpty(content))
            {
                return default;
            }

            // Plain text is returned as it stands when a string is asked for.
            if (typeof(T) == typeof(string) && response.Content.Headers.ContentType?.MediaType?.Contains("json", StringComparison.OrdinalIgnoreCase) != true)
            {
                return (T)(object)content;
            }

            return JsonConvert.DeserializeObject<T>(content);
        }

        private static HttpRequestMessage BuildRequest(MethodInfo method, object[] args, ref CancellationToken cancellationToken)
        {
            var prefix = method.DeclaringType.GetCustomAttribute<RoutePrefixAttribute>()?.Prefix;
            var route = method.GetCustomAttribute<RouteAttribute>()?.Route;
            var template = prefix != null ? (route != null ? prefix + "/" + route : prefix) : route ?? string.Empty;

            var parameters = method.GetParameters();
            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            var query = new List<string>();
            HttpContent body = null;

            for (var i = 0; i < parameters.Length; i++)
            {
                var value = args[i];
                if (value is CancellationToken token)
                {
                    cancellationToken = token;
                }
                else if (parameters[i].GetCustomAttribute<FromBodyAttribute>() != null)
                {
                    body = new StringContent(JsonConvert.SerializeObject(value), Encoding.UTF8, "application/json");
                }
                else if (RouteParameter.Matches(template).Any(m => string.Equals(m.Groups[1].Value, parameters[i].Name, StringComparison.OrdinalIgnoreCase)))
                {
                    values[parameters[i].Name] = value;
                }
                else
                {
                    AddToQuery(query, parameters[i].Name, value);
                }
            }

            var path = RouteParameter.Replace(template, m => values.TryGetValue(m.Groups[1].Value, out var value) && value != null ? Uri.EscapeDataString(Format(value)) : string.Empty);
            path = Regex.Replace(path, "/{2,}", "/").Trim('/');
            if (query.Count > 0)
            {
                path += "?" + string.Join("&", query);
            }

            var verb = method.GetCustomAttribute<HttpMethodAttribute>()?.Verb ?? HttpVerb.Get;
            return new HttpRequestMessage(new HttpMethod(verb.ToString().ToUpperInvariant()), new Uri(path, UriKind.Relative))
            {
                Content = body
            };
        }

        /// <summary>
        /// Nulls are left out, a list gives the name once per item and an object gives one entry
        /// per property, as the controllers bind them.
        /// </summary>
        private static void AddToQuery(List<string> query, string name, object value)
        {
            if (value == null)
            {
                return;
            }

            if (value is IEnumerable items && value is not string)
            {
                foreach (var item in items)
                {
                    AddToQuery(query, name, item);
                }
            }
            else if (IsSimple(value.GetType()))
            {
                query.Add(Uri.EscapeDataString(name) + "=" + Uri.EscapeDataString(Format(value)));
            }
            else
            {
                foreach (var property in value.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0))
                {
                    AddToQuery(query, property.Name, property.GetValue(value));
                }
            }
        }

        private static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(Guid)
                || type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(TimeSpan);
        }

        private static string Format(object value)
        {
            return value switch
            {
                DateTime dateTime => dateTime.ToString("o", CultureInfo.InvariantCulture),
                DateTimeOffset dateTimeOffset => dateTimeOffset.ToString("o", CultureInfo.InvariantCulture),
                IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
                _ => value.ToString()
            };
        }
    }
}

/*
 * An action filter that, after an action runs, adds a Newtonsoft JSON output formatter to any
 * object result, so the result can be written with camel-case property names, camel-case enum
 * strings and null properties left out. The serializer settings are built once per attribute
 * instance and reused for every request it filters, while the char array pool and MVC options are
 * fetched from the request's services on each call.
 */
using System.Buffers;

using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace Dratavo.DorriRo.Service.Reports.RestApi;

/// <summary>
/// Adds a camel-case JSON output formatter to the action's object result.
/// </summary>
[AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
public class ReportJsonFormatAttribute : ActionFilterAttribute
{
    /// <summary>
    /// Enums become camel-case strings, so a hypothetical value Daily is written as "daily"; the
    /// true argument still allows integer enum values.
    /// </summary>
    private readonly JsonSerializerSettings _serializerSettings = new()
    {
        Converters = new List<JsonConverter> { new StringEnumConverter(new CamelCaseNamingStrategy(), true) },
        NullValueHandling = NullValueHandling.Ignore,
        ContractResolver = new DefaultContractResolver
        {
            NamingStrategy = new CamelCaseNamingStrategy()
        }
    };

    /// <inheritdoc/>
    public override void OnActionExecuted(ActionExecutedContext context)
    {
        ArgumentNullException.ThrowIfNull(context);

        // Other results, such as a bare status code, pass through unchanged.
        if (context.Result is ObjectResult result)
        {
            result.Formatters.Add(new NewtonsoftJsonOutputFormatter(_serializerSettings, context.HttpContext.RequestServices.GetRequiredService<ArrayPool<char>>(), context.HttpContext.RequestServices.GetRequiredService<IOptions<MvcOptions>>().Value, context.HttpContext.RequestServices.GetRequiredService<IOptions<MvcNewtonsoftJsonOptions>>().Value));
        }
    }
}

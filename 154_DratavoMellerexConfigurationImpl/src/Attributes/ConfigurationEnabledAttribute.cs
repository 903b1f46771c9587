using Microsoft.AspNetCore.Mvc;
using Dratavo.DorriRo.LiveSupport.Configuration.Implementation.Filters;

namespace Dratavo.DorriRo.LiveSupport.Configuration.Implementation.Attributes;

/// <summary>
///     Enables endpoint/controller only when a boolean configuration setting is enabled.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
public sealed class ConfigurationEnabledAttribute : TypeFilterAttribute
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="ConfigurationEnabledAttribute"/> class.
    /// </summary>
    /// <param name="configurationKey">Configuration key.</param>
    /// <param name="defaultValue">Value used when setting is missing or invalid.</param>
    public ConfigurationEnabledAttribute(string configurationKey, bool defaultValue = false)
        : base(typeof(ConfigurationEnabledFilter))
    {
        Arguments = [configurationKey, defaultValue];
    }
}

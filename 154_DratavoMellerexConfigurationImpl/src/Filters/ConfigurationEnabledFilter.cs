using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Dratavo.DorriRo.LiveSupport.Configuration.Abstractions.Interfaces;

namespace Dratavo.DorriRo.LiveSupport.Configuration.Implementation.Filters;

/// <summary>
///     Blocks action execution when the configured boolean setting is disabled.
/// </summary>
public sealed class ConfigurationEnabledFilter : IAsyncAuthorizationFilter
{
    private readonly IConfigurationService m_ConfigurationService;
    private readonly string m_ConfigurationKey;

    private readonly bool m_DefaultValue;

    /// <summary>
    ///     Initializes a new instance of the <see cref="ConfigurationEnabledFilter"/> class.
    /// </summary>
    /// <param name="configurationService">Configuration service.</param>
    /// <param name="configurationKey">Configuration key.</param>
    /// <param name="defaultValue">Value used when setting is missing or invalid.</param>
    public ConfigurationEnabledFilter(
        IConfigurationService configurationService,
        string configurationKey,
        bool defaultValue = false)
    {
        m_ConfigurationService = configurationService;
        m_ConfigurationKey = configurationKey;
        m_DefaultValue = defaultValue;
    }

    /// <inheritdoc />
    public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
    {
        if (context is null)
        {
            throw new ArgumentNullException(nameof(context));
        }

        var isEnabled = await m_ConfigurationService.GetBoolAsync(
            m_ConfigurationKey,
            m_DefaultValue,
            context.HttpContext.RequestAborted);

        if (!isEnabled)
        {
            context.Result = new NotFoundResult();
        }
    }
}

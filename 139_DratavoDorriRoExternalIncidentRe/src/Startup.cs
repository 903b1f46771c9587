/*
 * Configures the externalincident service host on top of ServiceStartup: it registers two
 * workbench-related controllers with Unity, sets up Swagger generation with an OAuth2 password
 * flow whose token endpoint comes from the account REST API configuration, and adds the Swagger
 * middleware. RegisterTypes calls the base before its own registrations, while
 * ConfigureServicesWithUnity and Configuration do their own work first and call the base last. The
 * same ServiceName value also serves as the configuration section name.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.OpenApi.Models;
using Dratavo.DorriRo.ExternalIncident.RestApi.Controllers;
using Dratavo.DorriRo.Framework.Core.Configuration;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Framework.SelfHost;
using Unity;

namespace Dratavo.DorriRo.ExternalIncident.RestApi;
/// <summary>
/// Setup the Asp.Net app in an environment for the dependency container and services like swagger and request pipeline
/// </summary>
public class Startup : ServiceStartup
{
    /// <summary>
    /// Service name used in config and messaging system.
    /// </summary>
    public const string ServiceName = "externalincident";

    /// <inheritdoc/>
    public override bool UseDependencyResolver => true;

    /// <inheritdoc />
    public override string ConfigSectionName => ServiceName;

    /// <inheritdoc />
    protected override void RegisterTypes(IUnityContainer container)
    {
        // The base registrations come first, so the two controller registrations below are added
        // after them in the container.
        base.RegisterTypes(container);
        container.RegisterType<ExternalIncidentConfigurationController>();
        container.RegisterType<WorkbenchController>();
    }

    /// <inheritdoc />
    public override void ConfigureServicesWithUnity(IServiceCollection services, IUnityContainer unityContainer)
    {
        services.AddHttpContextAccessor();

        // The configuration manager must already be registered in the Unity container; resolving
        // it here lets Swagger setup read the account API address before services are built.
        IConfigurationManager cm = unityContainer.Resolve<IConfigurationManager>();
        IRestApiConfigCollection restApiConfigCollection = cm.GetSection<IRestApiConfigCollection>("restApis");
        // GetSection and GetConfig are keyed by the literal names restApis and accountRestApi, so
        // renaming either entry in configuration breaks this lookup.
        IRestApiConfig accountRestApiConfig = restApiConfigCollection.GetConfig("accountRestApi");

        services.AddSwaggerGen(c =>
        {
            c.SwaggerDoc("v1", new() { Title = "DRATAVO_DORRIRO_API", Version = "v1" });
            // Only actions on controller types whose namespace starts with the RestApi Controllers
            // namespace appear in the v1 document; any action whose descriptor is not a controller
            // action descriptor is left out.
            c.DocInclusionPredicate((docName, apiDesc) =>
            {
                if (apiDesc.ActionDescriptor is Microsoft.AspNetCore.Mvc.Controllers.ControllerActionDescriptor descriptor)
                {
                    string? controllerNamespace = descriptor.ControllerTypeInfo.Namespace;
                    return controllerNamespace != null && controllerNamespace.StartsWith("Dratavo.DorriRo.ExternalIncident.RestApi.Controllers");
                }
                return false;
            });
            // The token URL is a plain string concatenation, so BaseUri needs a trailing slash:
            // base/ gives base/oauth2/token, while a base without the slash runs straight into
            // oauth2; new Uri throws if the result is not an absolute URI.
            c.AddSecurityDefinition("oauth2", new OpenApiSecurityScheme
            {
                Type = SecuritySchemeType.OAuth2,
                Flows = new OpenApiOAuthFlows
                {
                    Password = new OpenApiOAuthFlow
                    {
                        TokenUrl = new Uri(string.Concat(accountRestApiConfig.BaseUri, "oauth2/token"))
                    }
                }
            });
            // An empty scope list attached to the oauth2 reference marks every operation in the
            // document as needing that scheme.
            c.AddSecurityRequirement(new OpenApiSecurityRequirement
            {
                {
                    new()
                    {
                        Reference = new OpenApiReference
                        {
                            Type = ReferenceType.SecurityScheme,
                            Id = "oauth2"
                        }
                    },
                    []
                }
            });
            // The XML documentation file is looked for next to the binaries under the assembly's
            // name; when it is missing, Swagger runs without descriptions instead of failing, and
            // the false argument leaves controller-level XML comments out.
            string xmlFile = $"{Assembly.GetExecutingAssembly().GetName().Name}.xml";
            string xmlPath = Path.Combine(AppContext.BaseDirectory, xmlFile);
            if (File.Exists(xmlPath))
            {
                c.IncludeXmlComments(xmlPath, false);
            }
        });

        // The base is called after AddHttpContextAccessor and AddSwaggerGen, so those
        // registrations are already in the collection when it runs.
        base.ConfigureServicesWithUnity(services, unityContainer);
    }

    /// <inheritdoc />
    public override void Configuration(IApplicationBuilder appBuilder, IUnityContainer container)
    {
        // Swagger middleware is added before the base configuration, so it sits earlier in the
        // request pipeline than anything the base adds; the returned builder is not needed.
        _ = Configuration(appBuilder);
        base.Configuration(appBuilder, container);
    }

    private IApplicationBuilder Configuration(IApplicationBuilder appBuilder)
    {
        /**
         * Here, we can configure HTTP request pipeline.
         * AOP (crosscutting concern) configurations here. Currently, just using swagger.
         */

        appBuilder.UseSwagger();
        appBuilder.UseSwaggerUI(c =>
        {
            // The relative path is resolved from the Swagger UI page and points to the JSON for
            // the v1 document defined in AddSwaggerGen; the two names must stay in step.
            c.SwaggerEndpoint("./v1/swagger.json", "DRATAVO DorriRo Public API");
        });

        return appBuilder;
    }
}

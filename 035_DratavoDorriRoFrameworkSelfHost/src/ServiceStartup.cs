/*
 * Abstract startup base for a self-hosted ASP.NET Core service that pairs a Unity container with
 * the built-in service collection. ConfigureServicesWithUnity registers MVC with global filters,
 * CSV model binders, JSON settings, authorization policies, JWT bearer options and in-memory IP
 * rate limiting, plus antiforgery and data protection when a feature toggle is on. Configuration
 * then builds the request pipeline in a fixed order: exception handler, routing, CORS, header and
 * logging middleware, rate limiting, authentication, authorization, post-authentication middleware
 * and controller endpoints. When UseDependencyResolver is set, it also registers database and REST
 * API health checks and messaging in the container. Derived services customise behaviour through
 * the virtual hooks, and LoadAudiences fills a static audience cache shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using AspNetCoreRateLimit;
using log4net;
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Routing;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using Microsoft.IdentityModel.Tokens;
using Microsoft.Net.Http.Headers;
using Newtonsoft.Json;
using Dratavo.IdentityServer4.Stores;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Core.Configuration;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.SelfHost.Configuration;
using Dratavo.DorriRo.Framework.SelfHost.Filters;
using Dratavo.DorriRo.Framework.SelfHost.Middleware;
using Dratavo.DorriRo.Framework.SelfHost.Security;
using Dratavo.DorriRo.Framework.SelfHost.Unity;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Framework.Security.Providers;
using Dratavo.DorriRo.Framework.Messaging;
using Dratavo.DorriRo.Framework.RestApi;
using Dratavo.DorriRo.Framework.RestApi.Controllers;
using Dratavo.DorriRo.Framework.RestApi.Filters;
using Dratavo.DorriRo.Framework.RestApi.Models;
using Dratavo.DorriRo.Framework.RestApi.Providers;
using Dratavo.DorriRo.Framework.SelfHost.Utils;
using Dratavo.DorriRo.Framework.Client.Connection;
using Unity;

namespace Dratavo.DorriRo.Framework.SelfHost
{
    /// <summary>
    /// Startup class that configures services.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public abstract class ServiceStartup : StartupBase
    {
        /// <summary>
        /// Shared by all instances; brackets Configuration and ConfigureMiddleware with trace begin
        /// and end entries.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(typeof(ServiceStartup));

        /// <summary>
        /// Static, so every ServiceStartup instance in the process sees the same list;
        /// LoadAudiences clears and refills it on each call.
        /// </summary>
        private static readonly List<ApiClientModel> _cachedAudiences = new List<ApiClientModel>();

        /// <summary>
        /// List of databases to check health against.
        /// </summary>
        private static readonly List<string> _connectionStringNamesToCheckHealth = new()
        {
            "InsightCookDatabaseConnection",
            "LocationService",
            "SystemDatabaseConnection",
        };

        /// <summary>
        /// Combines the derived class's ConnectionStringNames (null is treated as empty) with the
        /// fixed list, removing case-insensitive duplicates and keeping the first spelling seen.
        /// Example: {"systemdatabaseconnection", "Orders"} yields "systemdatabaseconnection",
        /// "Orders", "InsightCookDatabaseConnection", "LocationService".
        /// </summary>
        private IEnumerable<string> ConnectionStringsNamesToCheckHealth =>
            (ConnectionStringNames ?? Array.Empty<string>())
            .Concat(_connectionStringNamesToCheckHealth)
            .Distinct(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Assigned from the Unity container during ConfigureServicesWithUnity; the container must
        /// already hold an IReadOnlyApiClientProvider registration by then, or that Resolve call
        /// fails.
        /// </summary>
        private IReadOnlyApiClientProvider ReadOnlyApiClientProvider { get; set; }

        /// <summary>
        /// Provides access to the container with the registered services.
        /// </summary>
        protected IUnityContainer Container { get; private set; }

        /// <inheritdoc/>
        public override void Configuration(IApplicationBuilder appBuilder, IUnityContainer unityContainer)
        {
            logger.TraceBegin();
            logger.Debug("Configuring Resource Provider Service");

            // Registered first so that exceptions thrown by any later middleware or controller are
            // routed to GlobalExceptionHandler.HandleException.
            appBuilder.UseExceptionHandler(
                app => app.Run(GlobalExceptionHandler.HandleException));

            // Container is only assigned here, so when UseDependencyResolver is false it stays
            // null, RegisterTypes never runs and LoadAudiences leaves the audience cache empty.
            if (UseDependencyResolver)
            {
                Container = unityContainer;
                RegisterTypes(unityContainer);
            }

            // Routing must come before CORS and authorization so that those middlewares can read
            // the selected endpoint's metadata.
            appBuilder.UseRouting();
            appBuilder.UseCors();

            // Custom middleware runs before rate limiting and authentication, so its response
            // headers, request ids and request logging also apply to requests that are later
            // rejected.
            ConfigureMiddleware(appBuilder);

            appBuilder.UseIpRateLimiting();
            // Authentication must precede authorization so that policies are evaluated against the
            // user it establishes.
            appBuilder.UseAuthentication();
            appBuilder.UseAuthorization();

            // The same toggle gates AddAntiforgery, the antiforgery filter and data protection in
            // ConfigureServicesWithUnity; UseAntiforgery depends on the services registered there.
            if (FeatureToggles.IsEnabled("AntiForgeryProtection"))
            {
                appBuilder.UseAntiforgery();
            }

            // Forces HttpOnly on cookies appended by components that run later in the pipeline,
            // such as the post-authentication middleware and controllers.
            appBuilder.UseCookiePolicy(new CookiePolicyOptions
            {
                HttpOnly = Microsoft.AspNetCore.CookiePolicy.HttpOnlyPolicy.Always,
            });

            // Placed after UseAuthentication and UseAuthorization so these middlewares see the
            // authenticated user.
            ConfigurePostAuthenticationMiddleware(appBuilder);
            ConfigureEndpoints(appBuilder);
            ConfigureMessaging();

            // Register factory method for health check controller.
            unityContainer.RegisterFactory<HealthCheckController>(
                nameof(HealthCheckController),
                a => new HealthCheckController(
                        a.Resolve<IHealthCheckProvider>(),
                        a.Resolve<IServiceClientFactory>(),
                        new HealthCheckControllerConfig
                        {
                            DatabasePrefixOverride = DatabasePrefixOverride,
                        }),
                null);

            // Runs last, after the named HealthCheckController factory has been registered, so
            // overrides can rely on that registration.
            PostConfiguration(appBuilder);
            logger.TraceEnd();
        }

        /// <summary>
        /// Gets assemblies that require controllers registered.
        /// </summary>
        /// <returns>List of assemblies that require controllers registered.</returns>
        protected virtual ICollection<Assembly> GetServiceAssemblies()
        {
            // GetType() returns the runtime type, so the first entry is the derived service's
            // assembly; ConfigureServicesWithUnity adds each entry as an MVC application part,
            // which is how controllers in these assemblies are discovered.
            return new List<Assembly>
            {
                GetType().Assembly,
                typeof(HealthCheckController).Assembly,
            };
        }

        /// <summary>
        /// Register database health checks.
        /// </summary>
        /// <param name="container">Resource Provider container.</param>
        protected virtual void RegisterTypes(IUnityContainer container)
        {
            // Resolves configuration once and reuses it for every connection string lookup in the
            // loop below.
            var configurationManager = container.Resolve<IConfigurationManager>();

            // Add health checks for the database dependencies.
            foreach (var databaseName in ConnectionStringsNamesToCheckHealth)
            {
                // Names with no configured connection string return null and are skipped without
                // error.
                var connectionString = configurationManager.ConnectionStrings[databaseName];

                if (connectionString is not null)
                {
                    // Each factory is registered under its database name so several IHealthCheck
                    // registrations can coexist; the foreach variable is fresh on each iteration,
                    // so each lambda keeps its own connection string.
                    container.RegisterFactory<IHealthCheck>(
                        databaseName,
                        c => new DatabaseHealthCheck(
                            connectionString,
                            DatabasePrefixOverride,
                            null,
                            null),
                        null);
                }
            }

            // Add health checks for the REST API dependencies.
            var restApiTypes = RestApiTypes;

            // RestApiTypes may be null, in which case no API health checks are registered.
            if (restApiTypes is not null)
            {
                foreach (var restApiType in restApiTypes)
                {
                    // Keyed by the type's full name; re-registering the same type name replaces
                    // the earlier Unity registration instead of adding a second one.
                    container.RegisterFactory<IHealthCheck>(
                        restApiType.FullName,
                        c => new ApiHealthCheck(
                            c.Resolve<IServiceClientFactory>(),
                            restApiType),
                        null);
                }
            }

            // One transport instance is registered under both IRestMessenger and
            // IMessageTransport, so both resolve to the same object; the IMessageTransport
            // registration is named by the transport's TransportName.
            var messageTransport = container.Resolve<RestMessageTransport>();
            container.RegisterInstance<IRestMessenger>(messageTransport);
            container.RegisterInstance<IMessageTransport>(messageTransport.TransportName, messageTransport);

            // Initialize messaging.
            var messenger = container.Resolve<Messenger>();
            // Initialized with ConfigSectionName before it is registered as IMessenger, so later
            // resolutions receive a ready messenger.
            messenger.Initialize(ConfigSectionName);

            // Register messaging.
            container.RegisterInstance<IMessenger>(messenger);
            container.RegisterType<ISigningCredentialStore, TokenSigningCredentialStore>();

            // Resolves the instance registered just above, so the registry receives the same
            // initialized messenger.
            IMessenger interServerMessenger = container.Resolve<IMessenger>();
            IMessengerRegistry registry = container.Resolve<IMessengerRegistry>();

            // Registers that messenger in the registry under ConfigSectionName.
            registry.RegisterMessengerByService(ConfigSectionName, interServerMessenger);
        }

        /// <summary>
        /// Loads audiences to the cache.
        /// </summary>
        /// <param name="authConfig">Authorization configuration section.</param>
        /// <param name="readOnlyApiClientProvider">Read-only API Client provider.</param>
        protected void LoadAudiences(OAuthConfigSection authConfig, IReadOnlyApiClientProvider readOnlyApiClientProvider)
        {
            // Both arguments are mandatory; a null throws ArgumentNullException before the cache
            // is touched.
            ArgumentNullException.ThrowIfNull(authConfig, nameof(authConfig));
            ArgumentNullException.ThrowIfNull(readOnlyApiClientProvider, nameof(readOnlyApiClientProvider));

            // Clearing first means that a call with no container, a null result or an empty result
            // leaves the cache empty rather than stale.
            _cachedAudiences.Clear();

            // Audiences are only loaded once RegisterTypes has run and the container is set;
            // .Result blocks the caller until the load completes, and a failure surfaces wrapped
            // in an AggregateException.
            if (Container is not null)
            {
                // Wait for audiences to be loaded.
                var clients = readOnlyApiClientProvider.GetAllAsync(true).Result;

                // A null or empty client list leaves the cache empty.
                if ((clients is not null) && clients.Any())
                {
                    _cachedAudiences.AddRange(clients);
                }
            }
        }

        /// <summary>
        /// Override this method to configure messaging for the derived service.
        /// </summary>
        protected virtual void ConfigureMessaging()
        {
        }

        /// <summary>
        /// Override this method to execute additional post-configuration tasks.
        /// </summary>
        /// <param name="appBuilder">Application builder.</param>
        protected virtual void PostConfiguration(IApplicationBuilder appBuilder)
        {
        }

        /// <inheritdoc/>
        public override void ConfigureServicesWithUnity(IServiceCollection services, IUnityContainer unityContainer)
        {
            // Lets ASP.NET Core ask the Unity container whether a type is a resolvable service,
            // delegating to the container registered in the service provider.
            if (UseDependencyResolver)
            {
                services.AddSingleton<IServiceProviderIsService>(provider => new UnityServiceProviderIsService(provider.GetRequiredService<IUnityContainer>()));
            }

            // The options delegate runs when MvcOptions are first built, not at this call, so
            // ResolveAll below picks up filters registered in Unity before that moment. Global
            // filters of the same scope and order run in the order they are added here.
            var mvcBuilder = services.AddControllersWithViews(
                options =>
                {
                    // The license filter receives a factory instead of an instance, so
                    // LicenseDetails is resolved from Unity each time the filter calls it rather
                    // than at startup.
                    options.Filters.Add(
                        new Filters.LicenseValidationFilter(
                            () =>
                            {
                                return unityContainer.Resolve<LicenseDetails>();
                            }));

                    options.Filters.Add(new FeatureToggleFilterAttribute());
                    options.Filters.Add(new ContractValidationFilter());
                    options.Filters.Add(new NoCacheFilter());

                    if (FeatureToggles.IsEnabled("AntiForgeryProtection"))
                    {
                        // Added only when antiforgery services are registered further down under
                        // the same toggle.
                        options.Filters.Add(new AuthAwareAutoValidateAntiforgeryTokenAttribute());
                    }

                    // add all registered filters
                    // Action Filters
                    foreach (var registeredActionFilter in
                        unityContainer.ResolveAll<IInjectableActionFilter>())
                    {
                        // Every IInjectableActionFilter registered in Unity becomes a global
                        // filter.
                        options.Filters.Add(registeredActionFilter);
                    }

                    // Authorization Filters
                    foreach (var registeredAuthorizationFilter in
                        unityContainer.ResolveAll<IInjectableAuthorizationFilter>())
                    {
                        // Every IInjectableAuthorizationFilter registered in Unity becomes a
                        // global filter.
                        options.Filters.Add(registeredAuthorizationFilter);
                    }

                    // Add custom model binders.
                    var binderProvider = new ModelBinderProvider();

                    // Lookup is by exact model type: a parameter declared as IEnumerable<string>
                    // or IEnumerable<int> uses CsvModelBinder, while one declared as List<int>
                    // falls through to the built-in binders.
                    binderProvider.AddModelBinder(typeof(IEnumerable<string>), new Dratavo.DorriRo.Framework.RestApi.ModelBinders.CsvModelBinder());
                    binderProvider.AddModelBinder(typeof(IEnumerable<int>), new Dratavo.DorriRo.Framework.RestApi.ModelBinders.CsvModelBinder());
                    // Dictionary.Add throws ArgumentException on a duplicate key, so
                    // GetCustomModelBinders must not return IEnumerable<string>, IEnumerable<int>
                    // or the same type twice.
                    binderProvider.AddModelBinder(GetCustomModelBinders());

                    // Inserting at index 0 makes this provider the first one consulted; for any
                    // other type it returns null and MVC moves on to the built-in providers.
                    options.ModelBinderProviders.Insert(0, binderProvider);

                    // Add custom serializers.
                    foreach (var outputFormatter in GetOutputFormatters())
                    {
                        // Appended after the built-in formatters, so they are tried after those
                        // during content negotiation.
                        options.OutputFormatters.Add(outputFormatter);
                    }
                });

            // Overridable; the default adds Newtonsoft.Json formatters.
            ConfigureJsonSerialization(mvcBuilder);

            foreach (var assembly in GetServiceAssemblies())
            {
                // Each assembly becomes an application part so MapControllers can find its
                // controllers.
                mvcBuilder.AddApplicationPart(assembly);
            }

            services.Configure<ApiBehaviorOptions>(
                o =>
                {
                    // Replaces the automatic 400 response that MVC produces for invalid model
                    // state on API controllers: the model state is logged at warning level, while
                    // the client only receives a generic ProblemDetails without per-field errors.
                    o.InvalidModelStateResponseFactory = context =>
                     {
                         // This local logger, category "ModelState", hides the static log4net
                         // field within the lambda.
                         var logger = context.HttpContext.RequestServices
                             .GetRequiredService<ILoggerFactory>()
                             .CreateLogger("ModelState");

                         _logModelBindingFailed(
                             logger,
                             context.ModelState,
                             null);

                         return new BadRequestObjectResult(
                             new ProblemDetails
                             {
                                 Status = 400,
                                 Title = "Invalid request.",
                                 Detail = "The request payload is malformed or contains invalid values.",
                                 Type = "https://httpstatuses.com/400",
                                 Instance = context.HttpContext.Request.Path
                             })
                         {
                             // Sets the response content type to application/problem+json for this
                             // result.
                             ContentTypes =
                             {
                                "application/problem+json"
                             }
                         };
                     };
                });

            ReadOnlyApiClientProvider = unityContainer.Resolve<IReadOnlyApiClientProvider>();
            // The OAuth section is passed to ConfigureOAuth, which reads the refresh token expiry
            // from it.
            var config = unityContainer.Resolve<OAuthConfigSection>();

            ConfigureOAuth(services, config, unityContainer);

            services.AddAuthorization(options =>
            {
                // Endpoints using the plain authorize attribute try both the XSAuth and
                // IdentityServerJwtBearer schemes and require an authenticated user from either
                // one.
                options.DefaultPolicy =
                    new AuthorizationPolicyBuilder("XSAuth",
                        "IdentityServerJwtBearer")
                    .RequireAuthenticatedUser()
                    .Build();

                // Extends the default schemes with AssumeRole for endpoints that name this policy.
                options.AddPolicy("DefaultOrAssumeRcRole", policy =>
                {
                    policy.AuthenticationSchemes.Add("IdentityServerJwtBearer");
                    policy.AuthenticationSchemes.Add("XSAuth");
                    policy.AuthenticationSchemes.Add("AssumeRole");
                    policy.RequireAuthenticatedUser();
                });

                options.AddPolicy("McpPolicy", policy =>
                {
                    // The policy lists no schemes of its own, so it uses the default
                    // authentication result. It needs a "scope" claim whose whole value equals
                    // "mcp_scope"; a single claim holding "openid mcp_scope" does not match.
                    policy.RequireClaim("scope", "mcp_scope");
                });
            });

            if (FeatureToggles.IsEnabled("AntiForgeryProtection"))
            {
                // Antiforgery tokens are expected in the X-Xsrf-Token request header; the cookie
                // is HttpOnly, sent only over HTTPS and scoped to the whole site with SameSite
                // Lax.
                services.AddAntiforgery(options =>
                {
                    options.Cookie.Path = "/";
                    options.HeaderName = "X-Xsrf-Token";
                    options.Cookie.HttpOnly = true;
                    options.Cookie.SecurePolicy = CookieSecurePolicy.Always;
                    options.Cookie.SameSite = Microsoft.AspNetCore.Http.SameSiteMode.Lax;
                    options.Cookie.IsEssential = true;
                });

                var configurationManager = unityContainer.Resolve<IConfigurationManager>();
                // The account database connection string is handed to the data protection setup
                // together with the container's memory cache.
                var connectionString = configurationManager.GetConnectionString(
                    "AccountDatabaseConnection");

                services.AddDorriRoDataProtection(
                    unityContainer.Resolve<IMemoryCache>(),
                    connectionString);
            }

            // Registers the CORS services that UseCors in Configuration requires.
            services.AddCors();
        }

        /// <summary>
        /// Configures JSON serialization.
        /// </summary>
        /// <param name="mvcBuilder">MVC builder.</param>
        protected virtual void ConfigureJsonSerialization(IMvcBuilder mvcBuilder)
        {
            // Overrides can swap the JSON formatter setup; the formatters registered by default
            // come from Newtonsoft.Json.
            mvcBuilder.AddNewtonsoftJson();
        }

        /// <summary>
        /// Gets the application-specific collection of custom model binders.
        /// </summary>
        /// <returns>The application-specific collection of custom binders.</returns>
        protected virtual IEnumerable<KeyValuePair<Type, IModelBinder>> GetCustomModelBinders()
        {
            // Default is empty; any pairs returned are added to the same dictionary as the CSV
            // binders.
            return Enumerable.Empty<KeyValuePair<Type, IModelBinder>>();
        }

        /// <summary>
        /// Gets the application-specific collection of custom output formatters.
        /// </summary>
        /// <returns> The application-specific collection of custom output formatters.</returns>
        protected virtual IEnumerable<IOutputFormatter> GetOutputFormatters()
        {
            return Enumerable.Empty<IOutputFormatter>();
        }

        /// <summary>
        /// Override to configure OAuth.
        /// </summary>
        /// <param name="services">Service catalog.</param>
        /// <param name="authConfig">Authorization configuration section.</param>
        /// <param name="unityContainer">Unity container.</param>
        protected virtual void ConfigureOAuth(
            IServiceCollection services,
            OAuthConfigSection authConfig,
            IUnityContainer unityContainer)
        {
            // Named options for the IdentityServerJwtBearer scheme; the callback runs lazily the
            // first time these options are built and receives the audience dictionary and signing
            // credential store from the service provider.
            services
                .AddOptions<JwtBearerOptions>("IdentityServerJwtBearer")
                .Configure<IAudienceDictionary, ISigningCredentialStore>(
                    (jwtBearerOptions, audienceDictionary, signingCredentialsStore) =>
                    {
                        // Throws if the dictionary has no "DefaultApiClient" entry, which makes
                        // options creation fail.
                        var idpAudience = audienceDictionary["DefaultApiClient"];
                        // Blocks until the credentials are loaded; GetAwaiter().GetResult rethrows
                        // the original exception without an AggregateException wrapper.
                        var signingCredentials = signingCredentialsStore.GetSigningCredentialsAsync().GetAwaiter().GetResult();

                        // ClockSkew of zero removes the grace period: a token stops being valid at
                        // the exact moment it expires.
                        jwtBearerOptions.TokenValidationParameters = new TokenValidationParameters
                        {
                            ValidAudience = idpAudience.ClientId,
                            ValidIssuer = idpAudience.Issuer,
                            IssuerSigningKey = signingCredentials.Key,
                            ValidateLifetime = true,
                            ClockSkew = TimeSpan.Zero,
                        };

                        // With these two set, the audience is neither required nor compared;
                        // issuer, signing key and lifetime are still checked.
                        jwtBearerOptions.TokenValidationParameters.RequireAudience = false;
                        jwtBearerOptions.TokenValidationParameters.ValidateAudience = false;
                    });

            // Registers the remaining authentication schemes, passing the encryption manager and
            // the configured refresh token lifetime in seconds.
            services.AddDorriRoAuthenticationSchemes(
                 unityContainer.Resolve<IEncryptionManager>(),
                 authConfig.ValraNixProvider.RefreshTokenExpireTimeInSeconds);

            services.AddCors();
            services.AddMemoryCache();
            // Endpoint rules are keyed as "VERB:path"; blocked requests do not count toward the
            // limit, rejected calls receive status 429, and the client IP is read from the
            // X-Real-IP header.
            services.Configure<IpRateLimitOptions>(options =>
            {
                options.EnableEndpointRateLimiting = true;
                options.StackBlockedRequests = false;
                options.HttpStatusCode = 429;
                options.RealIpHeader = "X-Real-IP";
                options.ClientIdHeader = "X-ClientId";

                options.GeneralRules = new List<RateLimitRule>
                {
                    new RateLimitRule
                    {
                        // Example: a fourth POST to /profiles from the same client within one
                        // 10-second period is answered with 429.
                        Endpoint = "POST:/profiles",
                        Period = "10s",
                        Limit = 3
                    },
                    new RateLimitRule
                    {
                        Endpoint = "POST:/snapshots/",
                        Period = "5s",
                        Limit = 1
                    },
                    new RateLimitRule
                    {
                        Endpoint = "GET:/externalrc",
                        Period = "60s",
                        Limit = 5
                    },
                    new RateLimitRule
                    {
                        Endpoint = "POST:/api/workbench/launch",
                        Period = "10s",
                        Limit = 5
                    },
                    new RateLimitRule
                    {
                        Endpoint = "GET:/api/workbench/launch",
                        Period = "10s",
                        Limit = 20
                    },
                    new RateLimitRule
                    {
                        Endpoint = "GET:/api/workbench/*/activities",
                        Period = "10s",
                        Limit = 20
                    },
                    new RateLimitRule
                    {
                        Endpoint = "POST:/api/workbench/*/activities",
                        Period = "10s",
                        Limit = 5
                    },
                    new RateLimitRule
                    {
                        Endpoint = "DELETE:/api/workbench/*/activities",
                        Period = "10s",
                        Limit = 5
                    },
                    new RateLimitRule
                    {
                        Endpoint = "POST:/api/workbench/*/sync",
                        Period = "10s",
                        Limit = 5
                    },
                    new RateLimitRule
                    {
                        Endpoint = "GET:/api/workbench/*",
                        Period = "10s",
                        Limit = 60
                    },
                    new RateLimitRule
                    {
                        Endpoint = "GET:/api/workbench/*/devices",
                        Period = "10s",
                        Limit = 20
                    },
                    new RateLimitRule
                    {
                        Endpoint = "POST:/api/workbench/*/devices",
                        Period = "10s",
                        Limit = 5
                    },
                    new RateLimitRule
                    {
                        Endpoint = "DELETE:/api/workbench/*/devices",
                        Period = "10s",
                        Limit = 5
                    },
                    new RateLimitRule
                    {
                        Endpoint = "GET:/api/workbench/*/activity/*/attachment/download",
                        Period = "10s",
                        Limit = 5
                    }
                };
            });
            // Counters and policies live in process memory, so every host instance counts its own
            // requests and a restart resets them.
            services.AddSingleton<IIpPolicyStore, MemoryCacheIpPolicyStore>();
            services.AddSingleton<IRateLimitCounterStore, MemoryCacheRateLimitCounterStore>();
            services.AddSingleton<IRateLimitConfiguration, RateLimitConfiguration>();
            services.AddSingleton<IProcessingStrategy, AsyncKeyLockProcessingStrategy>();
            services.AddInMemoryRateLimiting();
        }

        /// <summary>
        /// Configure middleware.
        /// </summary>
        /// <param name="appBuilder">Application builder.</param>
        protected virtual void ConfigureMiddleware(IApplicationBuilder appBuilder)
        {
            logger.TraceBegin();
            appBuilder.UseMiddleware<CultureMiddleware>();
            appBuilder.UseResponseCompression();
            // Each header middleware sets its header before calling next(), so the header is in
            // place before any later component starts writing the response.
            appBuilder.Use(async (context, next) =>
            {
                // This is set to empty so that the webservers (Kestrel etc) dont send the servers name as a header
                context.Response.Headers.AddUnique(HeaderNames.Server, String.Empty);
                await next();
            });

            appBuilder.UseMiddleware<SwaggerCookieMiddleware>();

            appBuilder.Use(async (context, next) =>
            {
                // Allows this service's pages to be framed only by same-origin pages.
                context.Response.Headers.AddUnique(HeaderNames.XFrameOptions, "SAMEORIGIN");
                await next();
            });

            appBuilder.Use(async (context, next) =>
            {
                context.Response.Headers.AddUnique(
                    "Strict-Transport-Security",
                    "max-age=31536000; includeSubdomains");

                await next();
            });

            appBuilder.Use(async (context, next) =>
            {
                context.Response.Headers.AddUnique(
                        "X-Content-Type-Options",
                        "nosniff");

                await next();
            });

            // BuildPermissionsPolicy runs on every request, producing the same string each time.
            appBuilder.Use(async (context, next) =>
            {
                context.Response.Headers.AddUnique(
                    "Permissions-Policy",
                    BuildPermissionsPolicy());

                await next();
            });

            // Request id runs before request logging, so the logging middleware comes after it in
            // the pipeline.
            appBuilder.UseMiddleware<RequestIdMiddleware>();
            appBuilder.UseMiddleware<RequestLogMiddleware>();

            appBuilder.UseMiddleware<ReferrerPolicyHeaderMiddleware>();
            appBuilder.UseMiddleware<ContentSecurityPolicyMiddleware>();

            appBuilder.UseCorsMiddleware();

            if (FeatureToggles.IsEnabled("Swagger"))
            {
                appBuilder.UseMiddleware<SwaggerResponseMiddleware>();
            }

            // Reads the "services" section through System.Configuration and selects this service's
            // entry by ConfigSectionName; a missing entry leaves serviceConfig null and skips the
            // block.
            var serviceConfig = ((ServiceConfigCollection)System.Configuration.ConfigurationManager.GetSection("services"))
                         .GetConfig(ConfigSectionName);

            if (serviceConfig?.UnderLoad is not null)
            {
                // Added only if at least one delay is non-zero; for example, Min 0 and Max 3 adds
                // the middleware, while 0 and 0 does not.
                if (serviceConfig.UnderLoad.MinDelayInSeconds != 0 || serviceConfig.UnderLoad.MaxDelayInSeconds != 0)
                {
                    // Configure middleware to simulate Under Load scenario
                    appBuilder.UseMiddleware<UnderLoadMiddleware>(serviceConfig.UnderLoad);
                }
            }
            logger.TraceEnd();
        }

        /// <summary>
        /// Configure middleware that should come after the authentication.
        /// </summary>
        /// <param name="appBuilder">Application builder.</param>
        protected virtual void ConfigurePostAuthenticationMiddleware(IApplicationBuilder appBuilder)
        {
            // These run in registration order: default scheme handling, then session validation,
            // then group handling.
            appBuilder.UseMiddleware<DefaultAuthenticationSchemeMiddleware>();
            appBuilder.UseMiddleware<SessionValidationMiddleware>();
            appBuilder.UseMiddleware<GroupMiddleware>();
        }

        /// <summary>
        /// Configure endpoints for HTTP requests (namely, mapping controllers).
        /// </summary>
        /// <param name="appBuilder">Application builder.</param>
        protected virtual void ConfigureEndpoints(IApplicationBuilder appBuilder)
        {
            // Maps attribute-routed controllers from every registered application part, including
            // those from GetServiceAssemblies.
            appBuilder.UseEndpoints(
                endpoints =>
                {
                    endpoints.MapControllers();
                });
        }

        /// <summary>
        /// LoggerMessage.Define builds the logging delegate once; the model state is inserted into
        /// the {ModelState} placeholder when the message is formatted.
        /// </summary>
        private static readonly Action<ILogger, ModelStateDictionary, Exception?> _logModelBindingFailed =
        LoggerMessage.Define<ModelStateDictionary>(
            LogLevel.Warning,
            new EventId(1001, nameof(_logModelBindingFailed)),
            "Model binding failed: {ModelState}");

        /// <summary>
        /// Holds one binder per exact model type; ConfigureServicesWithUnity fills it and inserts
        /// it at the front of the provider list.
        /// </summary>
        private class ModelBinderProvider : IModelBinderProvider
        {
            private readonly Dictionary<Type, IModelBinder> _modelBinderDictionary =
                new Dictionary<Type, IModelBinder>();

            public IModelBinder GetBinder(ModelBinderProviderContext context)
            {
                // Matching is exact: base types, derived types and interfaces of the requested
                // type are not considered.
                if (_modelBinderDictionary.TryGetValue(
                    context.Metadata.ModelType, out IModelBinder binder))
                {
                    return binder;
                }

                // Returning null tells MVC to ask the next binder provider.
                return null;
            }

            public void AddModelBinder(Type type, IModelBinder binder)
            {
                // Throws ArgumentException if a binder for this type is already present.
                _modelBinderDictionary.Add(type, binder);
            }

            public void AddModelBinder(IEnumerable<KeyValuePair<Type, IModelBinder>> binders)
            {
                foreach (var binder in binders)
                {
                    // Same duplicate rule as above; an exception part way through leaves the pairs
                    // added before it in place.
                    _modelBinderDictionary.Add(binder.Key, binder.Value);
                }
            }
        }


        /// <summary>
        /// Builds a Permissions-Policy header value: "()" disables a feature for every origin and
        /// "(self)" allows it only for the same origin. Entries are joined by ", " and the last one
        /// has no trailing separator.
        /// </summary>
        private static string BuildPermissionsPolicy()
        {
            var sb = new StringBuilder();

            sb.Append("geolocation=(), ");
            sb.Append("midi=(), ");
            sb.Append("ch-ect=(), ");
            sb.Append("usb=(), ");
            sb.Append("magnetometer=(), ");
            sb.Append("picture-in-picture=(self), ");
            sb.Append("publickey-credentials-get=(), ");
            sb.Append("accelerometer=(), ");
            sb.Append("document-domain=(), ");
            sb.Append("serial=(), ");
            sb.Append("encrypted-media=(), ");
            sb.Append("ch-downlink=(), ");
            sb.Append("ch-ua-arch=(), ");
            sb.Append("ch-prefers-color-scheme=(), ");
            sb.Append("ch-width=(), ");
            sb.Append("ch-ua-platform-version=(), ");
            sb.Append("ch-ua-model=(), ");
            sb.Append("xr-spatial-tracking=(), ");
            sb.Append("ch-lang=(self), ");
            sb.Append("clipboard-read=(self), ");
            sb.Append("camera=(self), ");
            sb.Append("ch-viewport-width=(), ");
            sb.Append("payment=(), ");
            sb.Append("ch-rtt=(), ");
            sb.Append("ch-ua-full-version=(), ");
            sb.Append("fullscreen=(self), ");
            sb.Append("autoplay=(), ");
            sb.Append("cross-origin-isolated=(), ");
            sb.Append("ch-dpr=(), ");
            sb.Append("hid=(), ");
            sb.Append("ch-ua-platform=(), ");
            sb.Append("screen-wake-lock=(), ");
            sb.Append("gyroscope=(), ");
            sb.Append("ch-ua-mobile=(), ");
            sb.Append("ch-device-memory=(), ");
            sb.Append("ch-ua=(), ");
            sb.Append("microphone=(self)");

            return sb.ToString();
        }
    }
}

/*
 * Assembles the web services for one process and hands them to a `Host`. The constructor reads
 * feature toggles and configuration to build an ordered list of `StartupBase` instances. It passes
 * that list, a separate system-management startup and a factory delegate to `Host`. When the
 * delegate is invoked, it builds and starts a generic host with Unity, configuration sources, gzip
 * compression, logging, and either Kestrel or HTTP.sys bound to the supplied endpoints.
 * `StartServices` calls into the `Host` created by the constructor, and `Dispose` releases that
 * `Host` once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using log4net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.ResponseCompression;
using Microsoft.AspNetCore.Server.HttpSys;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.ExternalIncident.RestApi;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Core.Configuration;
using Dratavo.DorriRo.Framework.Security.Models;
using DorriRoConfigManager = Dratavo.DorriRo.Framework.Core.Configuration.ConfigurationManager;
using Dratavo.DorriRo.Framework.SelfHost;
using Host = Dratavo.DorriRo.Framework.SelfHost.Host;
using IHost = Microsoft.Extensions.Hosting.IHost;
using StartupBase = Dratavo.DorriRo.Framework.SelfHost.StartupBase;
using Dratavo.DorriRo.LiveSupport.Host.Common;
using Dratavo.DorriRo.LiveSupport.Integration.Common;
using Dratavo.DorriRo.LiveSupport.Integration.Xds;
using Dratavo.DorriRo.LocationService.Framework.Core.Configuration;
using Dratavo.DorriRo.Service.Account.RestApi;
using Dratavo.DorriRo.Service.CameraStreaming;
using Dratavo.DorriRo.Service.Device.RestApi;
using Dratavo.DorriRo.Service.Email.RestApi;
using Dratavo.DorriRo.Service.Group.RestApi;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api;
using Dratavo.DorriRo.Service.LocationManager.Api;
using Dratavo.DorriRo.Service.Mock.RestApi;
using Dratavo.DorriRo.Service.ModelContextProtocol.RestApi;
using Dratavo.DorriRo.Service.Notification.RestApi;
using Dratavo.DorriRo.Service.RemoteControl.RestApi;
using Dratavo.DorriRo.Service.Reports.RestApi;
using Dratavo.DorriRo.Service.Search.RestApi;
using Dratavo.DorriRo.Service.SignalR.RestApi;
using Dratavo.DorriRo.Service.SystemManagement.RestApi;
using Dratavo.DorriRo.Service.Ticket.RestApi;
using Dratavo.DorriRo.Service.UserInfo.RestApi;
using Dratavo.DorriRo.Service.Workflow.RestApi;
using Dratavo.DorriRo.Site.Portals;
using Unity.Microsoft.DependencyInjection;

namespace Dratavo.DorriRo.Hosting.Startup
{
    /// <summary>
    /// Owns a single `Host` for its lifetime and follows the dispose pattern with a finalizer, so
    /// the `Host` is released on explicit disposal but not from the finalizer.
    /// </summary>
    public class HostBundle : IDisposable
    {
        /// <summary>
        /// Static logger named after the `Host` type, shared by the static `LogVersionInfo` and by
        /// instance disposal.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(typeof(Host));
        /// <summary>
        /// Set at the end of `Dispose(bool)` so that a second call returns at once without touching
        /// `Host` again.
        /// </summary>
        private bool _disposed;
        
        public HostBundle()
        {
            // Set the read-only mode for `ValraNix`
            FeatureToggles.IsReadonlyModeEnabled = true;
            // Created unconditionally and passed to `Host` on its own argument rather than inside
            // the `services` list.
            var systemManagement = new Dratavo.DorriRo.Service.SystemManagement.RestApi.Startup();

            // The two portal and search startups below are always present; every later entry
            // depends on a toggle or on chat configuration.
            List<StartupBase> services = new List<StartupBase>
            {
                new Dratavo.DorriRo.Site.Portals.Startup
                {
                    // This first portal instance gets only a `Config` section and, unlike the
                    // documentation and self-service portals, no `CustomConfigSectionName`.
                    Config = DorriRoConfigManager.Default.GetSection<ServiceConfigSection>("saFileServer")
                },
                new Dratavo.DorriRo.Service.Search.RestApi.Startup()
            };

            // Gated by `ChatIntegrationConfig` rather than by `FeatureToggles`.
            if (ChatIntegrationConfig.IsEnabled)
            {
                services.Add(new Dratavo.DorriRo.LiveSupport.Integration.Xds.Startup());
            }

            // Most services need both the shared `EnableAspNetCore` toggle and their own toggle.
            // Because `&&` short-circuits, the service toggle is not read when `EnableAspNetCore`
            // is off.
            if (FeatureToggles.IsEnabled("EnableAspNetCore") && FeatureToggles.IsEnabled("EnableAspNetCore_LocationManager"))
            {
                services.Add(new Dratavo.DorriRo.Service.LocationManager.Api.Startup());
            }
            
            services.Add(new Dratavo.DorriRo.Service.Reports.RestApi.Startup());
            
            // A second `Site.Portals.Startup` instance, distinguished from the file-server one by
            // its own section name.
            if (FeatureToggles.IsEnabled("ApiDocumentationHosting"))
            {
                services.Add(new Dratavo.DorriRo.Site.Portals.Startup()
                {
                    Config = DorriRoConfigManager.Default.GetSection<ServiceConfigSection>("saApiDocumentationServer"),
                    CustomConfigSectionName = "saApiDocumentationServer"
                });   
            }

            if (FeatureToggles.IsEnabled("SelfServiceHosting"))
            {
                services.Add(new Dratavo.DorriRo.Site.Portals.Startup()
                {
                    Config = DorriRoConfigManager.Default.GetSection<ServiceConfigSection>("saSSPServer"),
                    CustomConfigSectionName = "saSSPServer"
                });   
            }

            // `Insert(0)` puts the group service first, ahead of entries added earlier. For
            // example, with only group and chat enabled, the order becomes group, portals, search,
            // chat integration, reports.
            if (FeatureToggles.IsEnabled("EnableAspNetCore") && FeatureToggles.IsEnabled("EnableAspNetCore_GroupService"))
            {
                services.Insert(0, new Dratavo.DorriRo.Service.Group.RestApi.Startup());
            }
            
            if (FeatureToggles.IsEnabled("EnableAspNetCore") && FeatureToggles.IsEnabled("EnableAspNetCore_AccountService"))
            {
                services.Add(new Dratavo.DorriRo.Service.Account.RestApi.Startup());
            }

            if (FeatureToggles.IsEnabled("EnableAspNetCore") && FeatureToggles.IsEnabled("EnableAspNetCore_RemoteControlService"))
            {
                services.Add(new Dratavo.DorriRo.Service.RemoteControl.RestApi.Startup());
            }

            if (FeatureToggles.IsEnabled("EnableAspNetCore") && FeatureToggles.IsEnabled("EnableAspNetCore_UserInfoService"))
            {
                services.Add(new Dratavo.DorriRo.Service.UserInfo.RestApi.Startup());
            }

            // Needs a third toggle, `Insight`, on top of the two used by the other services.
            if (FeatureToggles.IsEnabled("EnableAspNetCore") && FeatureToggles.IsEnabled("EnableAspNetCore_InsightService") && FeatureToggles.IsEnabled("Insight"))
            {
                services.Add(new Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Startup());
            }

            if (FeatureToggles.IsEnabled("EnableAspNetCore") && FeatureToggles.IsEnabled("EnableAspNetCore_TicketService"))
            {
                services.Add(new Dratavo.DorriRo.Service.Ticket.RestApi.Startup());
            }

            if (FeatureToggles.IsEnabled("EnableAspNetCore") && FeatureToggles.IsEnabled("EnableAspNetCore_SignalRService"))
            {
                services.Add(new Dratavo.DorriRo.Service.SignalR.RestApi.Startup());
            }

            if(FeatureToggles.IsEnabled("EnableAspNetCore") && FeatureToggles.IsEnabled("EnableAspNetCore_EmailService"))
            {
                services.Add(new Dratavo.DorriRo.Service.Email.RestApi.Startup());
            }

            if (FeatureToggles.IsEnabled("EnableAspNetCore") && FeatureToggles.IsEnabled("EnableAspNetCore_DeviceService"))
            {
                services.Add(new Dratavo.DorriRo.Service.Device.RestApi.Startup());
            }

            if (FeatureToggles.IsEnabled("EnableAspNetCore") && FeatureToggles.IsEnabled("EnableAspNetCore_Workflow"))
            {
                services.Add(new Dratavo.DorriRo.Service.Workflow.RestApi.Startup());
            }

            if (FeatureToggles.IsEnabled("EnableAspNetCore") && FeatureToggles.IsEnabled("EnableAspNetCore_MockService"))
            {
                services.Add(new Dratavo.DorriRo.Service.Mock.RestApi.Startup());
            }
            
            // Needs only its own toggle, not `EnableAspNetCore`; the model context protocol
            // service below works the same way.
            if (FeatureToggles.IsEnabled("EnableExternalIncident"))
            {
                services.Add(new Dratavo.DorriRo.ExternalIncident.RestApi.Startup());
            }

            if (FeatureToggles.IsEnabled("EnableAspNetCore") && FeatureToggles.IsEnabled("EnableAspNetCore_NotificationService"))
            {
                services.Add(new Dratavo.DorriRo.Service.Notification.RestApi.Startup());
            }

            if (FeatureToggles.IsEnabled("EnableAspNetCore") && FeatureToggles.IsEnabled("CameraStreaming"))
            {
                services.Add(new Dratavo.DorriRo.Service.CameraStreaming.Startup());
            }

            if (FeatureToggles.IsEnabled("EnableModelContextProtocol"))
            {
                services.Add(new Dratavo.DorriRo.Service.ModelContextProtocol.RestApi.Startup());
            }

            // `Host` receives the configuration manager, the system-management startup, the
            // ordered list and a factory. The factory's arguments are endpoints, a container, an
            // app-pipeline callback and a service-registration callback, and it returns a started
            // `IHost`.
            Host = new Host(DorriRoConfigManager.Default, systemManagement, services, (endpoints, container, configure, configureServices) =>
            {
                IHostBuilder host = Microsoft.Extensions.Hosting.Host.CreateDefaultBuilder();
                // When no container is supplied, the default service provider from
                // `CreateDefaultBuilder` stays in use.
                if (container != null)
                {
                    host.UseUnityServiceProvider(container);
                }

                // Host configuration comes from `DorriRoConfigAdapter`; app configuration is
                // extended in two `ConfigureAppConfiguration` steps, the second of which runs
                // after the web host setup.
                host.ConfigureHostConfiguration(builder => builder.Add(new DorriRoConfigAdapter()))
                    .ConfigureAppConfiguration((_, builder) =>
                    {
                        builder.AddMellerexConfigurations();
                    })
                    .ConfigureWebHostDefaults(webBuilder =>
                    {
                        // Response compression is registered before the supplied
                        // `configureServices` callback runs, so the service startups' own
                        // registrations follow it.
                        webBuilder.ConfigureServices((_, services) =>
                        {
                            services.AddResponseCompression(options =>
                            {
                                // Compression also applies to HTTPS responses, with gzip as the
                                // provider added here.
                                options.EnableForHttps = true;
                                options.Providers.Add<GzipCompressionProvider>();
                            });
                            configureServices(services);
                        });
                        // Kestrel cannot take path-qualified URLs the way HTTP.sys prefixes can,
                        // so each endpoint is split into a bind URL and a path base.
                        if (FeatureToggles.IsEnabled("UseKestrelServer"))
                        {
                            var urls = new List<string>();
                            var pathBases = new List<string>();
                            foreach (var endpoint in endpoints)
                            {
                                var endpointBase = endpoint.LastIndexOf(':');
                                endpointBase = endpoint.IndexOf('/', endpointBase + 1);
                                urls.Add(endpoint.Substring(0, endpointBase));
                                pathBases.Add(endpoint.Substring(endpointBase));
                            }
                            // `Distinct` binds each host and port once when several endpoints
                            // share them under different paths.
                            webBuilder.UseUrls(urls.Distinct().ToArray());
                            webBuilder.Configure(app =>
                            {
                                // Each distinct path base is added as middleware in list order,
                                // ahead of the pipeline from `configure`.
                                foreach (var pathBase in pathBases.Distinct())
                                {
                                    app.UsePathBase(pathBase);
                                }
                                configure(app);
                            });
                        }
                        else
                        {
                            // HTTP.sys takes each full endpoint, path included, as a URL prefix,
                            // so no splitting is needed.
                            webBuilder.UseHttpSys(options =>
                            {
                                // Synchronous request and response IO is not allowed on this
                                // server.
                                options.AllowSynchronousIO = false;
                                foreach (var endpoint in endpoints)
                                {
                                    options.UrlPrefixes.Add(endpoint);
                                }
                            }).Configure(configure);
                        }
                    })
                    .ConfigureAppConfiguration((_, builder) =>
                    {
                        // Sources added later take precedence, so this sets the default log level
                        // to `Trace` over earlier sources. The next step then replaces all logging
                        // providers with log4net, using the file named by the `LogConfigFile` app
                        // setting.
                        builder.AddInMemoryCollection(new[] { new KeyValuePair<string, string>("Logging:LogLevel:Default", "Trace") });
                    })
                    .ConfigureLogging((_, logger) => logger.ClearProviders().AddLog4Net(System.Configuration.ConfigurationManager.AppSettings["LogConfigFile"]));

                // Building and then blocking on `StartAsync` means the factory returns a host that
                // is already listening.
                IHost hostBuilder = host.Build();
                hostBuilder.StartAsync().GetAwaiter().GetResult();

                return hostBuilder;
            });
        }
        
        /// <summary>
        /// Passes `false`, so the finalizer only sets `_disposed` and leaves `Host` alone.
        /// </summary>
        ~HostBundle()
        {
            Dispose(false);
        }

        /// <summary>
        /// Assigned once in the constructor; there is no setter.
        /// </summary>
        private Host Host { get; }
        
        /// <summary>
        /// Static, so it can run without a `HostBundle`; it writes nothing unless Info logging is
        /// enabled.
        /// </summary>
        public static void LogVersionInfo()
        {
            if (_logger.IsInfoEnabled)
            {
                // Reads the file version of the assembly containing this code, which may differ
                // from the entry assembly used below.
                _logger.InfoFormat("ValraNix Version: {0}", FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion);
                // Looks for an `AssemblyInformationalVersionAttribute` on the entry assembly by
                // exact attribute type and skips the second line when there is none.
                var productVersionAttribute = Assembly.GetEntryAssembly().CustomAttributes.FirstOrDefault(attr => attr.AttributeType == typeof(AssemblyInformationalVersionAttribute));
                if(productVersionAttribute != null)
                {
                    // Joins all of the attribute's constructor arguments with commas.
                    _logger.InfoFormat("Product Information: {0}", String.Join(",", productVersionAttribute.ConstructorArguments));
                }
            }
        }

        #region Disposal

        [ExcludeFromCodeCoverage]
        public void Dispose()
        {
            Dispose(true);
            // After explicit disposal the finalizer is unnecessary, so it is suppressed.
            GC.SuppressFinalize(this);
        }
        
        public void StartServices()
        {
            // Passes `ContainerBootstrapper.RegisterTypes` as a method group for `Host` to use
            // when registering types.
            Host.StartServices(ContainerBootstrapper.RegisterTypes);
        }

        /// <summary>
        /// `disposing` is `true` from `Dispose()` and `false` from the finalizer; only the `true`
        /// path touches `Host`.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                // The null check guards the disposal of `Host` and its log message.
                if (Host != null)
                {
                    Host.Dispose();
                    _logger.Info("DISPOSED OF WEB SERVICES!");
                }
            }
            // Set on both paths, so any later call returns early.
            _disposed = true;
        }
        
        #endregion
    }
}

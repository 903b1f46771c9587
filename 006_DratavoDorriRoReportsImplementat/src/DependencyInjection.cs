/*
 * Registers the reports services in a Unity container: the HTTP context accessor, identity and
 * principal factories that read the current request, and the report services, with their
 * constructor arguments named explicitly. The services that read the data warehouse take their
 * connection argument from the registration named InsightDwDatabaseConnection, so that
 * registration must resolve for AddReports' services to be built.
 */
using System.Security.Claims;
using System.Security.Principal;
using Microsoft.AspNetCore.Http;
using Dratavo.DorriRo.Reports.Implementation.Utils;
using Dratavo.DorriRo.Reports.Utils;
using Dratavo.DorriRo.Framework.Security.UserAccessControl;
using Dratavo.DorriRo.Service.Account.RestApi.Authorization;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services;
using Unity;
using Unity.Injection;

namespace Dratavo.DorriRo.Reports.Implementation
{
    public static class DependencyInjection
    {
        public static void AddReports(this IUnityContainer container)
        {
            container.RegisterSingleton<IHttpContextAccessor, HttpContextAccessor>();

            // Both factories read the current request's user when resolved; with no HttpContext,
            // such as outside a request, they yield an empty identity or principal instead of
            // null.
            container.RegisterFactory<IIdentity>(c => c.Resolve<IHttpContextAccessor>().HttpContext?.User?.Identity
                                                      ?? new ClaimsIdentity());

            container.RegisterFactory<ClaimsPrincipal>(c => c.Resolve<IHttpContextAccessor>().HttpContext?.User
                                           ?? new ClaimsPrincipal());

            // ReportsUtils is built with the concrete AccessControlService resolved from the
            // container.
            container.RegisterSingleton<IReportsUtils, ReportsUtils>(
                new InjectionConstructor(new ResolvedParameter<AccessControlService>()));

            // RegisterType without a lifetime manager gives a new instance on each resolve, unlike
            // the singletons around it.
            container.RegisterType<IConfigService, ConfigService>();
            container.RegisterType<IWebView2Service, WebView2Service>();
            container.RegisterType<ITimeZoneService, TimeZoneService>();

            container.RegisterSingleton<IReportsCustomDataProvider, ReportsCustomDataProvider>(
                new InjectionConstructor(new ResolvedParameter("InsightDwDatabaseConnection")));

            container.RegisterSingleton<IReportsScheduleService, ReportsScheduleService>(
                new InjectionConstructor(
                    new ResolvedParameter("InsightDwDatabaseConnection"),
                    new ResolvedParameter<IReportsUtils>()));

            // The InjectionConstructor selects the constructor taking these three arguments, in
            // this order.
            container.RegisterSingleton<IReportsService, ReportsService>(
                new InjectionConstructor(
                    new ResolvedParameter("InsightDwDatabaseConnection"),
                    new ResolvedParameter<IConfigService>(),
                    new ResolvedParameter<IReportsUtils>()));
        }
    }
}

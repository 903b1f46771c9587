/*
 * Runs the REST health check of one configured service and turns its result tree into exceptions.
 * The constructor resolves the service's REST API config through the name map. RunTest queries
 * every health-check type except the external and Windows service types, walks the unhealthy parts
 * of the result, and throws one AggregateException holding all collected errors. An optional flag
 * adds a warning when the service's base address is not the local machine.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Utility.Admin.Framework.Config;
using Dratavo.DorriRo.Utility.Admin.Framework.Properties;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Tests
{
	public class HealthCheckSystemServiceTest : BaseTest
	{
		private bool _serviceCheckFailed;
		public HealthCheckSystemServiceTest(IHelpDeskConfigModel config, ServiceConfigSection serviceConfig, bool serviceCheckFailed = false)
			: base(log4net.LogManager.GetLogger(typeof(HealthCheckSystemServiceTest)))
		{
			if(config == null)
			{
				throw new ArgumentNullException(nameof(config));
			}

			ServiceConfig = serviceConfig ?? throw new ArgumentNullException(nameof(serviceConfig));

			// When the service name has no mapping, RestApiConfig stays null and the error
			// surfaces only when RunTest runs. Log can be used here because the base constructor
			// has already run.
			if(config.ServiceNameToRestApiNameMap.TryGetValue(serviceConfig.Name, out var restName))
			{
				RestApiConfig = config.RestApis.GetConfig(restName);
			}
			else
			{
				Log.Error("Failed to lookup REST API config for service config section: " + serviceConfig.Name);
			}

			_serviceCheckFailed = serviceCheckFailed;
		}

		/// <summary>
		/// When no REST config was found, the description falls back to the section name and an
		/// empty Uri.
		/// </summary>
		public override string TestDescription => $"HelpDesk service '{RestApiConfig?.Name ?? ServiceConfig.Name}' test. Uri: {RestApiConfig?.BaseUri}.";

		private ServiceConfigSection ServiceConfig { get; }
		private IRestApiConfig RestApiConfig { get; }

		private const string ExternalServices = "externalService";
		private const string WindowsServices = "windowsService";

		private static string[] ExcludeTypes = new[] { ExternalServices, WindowsServices };

		protected override async Task RunTest()
		{
			if(RestApiConfig == null)
			{
				throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.Error_HealthCheck_RestApi_Not_Found, ServiceConfig.Name));
			}

			try
			{
				var connection = new BasicConnection(RestApiConfig);
				var healthCheckTypes = GetHealthCheckTypes();
				var result = await connection.HealthCheck(healthCheckTypes.ToArray());
				var errorList = new List<Exception>();

				// If the health result is also Healthy, the list then holds only this warning, so
				// HealthCheck.IsWarningException treats the thrown aggregate as a warning.
				if(_serviceCheckFailed)
				{
					var uri = new Uri(RestApiConfig.BaseUri);

					if(!uri.IsLoopback)
					{
						errorList.Add(new WarningException(string.Format(CultureInfo.CurrentCulture, Resources.HealthCheck_Warning_StatusForRemoteService, uri.Host)));
					}
				}

				if(result.Status != HealthStatus.Healthy)
				{
					// The root result is passed as both arguments so that PopulateErrorList takes
					// the root path.
					PopulateErrorList(result, result, errorList);
				}

				if(errorList.Any())
				{
					RaiseAggregateExceptionOnFailedTest(errorList);
				}
			}
			catch(System.Net.WebException e)
			{
				// Only network failures are wrapped with the service name; the AggregateException
				// thrown above passes through untouched.
				throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.Error_HealthCheck_Failed_Rest_Service, RestApiConfig.Name), e);
			}
		}

		/// <summary>
		/// Reference equality, not value equality, tells the root from its children. The root path
		/// calls back here for each child, and each child then takes the child path.
		/// </summary>
		private static void PopulateErrorList(HealthCheckResult rootResult, HealthCheckResult checkResult, List<Exception> errorList)
		{
			if(ReferenceEquals(rootResult, checkResult))
			{
				PopulateErrorsForRootService(checkResult, errorList);
			}
			else
			{
				PopulateErrorsForChildServices(checkResult, errorList);
			}
		}

		/// <summary>
		/// A child adds an error only when it is Unhealthy, while the root is reported for any
		/// status other than Healthy. For example, a root that is Unhealthy with child A
		/// (Unhealthy, no results, message m) and child B (Healthy) yields one AggregateException
		/// named after A that wraps m, and nothing for B.
		/// </summary>
		private static void PopulateErrorsForChildServices(HealthCheckResult checkResult, List<Exception> errorList)
		{
			if(checkResult.Status == HealthStatus.Unhealthy)
			{
				if(checkResult.Results != null && checkResult.Results.Any())
				{
					errorList.Add(GatherChildServiceErrors(checkResult));
				}
				else
				{
					errorList.Add(
						new AggregateException(string.Format(CultureInfo.CurrentCulture, Resources.Error_HealthCheck_Failed_Rest_Service, checkResult.Name),
							new InvalidOperationException(checkResult.Message)));
				}
			}
		}

		/// <summary>
		/// Builds one AggregateException named after the child, holding the messages of its
		/// unhealthy leaf results gathered depth-first.
		/// </summary>
		private static Exception GatherChildServiceErrors(HealthCheckResult checkResult)
		{
			var exceptionList = new List<Exception>();

			foreach(var check in checkResult.Results)
			{
				GatherChildServiceErrorsInternal(check, exceptionList);
			}

			return new AggregateException(string.Format(CultureInfo.CurrentCulture, Resources.Error_HealthCheck_Failed_Rest_Service, checkResult.Name), exceptionList);
		}

		private static void GatherChildServiceErrorsInternal(HealthCheckResult checkResult, List<Exception> exceptionsList)
		{
			// Branches whose status is not Unhealthy are not descended into, so their leaves are
			// never reported.
			if(checkResult.Status == HealthStatus.Unhealthy)
			{
				if(checkResult.Results != null && checkResult.Results.Any())
				{
					foreach(var check in checkResult.Results)
					{
						GatherChildServiceErrorsInternal(check, exceptionsList);
					}
				}
				else
				{
					exceptionsList.Add(new InvalidOperationException(checkResult.Message));
				}
			}
		}

		private static void PopulateErrorsForRootService(HealthCheckResult checkResult, List<Exception> errorList)
		{
			// A root without child results contributes its own message.
			if(checkResult.Status != HealthStatus.Healthy)
			{
				if((checkResult.Results) != null && (checkResult.Results).Any())
				{
					foreach(var result in checkResult.Results)
					{
						PopulateErrorList(checkResult, result, errorList);
					}
				}
				else
				{
					errorList.Add(new InvalidOperationException(checkResult.Message));
				}
			}
		}
		private static void RaiseAggregateExceptionOnFailedTest(List<Exception> errorList)
		{
			// The aggregate carries an empty message; its content is in the inner exceptions.
			throw new AggregateException(string.Empty, errorList);
		}

		/// <summary>
		/// Reads the string value of every public static field on HealthCheckType through
		/// reflection and drops the excluded names. For static fields, the argument to GetValue is
		/// ignored.
		/// </summary>
		private static IEnumerable<string> GetHealthCheckTypes()
		{
			var types = new List<string>();

			var allTypes = typeof(HealthCheckType).GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);

			foreach(var type in allTypes)
			{
				var typeName = type.GetValue(type) as string;
				if(!ExcludeTypes.Contains(typeName))
				{
					types.Add(typeName);
				}
			}

			return types;
		}
	}
}

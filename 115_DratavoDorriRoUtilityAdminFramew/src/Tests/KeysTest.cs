/*
 * Checks the encryption keys behind several REST APIs by calling each API's health check with the
 * enckey type and matching the result against expected key container names. PerformHealthChecks
 * visits every API in _testInfo, collects each API's failures instead of stopping at the first,
 * and throws them together at the end. PerformHealthCheck handles one API: it resolves the config,
 * sends the request, parses the JSON body, and reports containers whose results are not healthy.
 */
using log4net;
using Dratavo.DorriRo.Framework.Client;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Utility.Admin.Framework.Config;
using Dratavo.DorriRo.Utility.Admin.Framework.Properties;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Tests
{
	public class KeysTest : BaseTest
	{
		private ILiveHelpDeskConfig LiveConfig { get; }

		/// <summary>
		/// Maps a REST API config name to the key container names expected in its health result.
		/// The constructor appends one more name to this instance's systemRestApi list.
		/// </summary>
		private readonly Dictionary<string, List<string>> _testInfo = new Dictionary<string, List<string>>
		{
			{ "accountRestApi", new List<string> { "Dratavo.ValraNix.Account" }},
			{ "emailRestApi", new List<string>() { "Dratavo.ValraNix.Email" }},
			{ "remoteControlRestApi", new List<string>() { "Dratavo.ValraNix.RemoteControl" }},
			{ "systemRestApi", new List<string>() { "Dratavo.ValraNix.System", "Dratavo.ValraNix.Token" }},
		};

		public KeysTest(ILiveHelpDeskConfig liveConfig) :
			base(LogManager.GetLogger(typeof(KeysTest)))
		{
			LiveConfig = liveConfig;
			_testInfo["systemRestApi"].Add("Dratavo.ValraNix.Host");
		}

		public override string TestDescription => "Keys";

		protected override async Task RunTest()
		{
			Log.InfoFormat(CultureInfo.InvariantCulture, "Keys Test started by user: {0}.", Environment.UserName);
			await PerformHealthChecks();

			Log.InfoFormat(CultureInfo.InvariantCulture, "Keys Test ended.");
		}

		private async Task PerformHealthChecks()
		{
			var errorList = new List<Exception>();
			// Aggregates are unwrapped into their inner exceptions so that the final aggregate is
			// flat. Exception types not caught here stop the loop and skip the remaining APIs.
			foreach(var keyValuePair in _testInfo)
			{
				try
				{
					await PerformHealthCheck(keyValuePair.Key, keyValuePair.Value);
				}
				catch(AggregateException e)
				{
					errorList.AddRange(e.InnerExceptions);
				}
				catch(InvalidOperationException e)
				{
					errorList.Add(e);
				}
				catch(NotFoundException e)
				{
					errorList.Add(e);
				}
			}

			ProcessErrors(errorList);
		}

		private async Task PerformHealthCheck(string restApiName, List<string> rsaKeyContainers)
		{
			IRestApiConfig restApiConfig;
			try
			{
				restApiConfig = LiveConfig.RestApis.GetConfig(restApiName);
			}
			catch(InvalidOperationException)
			{
				// A lookup failure becomes NotFoundException so that the caller can add it to the
				// error list.
				throw new NotFoundException(string.Format(CultureInfo.CurrentCulture, Resources.Error_HealthCheck_RestApi_Not_Found, restApiName));
			}

			var connection = new BasicConnection(restApiConfig);
			var parameters = new Dictionary<string, object> { { "types", "enckey" } };
			var response = await connection.Connection.HttpGetAsync("HealthCheck", parameters);
			var responseBodyStr = await response.Content.ReadAsStringAsync();

			if(response.IsSuccessStatusCode)
			{
				HealthCheckResult result;
				try
				{
					// A JsonReaderException while converting the body becomes an
					// InvalidOperationException with a format message.
					result = JsonHelper.ToObject<HealthCheckResult>(JsonHelper.ToObject(responseBodyStr));
				}
				catch(Newtonsoft.Json.JsonReaderException)
				{
					throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Dratavo.DorriRo.Framework.Client.Properties.Resources.HealthCheck_RestApi_Format_Error));
				}

				// For an aggregate result, each expected container is looked up by name among the
				// direct children. A container with no matching child adds no error.
				if(result.Type == "aggregate")
				{
					var exceptions = new List<Exception>();
					foreach(var rsaKeyContainer in rsaKeyContainers)
					{
						var childResult = result.Results.FirstOrDefault(r => r.Name == rsaKeyContainer);
						if(childResult != null)
						{
							// A nested aggregate reports the messages of its unhealthy children,
							// while a plain child reports its own message.
							if(childResult.Type == "aggregate" && childResult.Status != HealthStatus.Healthy)
							{
								var issues = ProcessAggregateErrors(childResult);
								exceptions.Add(new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.Error_HealthCheck_Keys_Failed_For_Key, rsaKeyContainer, issues)));
							}
							else if(childResult.Status != HealthStatus.Healthy)
							{
								exceptions.Add(new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.Error_HealthCheck_Keys_Failed_For_Key, rsaKeyContainer, childResult.Message)));
							}
						}
					}
					// Throws when any container failed, and the caller unwraps this aggregate
					// again.
					ProcessErrors(exceptions);
				}
				else
				{
					// A non-aggregate result is checked as a whole and reported under the first
					// container name, or under null when the list is empty.
					EnsureOkStatus(result, rsaKeyContainers.FirstOrDefault());
				}
			}
			else
			{
				if(!string.IsNullOrEmpty(responseBodyStr))
				{
					Log.Debug($"Got response with code {response.StatusCode}: {responseBodyStr}");
				}

				// Non-success responses fail with the numeric status code and its text; the body
				// appears only in the debug log.
				throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.Error_RestApi, (int)response.StatusCode, BasicConnection.HttpErrorCodeToString(response.StatusCode, response.ReasonPhrase)));
			}
		}

		private static void EnsureOkStatus(HealthCheckResult result, string rsaKeyContainer)
		{
			if(result.Status != HealthStatus.Healthy)
			{
				throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.Error_HealthCheck_Keys_Failed_For_Key, rsaKeyContainer, result.Message));
			}
		}

		private static void ProcessErrors(List<Exception> exceptions)
		{
			if(exceptions.Count > 0)
			{
				throw new AggregateException(string.Format(CultureInfo.CurrentCulture, Resources.Error_HealthCheck_Keys_Failed), exceptions);
			}
		}

		/// <summary>
		/// Starts with a line break so that the list begins on its own line. For example, children
		/// that are Healthy and Unhealthy with message x give a newline, x, and a newline.
		/// </summary>
		private static string ProcessAggregateErrors(HealthCheckResult result)
		{
			var builder = new StringBuilder();
			builder.AppendLine();

			foreach(var childResult in result.Results)
			{
				if(childResult.Status != HealthStatus.Healthy)
				{
					builder.AppendLine(childResult.Message);
				}
			}

			return builder.ToString();
		}
	}
}

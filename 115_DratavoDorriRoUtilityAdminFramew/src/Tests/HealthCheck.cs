/*
 * Holds the observable status of one health-check run and drives a test through it. RunTest
 * publishes a Working status, awaits the test under the configured timeout, and then publishes a
 * final status built from the outcome. Every update assigns a new StatusInfo, so the reference
 * check in the setter raises one change notification per update.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.DorriRo.Utility.Admin.Framework.Config;
using Dratavo.DorriRo.Utility.Admin.Framework.Data;
using Dratavo.DorriRo.Utility.Admin.Framework.Exceptions;
using log4net;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Utility.Admin.Framework.Properties;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Tests
{
	public class HealthCheck : NotifyPropertyChangedBase
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(HealthCheck));
		private StatusInfo _status;

		public HealthCheck()
		{
			_status = new StatusInfo();
		}

		public StatusInfo Status
		{
			get => _status;
			set
			{
				if(!ReferenceEquals(_status, value))
				{
					_status = value;
					NotifyPropertyChanged();
				}
			}
		}

		public async Task RunTest(IHealthCheckTest test)
		{
			Log.TraceBegin();

			// A second call while a run is in progress returns without running the test.
			if(Status.IsTestRunning)
			{
				Log.Debug("Test is already running");
				return;
			}

			Status = new StatusInfo { StatusState = StatusState.Working };

			var status = StatusState.Success;
			Exception exception = null;

			try
			{
				// A timeout is reported through the thrown InvalidOperationException, so it ends
				// as Failed.
				await test.Run().AwaitWithTimeout(Config.AppSettings.HealthCheckTimeout, onTimeout: () =>
				{
					throw new InvalidOperationException(Resources.Error_HealthCheck_Timeout);
				});
			}
			catch(Exception e)
			{
				Log.Error("Health check test failed.", e);

				exception = e;
				
				if(IsWarningException(e))
				{
					status = StatusState.Warning;
				}
				else
				{
					// Tests that are not configured end as None rather than Failed.
					status = e is NotConfiguredException ? StatusState.None : StatusState.Failed;
				}
			}

			Status = new StatusInfo { StatusState = status, Exception = exception };

			Log.TraceEnd();
		}

		public static bool IsWarningException(Exception e)
		{
			// An aggregate counts as a warning only if every inner exception does, checked
			// recursively. An aggregate with no inner exceptions also counts as a warning, because
			// All is true on an empty sequence.
			if(e is AggregateException ae)
			{
				return ae.InnerExceptions.All(IsWarningException);
			}

			return e is WarningException;
		}

		public void OnInitializationException(Exception e)
		{
			// Initialization errors that are not warnings set the status to None, never Failed.
			Status = new StatusInfo { StatusState = IsWarningException(e) ? StatusState.Warning : StatusState.None, Exception = e };
		}
	}
}

/*
 * Decides whether a device state summary holds transitions that a find-device configuration
 * watches. Execute passes the report and the config's risk type to FindDeviceState. It marks
 * success only when that check returns true. Otherwise it leaves the default result and logs that
 * the workflow terminates.
 */
using System.Security.Claims;
using log4net;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    public class HasDeviceStateChangedTask : BaseWorkflowTask
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(HasDeviceStateChangedTask));

        public HasDeviceStateChangedTask(ClaimsIdentity identity, ITokenGenerator tokenGenerator) : base(identity, tokenGenerator)
        {
        }

        public FindDeviceConfigModel FindDeviceConfig { get; set; }

        public DeviceStateSummary ReportData { get; set; }

        public override IWorkflowTaskResult Execute()
        {
            Log.TraceBegin();

            var result = new WorkflowTaskResult();

            if (FindDeviceState(ReportData, FindDeviceConfig.RiskType, FindDeviceConfig))
            {
                result.Success = true;
            }
            else
            {
                Log.Debug("Device states has not changed. Terminating workflow.");
            }

            Log.TraceEnd();

            return result;
        }

        /// <summary>
        /// Each risk type pairs an enter trigger with an exit trigger. A transition count matters
        /// only when its trigger flag is set, and any count above zero is enough.
        /// </summary>
        private static bool FindDeviceState(DeviceStateSummary deviceStateSummary, RiskType riskType, FindDeviceConfigModel findConfig)
        {
            if (findConfig == null)
            {
                return false;
            }

            switch (riskType)
            {
                case RiskType.AtRisk:

                    // Example: with AtRiskOnEnterTrigger set, NormalToAtRisk 0 and LostToAtRisk 2,
                    // the enter side is true, so the result is true whatever the exit flag or
                    // counts are.
                    return (findConfig.AtRiskOnEnterTrigger &&
                            (deviceStateSummary.NormalToAtRisk > 0 ||
                             deviceStateSummary.LostToAtRisk > 0)) ||
                           (findConfig.AtRiskOnExitTrigger &&
                            (deviceStateSummary.AtRiskToNormal > 0 ||
                             deviceStateSummary.AtRiskToLost > 0));

                case RiskType.Lost:
                    // AtRiskToLost appears both here as entering Lost and in the AtRisk branch as
                    // leaving AtRisk, so one transition can satisfy either risk type.
                    return (findConfig.LostOnEnterTrigger &&
                            (deviceStateSummary.NormalToLost > 0 ||
                             deviceStateSummary.AtRiskToLost > 0)) ||
                           (findConfig.LostOnExitTrigger &&
                            (deviceStateSummary.LostToNormal > 0 ||
                             deviceStateSummary.LostToAtRisk > 0));

                // Risk types other than AtRisk and Lost never count as a change.
                default:
                    return false;
            }
        }
    }
}

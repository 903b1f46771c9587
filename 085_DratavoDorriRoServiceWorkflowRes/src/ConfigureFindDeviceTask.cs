/*
 * Rebuilds the find-device e-mail schedule. It fetches the e-mail send history and the profile
 * configs (requested with argument 7) concurrently, using a system-admin help-desk token. Each
 * profile whose config has e-mail settings and an enabled trigger becomes one config record per
 * risk type. Each record carries over the last-sent time found in the history for that profile and
 * risk type. When any records result, the task pool provider resets its tasks with them. An
 * AggregateException from the service calls makes the task return unsuccessful with a log line,
 * and other exceptions propagate to the caller.
 */
using log4net;
using Newtonsoft.Json.Linq;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Service.Contracts.Insight;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models;
using Dratavo.DorriRo.Service.Workflow.RestApi.Providers;
using System.Globalization;
using System.Security.Claims;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    [WorkflowTaskSettings(OutputType = typeof(FindDeviceConfigModel))]
    public class ConfigureFindDeviceTask : BaseWorkflowTask
    {
        /// <summary>
        /// Case-insensitive matching lets JSON property names bind regardless of their casing.
        /// </summary>
        private static readonly JsonSerializerOptions SerializerOptions = new() {PropertyNameCaseInsensitive = true};
        // ReSharper disable once InconsistentNaming
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ConfigureFindDeviceTask));

        public ConfigureFindDeviceTask(IProfileClient profile, IFindDeviceClient findDeviceClient,
            IFindDeviceTaskPoolProvider findDeviceTaskPoolProvider, ClaimsIdentity identity,
            ITokenGenerator tokenGenerator) : base(identity, tokenGenerator)
        {
            Profile = profile;
            FindDevice = findDeviceClient;
            FindDeviceTaskPool = findDeviceTaskPoolProvider;
        }

        public Guid OperationUserId { get; set; }

        [WorkflowTaskSettings(Ignore = true)] private IProfileClient Profile { get; }

        [WorkflowTaskSettings(Ignore = true)] private IFindDeviceClient FindDevice { get; }

        [WorkflowTaskSettings(Ignore = true)] private IFindDeviceTaskPoolProvider FindDeviceTaskPool { get; }

        public override IWorkflowTaskResult Execute()
        {
            _Logger.TraceBegin();

            var workflowTaskResult = new WorkflowTaskResult();

            // The token must be applied to both connections before the requests below are started.
            var token = TokenGenerator.GenerateHelpDeskToken(Identity,
                new Claim("UserId", OperationUserId.ToString()),
                new Claim(System.Security.Claims.ClaimTypes.Name, "Account"),
                new Claim("SystemAdmin", "true"),
                new Claim("Service", "System"));

            FindDevice.Connection.ApplyToken(token);
            Profile.Connection.ApplyToken(token);

            try
            {
                // Both requests start before the wait, so they run concurrently; WaitAll throws an
                // AggregateException if either one faults.
                var emailHistoryTask = FindDevice.GetEmailHistory();

                var profileTask = Profile.GetConfig(7);

                Task.WaitAll(emailHistoryTask, profileTask);

                // A null profile payload yields an empty array.
                var profileModels = profileTask.Result is null
                    ? Array.Empty<ProfileModel>()
                    : JsonSerializer.Deserialize<ProfileModel[]>(profileTask.Result, SerializerOptions) ?? Array.Empty<ProfileModel>();
            
                // ToDictionary throws when the history holds two entries for the same profile id
                // and risk type, and that exception is not an AggregateException, so it escapes
                // the catch below.
                var transform = (JsonSerializer.Deserialize<FindDeviceLastSentEmail[]>(emailHistoryTask.Result, SerializerOptions) ?? Array.Empty<FindDeviceLastSentEmail>())
                        .ToDictionary(h => (h.ProfileId, h.RiskType));

                var configList = new List<FindDeviceConfigModel>();

                foreach (var rootProfile in profileModels)
                {
                    if (!ValidFindDeviceProfile(rootProfile))
                    {
                        continue;
                    }
                    
                    // GenerateFindDeviceProfiles is lazy, but AddRange enumerates it at once, so
                    // all parsing and frequency checks run inside the try.
                    var records = GenerateFindDeviceProfiles(rootProfile, transform);
                    
                    configList.AddRange(records);
                }

                // With no records the pool is not reset, so its current tasks stay as they are.
                if (configList.Count > 0)
                {
                    FindDeviceTaskPool.ResetFindDeviceTasks(configList);
                }

                workflowTaskResult.Success = true;
            }
            catch (AggregateException e)
            {
                _Logger.Error(e);

                // Only the first RestRequestException message is kept; when there is none, the
                // brackets in the log are empty.
                var exception = e.InnerExceptions.OfType<RestRequestException>().FirstOrDefault();
                // The timestamp is local time formatted with the invariant culture.
                var log = $"RunReportTask Exception: {DateTime.Now.ToString(CultureInfo.InvariantCulture)} [{exception?.Message}]";

                workflowTaskResult.Success = false;
                workflowTaskResult.Log = log;
            }

            _Logger.TraceEnd();

            return workflowTaskResult;
        }

        /// <summary>
        /// Rejects only profiles whose ProfileConfig is null; a config lacking e-mail settings is
        /// filtered later.
        /// </summary>
        private static bool ValidFindDeviceProfile(ProfileModel profile)
        {
            return
                // The name of this property is misleading..It may be null, in which case the profile is bad.
                profile.ProfileConfig is not null;
        }

        /// <summary>
        /// Parses the FindDeviceProfileData from the ProfileConfig property.
        /// </summary>
        /// <param name="datum"></param>
        /// <returns>Deserialized FindDeviceProfileData</returns>
        private static FindDeviceProfileData? ExtractFindDeviceProfileData(object datum)
        {
            // The config's string form is parsed as JSON, and JsonNode.Parse returns null when
            // that text is the JSON literal null.
            var jNode = JsonNode.Parse(datum.ToString() ?? string.Empty);
            if (jNode is null)
            {
                return null;
            }

            return JsonSerializer.Deserialize<FindDeviceProfileData>(jNode, SerializerOptions);
        }

        private static IEnumerable<FindDeviceConfigModel> GenerateFindDeviceProfiles(ProfileModel rootProfile, Dictionary<(int ProfileId, RiskType RiskType), FindDeviceLastSentEmail> emailHistory)
        {
            var findDeviceProfileData = ExtractFindDeviceProfileData(rootProfile.ProfileConfig);
            // A profile without an EmailConfig yields no records at all.
            if (findDeviceProfileData!.EmailConfig is null)
            {
                yield break;
            }

            // Each risk section yields at most one record, when its enter or exit trigger is true.
            // A profile with triggers in both AtRisk and Lost therefore yields two records.
            if (findDeviceProfileData.AtRisk?.TriggerOnEnter == true ||
                findDeviceProfileData.AtRisk?.TriggerOnExit == true)
            {
                yield return ConfigureFindDeviceProfileRiskType(findDeviceProfileData, RiskType.AtRisk, rootProfile, emailHistory);
            }

            if (findDeviceProfileData.Lost?.TriggerOnEnter == true ||
                findDeviceProfileData.Lost?.TriggerOnExit == true)
            {
                yield return ConfigureFindDeviceProfileRiskType(findDeviceProfileData, RiskType.Lost, rootProfile, emailHistory);
            }
        }
        
        private static FindDeviceConfigModel ConfigureFindDeviceProfileRiskType(FindDeviceProfileData findDeviceProfileData, RiskType riskType, ProfileModel rootProfile, Dictionary<(int ProfileId, RiskType RiskType), FindDeviceLastSentEmail> emailHistory)
        {
            DateTime? lastSent = null;
                
            var emailConfig = findDeviceProfileData.EmailConfig;
            // The null-forgiving access relies on this method being called only for a risk type
            // whose section passed the trigger check above.
            var emailFrequencyId = riskType == RiskType.AtRisk ? 
                findDeviceProfileData.AtRisk!.EmailDelivery : 
                findDeviceProfileData.Lost!.EmailDelivery;
                
            // If the profile exists in the email history, carry over when the e-mail was last sent.
            if (rootProfile.ProfileId != null 
                && emailHistory.TryGetValue((rootProfile.ProfileId.Value, riskType), out var historyRecord))
            {
                // lastSent stays null when the profile has no id or has no history entry for this
                // risk type.
                lastSent = historyRecord.LastSentAt; 
            }

            // All four trigger flags are copied into every record, whatever its RiskType.
            // ProfileId.Value throws if the profile has no id.
            var config = new FindDeviceConfigModel()
            {
                EmailConfig = emailConfig,
                EmailFrequencyId = emailFrequencyId,
                EmailFrequency = GetFrequencyMilliseconds(emailFrequencyId),
                AtRiskOnEnterTrigger = findDeviceProfileData.AtRisk?.TriggerOnEnter == true,
                AtRiskOnExitTrigger = findDeviceProfileData.AtRisk?.TriggerOnExit == true,
                LostOnEnterTrigger = findDeviceProfileData.Lost?.TriggerOnEnter == true,
                LostOnExitTrigger = findDeviceProfileData.Lost?.TriggerOnExit == true,
                RiskType = riskType,
                ProfileId = rootProfile.ProfileId!.Value,
                ProfileName = rootProfile.ProfileName,
                LastSent = lastSent,
            };
                    
            return config;
        }

        /// <summary>
        /// Maps frequency ids to milliseconds: 2 gives 1,800,000, 3 gives 3,600,000, 4 gives
        /// 86,400,000 and 5 gives 604,800,000, which still fits in an int. Any other id throws
        /// ArgumentOutOfRangeException, which the AggregateException handler in Execute does not
        /// catch.
        /// </summary>
        private static int GetFrequencyMilliseconds(int frequencyId)
        {
            return frequencyId switch
            {
                2 // Every 30 minutes
                    => (int) TimeSpan.FromMinutes(30)
                        .TotalMilliseconds,
                3 // Every hour
                    => (int) TimeSpan.FromHours(1)
                        .TotalMilliseconds,
                4 // Every day
                    => (int) TimeSpan.FromHours(24)
                        .TotalMilliseconds,
                5 // Every week
                    => (int) TimeSpan.FromDays(7)
                        .TotalMilliseconds,
                _ => throw new ArgumentOutOfRangeException(nameof(frequencyId), frequencyId, "Invalid frequency ID"),
            };
        }
    }
}

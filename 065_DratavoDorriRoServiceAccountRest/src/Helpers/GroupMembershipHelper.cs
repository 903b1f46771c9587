/*
 * Works out which roles a user holds in each numbered group and records them as claims on a
 * ClaimsIdentity. AddGroupsClaims first puts a token generated from the identity onto the
 * UserInfoService connection, then calls GetGroupMemberships, which also calls GetCurrentUser on
 * that service. GetGroupMemberships fetches the user's MobiControl groups and the current user in
 * parallel. It matches those group names against each configuration provider's administrator and
 * technician names and the cached reporter config, and records system administrators under group
 * 1. The resulting map of group ID to roles is flattened into comma-joined role claims plus a
 * GroupId claim.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using log4net;
using Dratavo.DorriRo.Framework.Caching;
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Service.Account.RestApi.Models;
using Dratavo.DorriRo.Service.Account.RestApi.Providers;
using Dratavo.DorriRo.Service.Contracts.Account;
using Dratavo.DorriRo.Service.Contracts.Reporter;
using Dratavo.DorriRo.Service.Contracts.UserInfo;


namespace Dratavo.DorriRo.Service.Account.RestApi.Helpers
{
    internal class GroupMembershipHelper
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(GroupMembershipHelper));
        /// <summary>
        /// User types to which the LDAP reporter rules apply; for other types, an LDAP reporter
        /// config grants no reporter role.
        /// </summary>
        private static readonly UserInfoType[] RestrictedUserTypes = { UserInfoType.Windows, UserInfoType.MobiControl };

        public GroupMembershipHelper(
                IUserInfoService userInfoService,
                ITokenGenerator tokenGenerator,
                IReporterGroupConfigCacheProvider reporterGroupConfigCacheProvider,
                IEnumerable<IConfigurationProvider> configurationProviders,
                IConfigurationProvider groupIndependentConfigurationProvider)
        {
            UserInfoService = userInfoService ?? throw new ArgumentNullException(nameof(userInfoService));
            TokenGenerator = tokenGenerator ?? throw new ArgumentNullException(nameof(tokenGenerator));
            ReporterGroupConfigCacheProvider = reporterGroupConfigCacheProvider
                                               ?? throw new ArgumentNullException(nameof(reporterGroupConfigCacheProvider));
            ConfigurationProviders = configurationProviders
                                     ?? throw new ArgumentNullException(nameof(configurationProviders));
            GroupIndependentConfigurationProvider = groupIndependentConfigurationProvider
                                                    ?? throw new ArgumentNullException(nameof(groupIndependentConfigurationProvider));
        }

        private IUserInfoService UserInfoService { get; }

        private ITokenGenerator TokenGenerator { get; }
        
        private IReporterGroupConfigCacheProvider ReporterGroupConfigCacheProvider { get; }

        private IEnumerable<IConfigurationProvider> ConfigurationProviders { get; }

        private IConfigurationProvider GroupIndependentConfigurationProvider { get; }

        /// <summary>
        /// Returns group ID mapped to the roles found for it. A RestRequestException is logged and
        /// whatever was collected before it is returned, which is an empty map when the group or
        /// user lookup fails.
        /// </summary>
        internal async Task<IDictionary<int, IEnumerable<AssistRole>>> GetGroupMemberships(
            string userName,
            IMcPublicService mcService)
        {
            var results = new Dictionary<int, IEnumerable<AssistRole>>();

            try
            {
                var mcUserGroupsTask = mcService.GetGroupsByUserName(userName);
                var userInfoTask = UserInfoService.GetCurrentUser();
                // Both calls run at once, so reading Result on the next lines does not block.
                await Task.WhenAll(userInfoTask, mcUserGroupsTask);

                // Materialised once because the groups are searched again for every role and every
                // provider.
                var mcUserGroups = mcUserGroupsTask.Result.ToArray();
                var userInfo = userInfoTask.Result;

                //The authorized users aren't tied to a specific group but they're used to populate the first group in the database
                var accountServiceConfig = GroupIndependentConfigurationProvider.ReadConfiguration<AccountServiceConfig>();
                // Runs while results is still empty, so its Add to key 1 cannot collide; later
                // roles for group 1 are concatenated onto this entry.
                PopulateSystemAdministrators(mcUserGroups, accountServiceConfig.SystemAdministrator, results);

                foreach (var configurationProvider in ConfigurationProviders)
                {
                    var mcGroupConfig = configurationProvider.ReadConfiguration<MCGroupConfig>();
                    var groupId = configurationProvider.GroupId ?? 1;
                    if (!ReporterGroupConfigCacheProvider.GetItems().TryGetValue(groupId, out var reporterGroupConfig))
                    {
                        Logger.ErrorFormat("Failed to obtain ReporterGroupConfig for the Group ID {0}", groupId);
                        // A missing config is treated as non-LDAP, so reporters are then matched
                        // by the config's ReporterGroup name.
                        reporterGroupConfig = new ReporterGroupConfig { IsLdap = false };
                    }

                    var groupRoles = new List<AssistRole>();
                    PopulateGroupMemberships(
                        groupRoles,
                        mcUserGroups,
                        AssistRole.Administrator,
                        mcGroupConfig.Administrator);
                    PopulateGroupMemberships(
                        groupRoles,
                        mcUserGroups,
                        AssistRole.Technician,
                        mcGroupConfig.Technician);

                    // For an LDAP config and a user type outside RestrictedUserTypes, neither
                    // branch runs and no reporter role is added.
                    if (reporterGroupConfig.IsLdap && RestrictedUserTypes.Contains(userInfo.UserType))
                    {
                        // there are three cases
                        // 1. Groups RBAC disabled - everyone is a reporter (preserves the original "LDAP is everyone" behavior)
                        // 2. Groups RBAC enabled and no reporter group - everyone is a reporter
                        // 3. Groups RBAC enabled and a reporter group - only members of the reporter group in its connection are reporters
                        if (FeatureToggles.IsEnabled("Groups"))
                        {
                            if (string.IsNullOrEmpty(reporterGroupConfig.ReporterGroup))
                            {
                                groupRoles.Add(AssistRole.Reporter);
                            }
                            else if (userInfo.ConnectionName?.Equals(
                                reporterGroupConfig.QualifiedReporterGroup.ConnectionName, StringComparison.Ordinal)
                                     ?? false)
                            {
                                // Only groups of kind "LdapGroup" are searched here, and only when
                                // the user's connection name matches exactly, case included.
                                PopulateGroupMemberships(
                                    groupRoles,
                                    mcUserGroups,
                                    AssistRole.Reporter,
                                    reporterGroupConfig.QualifiedReporterGroup.GroupName,
                                    "LdapGroup");
                            }
                        }
                        else
                        {
                            groupRoles.Add(AssistRole.Reporter);
                        }
                    }
                    else if (!reporterGroupConfig.IsLdap)
                    {
                        // Populate reporters from the reporter group of the group config
                        PopulateGroupMemberships(
                            groupRoles,
                            mcUserGroups,
                            AssistRole.Reporter,
                            reporterGroupConfig.ReporterGroup);
                    }

                    PopulateResultsWithGroupMemberships(groupRoles, configurationProvider.GroupId, results);
                }
            }
            catch (RestRequestException ex) when (ex.StatusCode == System.Net.HttpStatusCode.Forbidden)
            {
                // Swallowing 403 exceptions here so that the server will return a 401 to the client if the user doesn't have their groups populated
                Logger.Error("User is not authorized to retrieve user group information", ex);
            }
            catch (RestRequestException ex)
            {
                Logger.Error("Request to MobiControl failed", ex);
            }

            return results;
        }

        /// <summary>
        /// Merges one provider's roles into results; empty role lists and null group IDs are
        /// skipped. Two providers with the same ID are combined, for example group 1 holding
        /// [SystemAdministrator] plus new [Administrator] becomes [Administrator,
        /// SystemAdministrator].
        /// </summary>
        private static void PopulateResultsWithGroupMemberships(
            List<AssistRole> groupRoles,
            int? groupId,
            Dictionary<int, IEnumerable<AssistRole>> results)
        {
            if (!groupRoles.Any() || groupId == null)
            {
                return;
            }

            if (results.ContainsKey(groupId.Value) && results[groupId.Value] != null)
            {
                results[groupId.Value] = groupRoles.Concat(results[groupId.Value]);
            }
            else
            {
                results.Add(groupId.Value, groupRoles);
            }
        }

        private static void PopulateSystemAdministrators(
            MobiControlUserGroup[] mcUserGroups,
            string systemAdministrationGroupName,
            Dictionary<int, IEnumerable<AssistRole>> results)
        {
            var systemAdmins = new List<AssistRole>();
            PopulateGroupMemberships(
                systemAdmins,
                mcUserGroups,
                AssistRole.SystemAdministrator,
                systemAdministrationGroupName);
            if (systemAdmins.Any())
            {
                results.Add(1, systemAdmins);
            }
        }

        /// <summary>
        /// Restricts the search to groups whose GroupKind equals mcGroupType; a null or empty kind
        /// searches every group.
        /// </summary>
        private static void PopulateGroupMemberships(
            List<AssistRole> groupRoles,
            MobiControlUserGroup[] mcUserGroups,
            AssistRole role,
            string groupName,
            string mcGroupType)
        {
            var filteredMcUserGroups = !string.IsNullOrEmpty(mcGroupType)
                ? mcUserGroups.Where(x => x.GroupKind == mcGroupType).ToArray()
                : mcUserGroups;

            PopulateGroupMemberships(groupRoles, filteredMcUserGroups, role, groupName);
        }

        private static void PopulateGroupMemberships(
            List<AssistRole> groupRoles,
            MobiControlUserGroup[] mcUserGroups,
            AssistRole role,
            string groupName)
        {
            // Names match regardless of case, and the role is added at most once per call even if
            // several groups match.
            if (mcUserGroups.Any(x => string.Equals(x.GroupName, groupName, StringComparison.OrdinalIgnoreCase)))
            {
                groupRoles.Add(role);
            }
        }

        /// <summary>
        /// Returns the IDs of groups holding any of the given roles; entries with a null role list
        /// are ignored.
        /// </summary>
        private static int[] GetGroupsByRole(IDictionary<int, IEnumerable<AssistRole>> results, params AssistRole[] roles)
        {
            return results
                .Where(kvp => kvp.Value?.Intersect(roles).Any() == true)
                .Select(m => m.Key)
                .ToArray();
        }

        private void ApplyToken(ClaimsIdentity claimsIdentity)
        {
            var token = TokenGenerator.GenerateHelpDeskToken(claimsIdentity);
            UserInfoService.Connection.ApplyToken(token);
        }

        /// <summary>
        /// Group claims are added only if the lookup and the claim building succeed; any exception
        /// is logged, not thrown.
        /// </summary>
        public void AddGroupsClaims(ClaimsIdentity identity, string userName, IMcPublicService mcService)
        {
            if (identity == null)
            {
                throw new ArgumentNullException(nameof(identity));
            }

            ApplyToken(identity);

            try
            {
                // Blocks on the async lookup, so an exception from it arrives wrapped in an
                // AggregateException and is caught below.
                var groupsByRole = GetGroupMemberships(userName, mcService).Result;

                var administrators = GetGroupsByRole(groupsByRole, AssistRole.Administrator);
                var technicians = GetGroupsByRole(groupsByRole, AssistRole.Technician);
                var reporters = GetGroupsByRole(groupsByRole, AssistRole.Reporter);
                // Sorted before Distinct, so the list is ascending: administrators [2],
                // technicians [1, 2] and reporters [3] give "1,2,3".
                var groupIds = administrators
                    .Concat(technicians)
                    .Concat(reporters)
                    .OrderBy(x => x)
                    .Distinct()
                    .ToArray();

                // A role with no groups still gets a claim, with an empty string as its value.
                identity.AddClaim(new Claim("GroupAdmin", string.Join(",", administrators)));
                identity.AddClaim(new Claim("GroupTechnician", string.Join(",", technicians)));
                identity.AddClaim(new Claim("GroupReporter", string.Join(",", reporters)));

                // SystemAdministrator is not in the three role lists, so it does not add to
                // groupIds. A system administrator gets a GroupId claim only when more than one
                // group ID is present; with a single group such as [1], or none, no GroupId claim
                // is added.
                if (GetGroupsByRole(groupsByRole, AssistRole.SystemAdministrator).Any())
                {
                    identity.AddClaim(new Claim("SystemAdmin", "true"));
                    if (groupIds.Length > 1)
                    {
                        identity.AddClaim(new Claim("GroupId", string.Join(",", groupIds)));
                    }
                }
                else
                {
                    identity.AddClaim(new Claim("GroupId", string.Join(",", groupIds)));
                }
            }
            catch (Exception ex)
            {
                Logger.Error("An unexpected exception was thrown while getting the user's Group ID", ex);
            }
        }
    }
}

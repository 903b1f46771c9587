using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using log4net;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.RestApi.Models;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Service.Contracts.Ticket;
using Dratavo.DorriRo.Service.Contracts.UserInfo;
using Newtonsoft.Json.Linq;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    /// <summary>
    /// Output is keyed by user ID string, not by int, as the keys added below show.
    /// </summary>
    [WorkflowTaskSettings(OutputType = typeof(Dictionary<string, UserInfoModel>))]
    public class GetTicketUsersTask : BaseWorkflowTask
    {
        /// <summary>
        /// The log.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(GetTicketUsersTask));

        /// <summary>
        /// Initializes a new instance of the <see cref="GetTicketUsersTask" /> class.
        /// </summary>
        public GetTicketUsersTask(IUserInfoService userInfoService, ITicketActivitiesService ticketActivitiesService,
            ClaimsIdentity identity, ITokenGenerator tokenGenerator) : base(identity, tokenGenerator)
        {
            UserInfoService = userInfoService;
            TicketActivitiesService = ticketActivitiesService;
        }

        /// <summary>
        /// Gets or sets the ticket whose users are retrieved.
        /// </summary>        
        public TicketModel Ticket { get; set; }

        /// <summary>
        /// Message content with the ticket activity type.
        /// </summary>
        public OperationMessageContent<JObject> MessageContent { get; set; }

        /// <summary>
        /// Gets or sets the user info service.
        /// </summary>
        [WorkflowTaskSettings(Ignore = true)]
        public IUserInfoService UserInfoService { get; set; }

        /// <summary>
        /// Gets or sets the ticket service.
        /// </summary>
        [WorkflowTaskSettings(Ignore = true)]
        public ITicketActivitiesService TicketActivitiesService { get; set; }

        /// <summary>
        /// Gets or sets the list of UserInfos to merge with the return.  This is used when debugging in DorriRo UI to pass in a preselected list.
        /// </summary>
        /// <remarks>
        /// UserInfo key is set to UserGuid when that is available. Else key is set to Username. Use the Username (if UserGuid is null) to key.
        /// </remarks>
        public Dictionary<string, UserInfoModel> UserInfoList { get; set; }

        /// <summary>
        /// Executes the specified workflow task instance.
        /// </summary>
        /// <returns>
        /// Result of workflow task (<see cref="IWorkflowTaskResult"/>).
        /// </returns>
        public override IWorkflowTaskResult Execute()
        {
            Log.TraceBegin();

            // A supplied list is filled in place and returned, so callers that passed it see the
            // added users.
            var userInfoList = this.UserInfoList ?? new Dictionary<string, UserInfoModel>();

            // Create result early, and send it back very early because of bugs in other places that interpret empty lists of users as failed workflow
            var result = new WorkflowTaskResult { Success = true, Output = userInfoList };

            // The list collects the IDs of the assignee, creator, reporter, resolver and message
            // user as GUID strings.
            var quietUsersList = new List<String>();

            // Assignee and creator are added without a duplicate check, so the same ID can appear
            // twice when one person holds both roles.
            if (Ticket.AssigneePublicId.HasValue)
            {
                quietUsersList.Add(Ticket.AssigneePublicId.Value.ToString());
            }

            if (Ticket.CreationUserPublicId.HasValue)
            {
                quietUsersList.Add(Ticket.CreationUserPublicId.Value.ToString());
            }

            // An empty reporter GUID is skipped; other roles accept Guid.Empty as given.
            if (Ticket.ReporterPublicId.HasValue && Ticket.ReporterPublicId != Guid.Empty 
                && !quietUsersList.Contains(Ticket.ReporterPublicId.ToString()))
            {
                quietUsersList.Add(Ticket.ReporterPublicId.ToString());
            }

            if (Ticket.ResolutionUserPublicId.HasValue 
                && !quietUsersList.Contains(Ticket.ResolutionUserPublicId.Value.ToString()))
            {
                quietUsersList.Add(Ticket.ResolutionUserPublicId.Value.ToString());
            }

            // A null message skips the operation user; Ticket itself must not be null or this
            // method throws.
            if (MessageContent != null
                && !quietUsersList.Contains(MessageContent.UserId.ToString()))
            {
                quietUsersList.Add(MessageContent.UserId.ToString());
            }

            var token = TokenGenerator.GenerateHelpDeskToken(Identity);

            // This is never null, so the search runs even when no IDs were collected.
            if (quietUsersList != null)
            {
                UserInfoService.Connection.ApplyToken(token);

                // Every entry came from a GUID, so Parse does not fail here.
                var users = quietUsersList.Select(x => Guid.Parse(x));

                IEnumerable<UserInfoModel> foundUsers = UserInfoService.SearchUserInfo(
                        null,
                        users
                        ).Result;

                foreach (UserInfoModel user in foundUsers)
                {
                    // Users without an ID, and IDs already in the list, are skipped, so entries
                    // passed in win over fetched ones.
                    if (user.UserId != null && !userInfoList.ContainsKey(user.UserId.ToString()))
                    {
                        userInfoList.Add(user.UserId.ToString(), user);
                    }
                }

                result.Output = userInfoList;
            }
                        
            Log.TraceEnd();

            return result;
        }
    }
}

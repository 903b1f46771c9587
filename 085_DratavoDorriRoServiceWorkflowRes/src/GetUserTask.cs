using System;
using System.Security.Claims;
using log4net;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Service.Contracts.UserInfo;
using Dratavo.DorriRo.Service.Contracts.Ticket;
using Dratavo.DorriRo.Service.Contracts.Watcher;
using UserInfoModel = Dratavo.DorriRo.Service.Contracts.UserInfo.UserInfoModel;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    [WorkflowTaskSettings(OutputType = typeof(UserInfoModel))]
    public class GetUserTask : BaseWorkflowTask
    {
        /// <summary>
        /// The log.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(GetUserTask));

        /// <summary>
        /// Initializes a new instance of the <see cref="GetUserTask" /> class.
        /// </summary>
        public GetUserTask(IUserInfoService userInfoService, ClaimsIdentity identity, ITokenGenerator tokenGenerator) : base(identity, tokenGenerator)
        {
            UserInfoService = userInfoService;
        }

        /// <summary>
        /// Gets or sets the ID of the user to retrieve info.
        /// </summary>        
        public Guid? UserId { get; set; }

        /// <summary>
        /// Gets or sets the user info service.
        /// </summary>
        [WorkflowTaskSettings(Ignore = true)]
        public IUserInfoService UserInfoService { get; set; }

        /// <summary>
        /// Executes the specified workflow task instance.
        /// </summary>
        /// <returns>
        /// Result of workflow task (<see cref="IWorkflowTaskResult"/>).
        /// </returns>
        public override IWorkflowTaskResult Execute()
        {
            Log.TraceBegin();

            // Success is always true; with no UserId, or when no user is found, the output is an
            // empty UserInfoModel, not null.
            var result = new WorkflowTaskResult() { Success = true, Output = new UserInfoModel() };

            if (UserId.HasValue)
            {
                // The token is only made when there is a user to fetch, so no service call happens
                // without an ID.
                string token = TokenGenerator.GenerateHelpDeskToken(Identity);
                UserInfoService.Connection.ApplyToken(token);

                // Result blocks on the call; service errors surface as an AggregateException and
                // are not caught here.
                UserInfoModel userInfo = UserInfoService.GetUserInfo(UserId.Value).Result;

                if (userInfo != null)
                {
                    result.Output = userInfo;
                }
            }

            Log.TraceEnd();

            return result;
        }
    }
}

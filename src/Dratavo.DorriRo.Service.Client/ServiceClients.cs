using System.Reflection;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Client.Services;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Service.Contracts.Activity;
using Dratavo.DorriRo.Service.Contracts.Attachment;
using Dratavo.DorriRo.Service.Contracts.Device;
using Dratavo.DorriRo.Service.Contracts.Ticket;

namespace Dratavo.DorriRo.Service.Client
{
    /// <summary>
    /// A service client addressed by a "restApis" entry instead of the host's "services" entry:
    /// the calls go through the same client proxy the service client factory builds.
    /// </summary>
    public abstract class RestApiServiceClient<T> : IBasicConnection where T : class, IBasicConnection
    {
        protected RestApiServiceClient(IRestApiConfig restApiConfig)
        {
            Client = (T)DispatchProxy.Create(typeof(T), typeof(ServiceClientProxy));
            typeof(ServiceClientProxy).GetProperty("Connection", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(Client, new RestConnection(restApiConfig ?? throw new ArgumentNullException(nameof(restApiConfig))));
        }

        protected T Client { get; }

        public IConnection Connection => Client.Connection;

        public Task<HealthCheckResult> HealthCheck(params string[] healthCheckTypes) => Client.HealthCheck(healthCheckTypes);

        public Task<HealthCheckResult> HealthCheck(HealthCheckRequestModel healthCheckRequest) => Client.HealthCheck(healthCheckRequest);
    }

    public class ActivityServiceClient : RestApiServiceClient<IActivityService>, IActivityService
    {
        public ActivityServiceClient(IRestApiConfig restApiConfig) : base(restApiConfig)
        {
        }

        public Task<string> CreateDownload(int activityId, AttachmentActivityModel attachment, bool isSigned, string deviceId, bool isAssumeRole) => Client.CreateDownload(activityId, attachment, isSigned, deviceId, isAssumeRole);

        public Task<ActivityModel> GetActivity(int activityId) => Client.GetActivity(activityId);

        public Task<ActivityModel> GetChildActivity(int activityId, int childActivityId) => Client.GetChildActivity(activityId, childActivityId);

        public Task DeleteActivity(int activityId) => Client.DeleteActivity(activityId);

        public Task<ActivityModel> GetStandaloneRCActivity() => Client.GetStandaloneRCActivity();
    }

    public class TicketServiceClient : RestApiServiceClient<ITicketActivitiesService>, ITicketActivitiesService, ITicketService
    {
        private readonly ITicketService _tickets;

        public TicketServiceClient(IRestApiConfig restApiConfig) : base(restApiConfig)
        {
            _tickets = (ITicketService)DispatchProxy.Create(typeof(ITicketService), typeof(ServiceClientProxy));
            typeof(ServiceClientProxy).GetProperty("Connection", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(_tickets, Client.Connection);
        }

        public Task<ActivityModel> CreateActivity(string ticketId, ActivityModel activity, bool emailNotification, string assumeDeviceId) => Client.CreateActivity(ticketId, activity, emailNotification, assumeDeviceId);

        public Task<AttachmentModel> UploadAttachment(string ticketId, AttachmentModel attachment, byte[] data, int? parentActivityId, string deviceName = null, string assumeDeviceId = null) => Client.UploadAttachment(ticketId, attachment, data, parentActivityId, deviceName, assumeDeviceId);

        public Task<ExtendedTicketModel> GetTicket(string ticketId) => _tickets.GetTicket(ticketId);

        public Task<IEnumerable<TicketOverdueModel>> GetOverdueTickets() => _tickets.GetOverdueTickets();

        public Task SendOverdueNotification(TicketOverdueModel ticket) => _tickets.SendOverdueNotification(ticket);
    }

    public class DeviceServiceClient : RestApiServiceClient<IDeviceService>, IDeviceService
    {
        public DeviceServiceClient(IRestApiConfig restApiConfig) : base(restApiConfig)
        {
        }

        public Task<DeviceModel> GetDevice(string deviceId) => Client.GetDevice(deviceId);

        public Task<DeviceModel> GetDevice(string deviceId, bool isForRc, bool isAssumedRole) => Client.GetDevice(deviceId, isForRc, isAssumedRole);

        public Task<IEnumerable<DeviceModel>> GetDevices(IEnumerable<string> deviceIds = null, int? mcConnectionId = null, IEnumerable<string> mcDeviceIds = null, string searchText = null, IEnumerable<string> connectionIds = null, IEnumerable<string> excludeIds = null, string order = null, int? skip = null, int? take = null)
            => Client.GetDevices(deviceIds, mcConnectionId, mcDeviceIds, searchText, connectionIds, excludeIds, order, skip, take);
    }

    /// <summary>
    /// Client of the system service's hosts, addressed by its "restApis" entry.
    /// </summary>
    public class HostsClient : RestApiServiceClient<IHostService>, IHostService, IDisposable
    {
        public HostsClient(IRestApiConfig restApiConfig) : base(restApiConfig)
        {
        }

        public Task<IEnumerable<HostModel>> GetHosts() => Client.GetHosts();

        public void Dispose() => (Connection as IDisposable)?.Dispose();
    }
}

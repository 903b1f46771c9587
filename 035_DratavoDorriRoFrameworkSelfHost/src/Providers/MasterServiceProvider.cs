/*
 * Runs a master election for one named service among hosts that share a data store of service-host
 * rows. StartupAsync registers this host's row, tries to mark it as master, subscribes to the
 * "{ServiceName}.MasterShutdown" message and schedules a monitor job; any of these paths can later
 * promote the host through the private AcquireMasterServiceAsync overloads, which treat a
 * SqlException on the update as losing the race. ShutdownAsync reverses startup, and if this host
 * was master it broadcasts its host id so the remaining hosts try to take over. The callbacks
 * passed to StartupAsync are stored in properties and fired on gaining and on giving up
 * mastership.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FluentScheduler;
using log4net;
using Microsoft.Data.SqlClient;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Messaging;
using Dratavo.DorriRo.Framework.SelfHost.Database.Interface;
namespace Dratavo.DorriRo.Framework.SelfHost.Providers
{
    /// <summary>
    /// A wrapper class to aid clients in writing master/active services
    /// </summary>
    public class MasterServiceProvider : IMasterServiceProvider
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(MasterServiceProvider));
        private readonly CancellationToken _ctk;
        /// <summary>
        /// Volatile because the message handler reads it, so a handler that runs after
        /// ShutdownAsync clears it does nothing.
        /// </summary>
        private volatile bool _running;
        private string MasterShutdownMessage { get; }
        private string ServiceName { get; }
        private IServiceHostDataProviderEx DataProvider { get; }
        private IReadOnlyHostProvider HostProvider { get; }
        private IMessenger Messenger { get; }
        private HostConfig HostConfig { get; }
        private IServiceClientFactory ServiceClientFactory { get; }
        /// <summary>
        /// Read through HostProvider on every use, so it reflects whatever host the provider
        /// reports at call time.
        /// </summary>
        private int CurrentHostId => HostProvider.CurrentHost.HostId;
        private Action OnAcquireMaster { get; set; }
        private Action OnShutdown { get; set; }

        /// <param name="serviceName">Identifies the service.</param>
        public MasterServiceProvider(string serviceName, IServiceHostDataProviderEx dataProvider,
            IReadOnlyHostProvider hostProvider, IMessenger messenger, HostConfig hostConfig,
            IServiceClientFactory serviceClientFactory)
        {
            // Whitespace-only names are rejected too, because the name is used both to match rows
            // and to build the message name.
            if (string.IsNullOrWhiteSpace(serviceName))
            {
                throw new ArgumentNullException(nameof(serviceName));
            }
            ServiceName = serviceName;
            DataProvider = dataProvider ?? throw new ArgumentNullException(nameof(dataProvider));
            HostProvider = hostProvider ?? throw new ArgumentNullException(nameof(hostProvider));
            Messenger = messenger ?? throw new ArgumentNullException(nameof(messenger));
            HostConfig = hostConfig ?? throw new ArgumentNullException(nameof(hostConfig));
            ServiceClientFactory = serviceClientFactory ?? throw new ArgumentNullException(nameof(serviceClientFactory));
            // For a service named "Orders" this gives "Orders.MasterShutdown"; every host of that
            // service publishes and subscribes on the same name.
            MasterShutdownMessage = string.Format(CultureInfo.InvariantCulture, "{0}.MasterShutdown", ServiceName);
        }

        /// <summary>
        /// Returns true if the host is the master for the service.
        /// </summary>
        public bool IsMaster()
        {
            // All rows are loaded and filtered in memory; the service name match ignores case.
            var masterRowCount = DataProvider.GetAll()
                .Count(a => a.HostId == CurrentHostId && a.ServiceName.Equals(ServiceName,StringComparison.OrdinalIgnoreCase) && a.IsMaster);
            // Zero rows and more than one matching master row both count as not master.
            return masterRowCount == 1;
        }

        /// <summary>
        /// Removes this host's entry for the service.
        /// Broadcasts a shutdown message if it was the master so other servers can take over.
        /// </summary>
        public async Task ShutdownAsync()
        {
            Log.TraceBegin();
            // Cleared first so a shutdown message arriving during this method no longer triggers
            // an acquire attempt.
            _running = false;
            JobManager.RemoveJob($"{ServiceName}Monitor");
            // Checked before the delete below, since once the row is gone this would always report
            // false.
            var isMaster = IsMaster();
            await DataProvider.DeleteByHostIdAndServiceNameAsync(CurrentHostId, ServiceName, _ctk);
            if (isMaster)
            {
                OnShutdown?.Invoke();

                // The payload is this host's id, which lets each receiver, including this host,
                // tell whether the message came from itself.
                var publishTask = Messenger.PublishAsync(MasterShutdownMessage, CurrentHostId);
                // Converts seconds to milliseconds, e.g. 5 becomes 5000 ms of waiting at most.
                var timeoutTask = Task.Delay(HostConfig.HostStoppedMessageTimeoutInSeconds * 1000);

                await Task.WhenAny(publishTask, timeoutTask);
                // Any state other than completed, including a faulted publish, logs the warning
                // and the shutdown carries on without awaiting the publish.
                if (publishTask.Status != TaskStatus.RanToCompletion)
                {
                    Log.WarnFormat("Timed out while sending {0} message. Continuing to stop service.", MasterShutdownMessage);
                }
            }
            Log.TraceEnd();
        }

        /// <summary>
        /// Stores an entry into the host config store that identifies this hosts participation in the service.
        /// Tries to become the master for the service and starts monitoring the current master.
        /// </summary>
        public async Task StartupAsync(Action onAcquireMaster, Action onShutdown)
        {
            Log.TraceBegin();
            OnAcquireMaster = onAcquireMaster;
            OnShutdown = onShutdown;
            // Set before the first acquire attempt so messages handled during startup are not
            // ignored.
            _running = true;
            // Uses the default insertIfMissing, so this is the only call that creates the host's
            // row.
            await AcquireMasterServiceAsync();
            Messenger.Subscribe<int>(MasterShutdownMessage, MasterShutdownMessageHandler);
            JobManager.Initialize();
            // The monitor job is named after the service, which is the name ShutdownAsync removes.
            JobManager.AddJob(EnsureMasterIsActive, (a) =>
            {
                // NonReentrant keeps a slow check from overlapping the next run, which fires every
                // ActiveTimeoutInSeconds seconds.
                a.WithName($"{ServiceName}Monitor").NonReentrant().ToRunEvery(HostConfig.ActiveTimeoutInSeconds).Seconds();
            });
            Log.TraceEnd();
        }

        /// <summary>
        /// Removes the master entry if its host is inactive and tries to become the master for the service.
        /// If the master is active it will do nothing.
        /// </summary>
        public void EnsureMasterIsActive()
        {
            var isActive = false;
            // Unlike CreateMasterServiceClient, the name match ignores case; more than one master
            // row makes SingleOrDefault throw.
            var serviceMaster = DataProvider.GetAll().SingleOrDefault(h => h.IsMaster && h.ServiceName.Equals(ServiceName,StringComparison.OrdinalIgnoreCase));
            if (serviceMaster != null)
            {
                var host = HostProvider.GetHosts().SingleOrDefault(h => h.HostId == serviceMaster.HostId);
                // A master whose host is missing from the host list is treated the same as an
                // inactive one.
                isActive = host != null && host.IsActive;
            }

            if (!isActive)
            {
                if (serviceMaster != null)
                {
                    // The stale master's row is deleted outright, so that host must register again
                    // through StartupAsync to take part.
                    DataProvider.DeleteByHostIdAndServiceNameAsync(serviceMaster.HostId, ServiceName, _ctk).GetAwaiter().GetResult();
                }
                // insertIfMissing is false, so a host whose own row is gone does not re-register;
                // the log then shows the old master's id, or blank if none existed.
                if(AcquireMasterServiceAsync(false).GetAwaiter().GetResult())
                {
                    Log.InfoFormat("This host has become the master for the {0} service after HostId {1} became inactive.", ServiceName, serviceMaster?.HostId);
                }
            }
        }

        /// <summary>
        /// Creates a service client to the master for this provider's service.
        /// </summary>
        public T CreateMasterServiceClient<T>() where T : class, IBasicConnection
        {
            return CreateMasterServiceClient<T>(ServiceName);
        }

        /// <summary>
        /// Creates a service client to the master for a service.
        /// </summary>
        public T CreateMasterServiceClient<T>(string serviceName) where T : class, IBasicConnection
        {
            T connection = default(T);
            // This name comparison is ordinal and case-sensitive.
            var masterService = DataProvider.GetAll().SingleOrDefault(h => h.ServiceName == serviceName && h.IsMaster);
            if (masterService != null)
            {
                var host = HostProvider.GetHosts().SingleOrDefault(h => h.HostId == masterService.HostId);
                if (host != null)
                {
                    connection = ServiceClientFactory.CreateServiceClient<T>(host);
                }
            }
            // Stays null when there is no master row or its host is not found, so callers must
            // check for null.
            return connection;
        }

        /// <summary>
        /// Handles a server shutdown message
        /// </summary>
        private ResponseStatus MasterShutdownMessageHandler(IMessage<int> message)
        {
            Log.InfoFormat("MasterShutdownMessageHandler: Received message: {0} - {1}", message.Name, message.Id);

            // Ignores its own broadcast and any message after ShutdownAsync cleared the running
            // flag.
            if (_running && message.TypedContent != HostProvider.CurrentHost.HostId)
            {
                AcquireMasterServiceAsync(false).GetAwaiter().GetResult();
            }
            return ResponseStatus.Success;
        }

        /// <summary>
        /// Manages the service master state.
        /// </summary>
        /// <param name="insertIfMissing">Used when starting to register that a host can act as master.</param>
        private async Task<bool> AcquireMasterServiceAsync(bool insertIfMissing = true)
        {
            Log.TraceBegin();

            bool takeOverMaster = false;
            Log.InfoFormat("1This host is the {0} master.", ServiceName);
            // SingleOrDefault throws if the store holds more than one row for this host and
            // service.
            var serviceHost = DataProvider.GetByHostIdAndServiceName(CurrentHostId, ServiceName).SingleOrDefault();
            // Only the startup path inserts; other callers get false when the row is missing.
            if (serviceHost == null && insertIfMissing)
            {
                Log.InfoFormat("2This host is the {0} master.", ServiceName);
                serviceHost = new ServiceHostData
                {
                    HostId = CurrentHostId,
                    ServiceName = ServiceName
                };
                await DataProvider.InsertAsync(serviceHost, _ctk);
            }

            Log.InfoFormat("3This host is the {0} master.", ServiceName);
            if (serviceHost != null)
            {
                Log.InfoFormat("4This host is the {0} master.", ServiceName);
                // The new row's ServiceHostId is taken from the object after InsertAsync, so the
                // insert is expected to fill it in.
                takeOverMaster = await AcquireMasterServiceAsync(serviceHost.ServiceHostId);
            }

            // Fires on every successful update, so a host that is already master also runs the
            // callback again when this succeeds.
            if (takeOverMaster && OnAcquireMaster != null)
            {
                OnAcquireMaster();
            }

            Log.TraceEnd();
            return takeOverMaster;
        }

        /// <summary>
        /// Tries to flag the given row as master; success is simply the update finishing without a
        /// SqlException.
        /// </summary>
        private async Task<bool> AcquireMasterServiceAsync(int serviceHostId)
        {
            Log.TraceBegin();

            bool isMaster = false;
            try
            {
                await DataProvider.UpdateAsync(new ServiceHostData
                {
                    ServiceHostId = serviceHostId,
                    HostId = CurrentHostId,
                    ServiceName = ServiceName,
                    IsMaster = true,
                }, ServiceHostDataColumns.None,  _ctk);
                
                Log.InfoFormat("This host is the {0} master.", ServiceName);
                isMaster = true;
            }
            catch (SqlException e)
            {
                // The SqlException is logged only at debug level and reported as false rather than
                // thrown.
                Log.Debug("Failed to become the " + ServiceName + " master.", e);
            }
            Log.TraceEnd();
            return isMaster;
        }
    }
}

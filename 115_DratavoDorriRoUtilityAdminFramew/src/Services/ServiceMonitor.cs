/*
 * Watches one Windows service on a background thread, publishes its status changes through the
 * Prism event aggregator, and starts, stops or restarts it on request. One lock object guards the
 * shared request state. The poll thread waits on it for ServicePollRate milliseconds while the
 * service is installed, or indefinitely while it is not, and control requests, Refresh and
 * StopPolling pulse it to wake the thread early. Each request stores a caller token and a target
 * status. Once a poll sees that status, or the opposite steady status, both are cleared and a
 * completion event carries the token back. A restart is a stop whose follow-up start is issued by
 * the poll thread.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.ServiceProcess;
using System.Threading;
using System.Windows;

using Prism.Events;

using log4net;

using Dratavo.DorriRo.Utility.Admin.Framework.Data;
using Dratavo.DorriRo.Utility.Admin.Framework.Events;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Services
{
    public class ServiceMonitor : IDisposable, IServiceMonitor
    {
        /// <summary>
        /// Milliseconds between polls of an installed service. A control request or Refresh cuts
        /// the wait short.
        /// </summary>
        private const int ServicePollRate = 1000;
        /// <summary>
        /// Milliseconds the poll thread waits, still holding the lock, after a restarting service
        /// reports Stopped and before it starts the service again.
        /// </summary>
        private const int RestartDelay = 1000;

        /// <summary>
        /// Serves both for mutual exclusion and for the Wait/PulseAll signalling between the poll
        /// thread and callers.
        /// </summary>
        private readonly object _lock = new object();

        private Thread _thread;
        /// <summary>
        /// Written by StopPolling from another thread and read by the poll loop. Once cleared, it
        /// is never set back.
        /// </summary>
        private volatile bool _running = true;
        private ServiceController _service;
        /// <summary>
        /// Null means the service is not installed. Because it starts as null, the first poll of an
        /// installed service always publishes its status, while a missing service publishes
        /// nothing.
        /// </summary>
        private ServiceControllerStatus? _serviceLastState;
        /// <summary>
        /// The status an outstanding request is waiting for. It is null when no request is in
        /// flight.
        /// </summary>
        private ServiceControllerStatus? _serviceTargetState;
        /// <summary>
        /// The token from the outstanding request, echoed in published events. While it is
        /// non-null, every Can property returns false, so only one request runs at a time.
        /// </summary>
        private volatile object _currentRequestToken;
        private System.Windows.Threading.Dispatcher _dispatcher;
        private EventHandler _shutdownHandler;
        /// <summary>
        /// Stays true from RestartService until the poll thread starts the service again. Meanwhile
        /// status publishing is suppressed and CanStartService is false.
        /// </summary>
        private volatile bool _serviceRestart;

        /// <summary>
        /// A name-to-executable-path cache shared by every instance. ReadServices fills it on first
        /// use and never refreshes it.
        /// </summary>
        private static Dictionary<string, string> _serviceExePaths;

        public ServiceMonitor(string serviceName, IEventAggregator eventAggregator)
        {
            ServiceName = serviceName;
            EventAggregator = eventAggregator;

            // The controller is created even for a service that is not installed. Its status reads
            // then throw InvalidOperationException, which the properties below turn into false or
            // null.
            _service = new ServiceController(serviceName);

            // Stop the monitor thread if the application dispatcher is shut down, otherwise _thread would keep
            // the application from shutting down.
            _dispatcher = Application.Current.Dispatcher;
            // The delegate is kept in a field so Dispose can unsubscribe the same instance.
            _shutdownHandler = (sender, args) => { StopPolling(); };
            _dispatcher.ShutdownStarted += _shutdownHandler;

            _thread = new Thread(PollService) { Name = "ServiceMonitor" };
            _thread.Start();
        }

        /// <summary>
        /// The finalizer passes false, so it neither unsubscribes nor stops polling. Only Dispose()
        /// does that.
        /// </summary>
        ~ServiceMonitor()
        {
            Dispose(false);
        }

        /// <summary>
        /// Uses the same conditions as CanStopService. RestartService sets the restart flag only
        /// after this check passes.
        /// </summary>
        public bool CanRestartService
        {
            get
            {
                try
                {
                    return _currentRequestToken == null && _service.CanStop &&
                        _service.Status == ServiceControllerStatus.Running;
                }
                catch (InvalidOperationException)
                {
                    // service not installed
                    return false;
                }
            }
        }

        public bool CanStartService
        {
            get
            {
                try
                {
                    // The restart check means a manual start cannot be issued between a restart's
                    // stop and the start the poll thread issues itself.
                    return _currentRequestToken == null && _service.Status == ServiceControllerStatus.Stopped && !_serviceRestart;
                }
                catch (InvalidOperationException)
                {
                    // service not installed
                    return false;
                }
            }
        }

        public bool CanStopService
        {
            get
            {
                try
                {
                    return _currentRequestToken == null && _service.CanStop && _service.Status == ServiceControllerStatus.Running;
                }
                catch (InvalidOperationException)
                {
                    // service not installed
                    return false;
                }
            }
        }

        public bool IsInstalled
        {
            // Relies on Status reporting a missing service as null.
            get { return Status != null; }
        }

        public ServiceControllerStatus? Status
        {
            get
            {
                try
                {
                    return _service.Status;
                }
                catch (InvalidOperationException)
                {
                    // service not installed
                    return null;
                }
            }
        }

        public string ServiceExePath
        {
            get
            {
                string path;

                // Because the cache is filled once, a service installed after the first lookup
                // yields an empty string.
                if (!ReadServices().TryGetValue(ServiceName, out path))
                {
                    return String.Empty;
                }

                return path;
            }
        }

        private IEventAggregator EventAggregator { get; set; }

        public string ServiceName { get; private set; }

        public void StartService(object token)
        {
            // Returns without effect when a request is pending, a restart is underway, the service
            // is not Stopped, or it is not installed.
            if (!CanStartService)
            {
                return;
            }

            lock (_lock)
            {
                _currentRequestToken = token;
                _serviceTargetState = ServiceControllerStatus.Running;

                try
                {
                    _service.Start();
                }
                catch
                {
                    // Rolling back the request state on failure lets the Can properties allow new
                    // requests again. The exception still reaches the caller.
                    _currentRequestToken = null;
                    _serviceTargetState = null;
                    throw;
                }

                // break out of polling wait
                Monitor.PulseAll(_lock);
            }
        }

        public void StopService(object token)
        {
            if (!CanStopService)
            {
                return;
            }

            lock (_lock)
            {
                _currentRequestToken = token;
                _serviceTargetState = ServiceControllerStatus.Stopped;

                try
                {
                    _service.Stop();
                }
                catch
                {
                    _currentRequestToken = null;
                    _serviceTargetState = null;
                    // Clearing the restart flag as well means a failed stop issued by
                    // RestartService does not leave the poll thread waiting to restart the
                    // service.
                    _serviceRestart = false;
                    throw;
                }

                // publish pending state to ensure UI is updated before state change is completed
                EventAggregator.GetEvent<ServiceStateChangedEvent>().Publish(new ServiceStatusEvent(ServiceName,
                    ServiceControllerStatus.StopPending, false, _currentRequestToken));

                // break out of polling wait
                Monitor.PulseAll(_lock);
            }
        }

        public void RestartService(object token)
        {
            if (CanRestartService)
            {
                // The flag is set before stopping, so the Stopped status seen by the poll triggers
                // the automatic start rather than completing the request.
                _serviceRestart = true;

                StopService(token);
            }
        }

        /// <summary>
        /// Forces an immediate poll. Apart from a control request, this is the only way to wake a
        /// thread that is waiting indefinitely because the service was not installed.
        /// </summary>
        public void Refresh()
        {
            lock (_lock)
            {
                Monitor.PulseAll(_lock);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path unsubscribes, stops polling and disposes the controller. The
        /// poll thread is signalled but not joined.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _dispatcher.ShutdownStarted -= _shutdownHandler;
                StopPolling();

                _service.Dispose();
            }
        }

        private void PollService()
        {
            // _running is checked only between waits, so StopPolling has to pulse after clearing
            // it for the thread to reach this check.
            while (_running)
            {
                lock (_lock)
                {
                    // Each poll runs under the lock, so a control request and a poll never
                    // interleave.
                    bool installed = UpdateServiceState();

                    try
                    {
                        if (installed)
                        {
                            // check again after the poll interval, or earlier when a request is made to control the service
                            Monitor.Wait(_lock, ServicePollRate);
                        }
                        else
                        {
                            // wait for a request to control the service before checking again
                            Monitor.Wait(_lock);
                        }
                    }
                    catch (SynchronizationLockException)
                    {
                        // ignore, carry on polling
                    }
                    catch (ThreadInterruptedException)
                    {
                        // ignore, carry on polling
                    }
                }
            }
        }

        /// <summary>
        /// Publishes only when the status differs from the last poll, and returns whether the
        /// service is installed. Trace of a stop with token T: StopService publishes StopPending. A
        /// poll that sees Stopped publishes the change with T, finds the target reached, clears the
        /// request, and publishes completion with called false and T.
        /// </summary>
        private bool UpdateServiceState()
        {
            _service.Refresh();

            var status = Status;
            var handle = false;

            if (status != _serviceLastState)
            {
                _serviceLastState = status;

                if (!_serviceRestart)
                {
                    // publish the current state so the UI is updated
                    EventAggregator.GetEvent<ServiceStateChangedEvent>().Publish(new ServiceStatusEvent(ServiceName, status, false,
                        _currentRequestToken));
                }

                if (status != null)
                {
                    if (_serviceRestart)
                    {
                        // waiting for service to shutdown before restarting again - see StopService()
                        if (status == ServiceControllerStatus.Stopped)
                        {
                            // still locked to ensure any requests pending are not actioned before the service is restarted
                            Monitor.Wait(_lock, RestartDelay);

                            // wrap up restart sequence
                            _serviceRestart = false;
                            // Setting the target before Start means that reaching Running later
                            // completes the request with the token stored by StopService.
                            _serviceTargetState = ServiceControllerStatus.Running;

                            _service.Start();

                            // update state again to keep going
                            return UpdateServiceState();
                        }
                    }
                    else
                        if (_serviceTargetState != null)
                        {
                            // Set only on the preemption path and reported as the completion
                            // event's third argument.
                            var called = false;
                            // Captured before the request is cleared, so the completion event
                            // still carries its token.
                            var requestToken = _currentRequestToken;

                            if (_serviceTargetState == status)
                            {
                                // target state reached, reset target state and token
                                _currentRequestToken = null;
                                _serviceTargetState = null;
                                handle = true;
                            }
                            else
                                if ((_serviceTargetState == ServiceControllerStatus.Running && status == ServiceControllerStatus.Stopped) ||
                                    (_serviceTargetState == ServiceControllerStatus.Stopped && status == ServiceControllerStatus.Running))
                                {
                                    // target state preempted by opposing request (start then stop / stop then start request), e.g. start request received when
                                    // service is already stopping in response to a previous stop request, reset current request so pending state doesn't
                                    // appear.
                                    _currentRequestToken = null;
                                    // Example: a stop targeted Stopped but the poll sees Running,
                                    // so the request ends without reaching its target.
                                    handle = true;
                                    called = true;
                                    _serviceTargetState = null;
                                }

                            if (handle)
                            {
                                // state changed, publish completion state so subscribers can handle anything that should only happen once
                                EventAggregator.GetEvent<ServiceStateChangeCompletedEvent>().Publish(new ServiceStatusEvent(ServiceName, status,
                                    called, requestToken));
                            }
                        }
                }
            }

            // keep polling while the service is installed
            return status != null;
        }

        private void StopPolling()
        {
            // Nulling _thread makes later calls no-ops, since both dispatcher shutdown and Dispose
            // call this.
            if (_thread != null)
            {
                _running = false;
                lock (_lock)
                {
                    // break out of wait
                    Monitor.PulseAll(_lock);
                }

                _thread = null;
            }
        }

        /// <summary>
        /// PathName has quotes trimmed only at its ends. "C:\Svc\a.exe" becomes C:\Svc\a.exe, but a
        /// quoted path followed by arguments keeps its inner closing quote. A missing PathName
        /// becomes an empty string.
        /// </summary>
        private static Dictionary<string, string> ReadServices()
        {
            if (_serviceExePaths == null)
            {
                _serviceExePaths = new Dictionary<string, string>();
                var query = "SELECT * FROM Win32_Service";

                using (var searcher = new ManagementObjectSearcher(query))
                {
                    var services = searcher.Get();
                    foreach (var service in services)
                    {
                        var name = service["Name"] as string;
                        var path = (service["PathName"] as string) ?? string.Empty;

                        // Indexer assignment lets a repeated name overwrite the earlier entry
                        // instead of throwing.
                        _serviceExePaths[name] = path.Trim('"');
                    }
                }
            }

            return _serviceExePaths;
        }

    }
}

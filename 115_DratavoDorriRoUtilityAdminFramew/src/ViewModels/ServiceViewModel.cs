/*
 * Wraps a service monitor for data binding: it exposes the monitor's install and start, stop and
 * restart flags, builds a display string from a resource keyed by the monitor's status, and turns
 * three commands into monitor calls. Nothing updates on its own. A caller must call Refresh, which
 * refreshes the monitor and then raises change notifications for every exposed property so
 * bindings read them again. Command failures appear in a message box instead of propagating.
 * Disposing the view model disposes the monitor if the monitor implements IDisposable.
 */
using System;
using System.Globalization;
using System.Windows;
using Dratavo.DorriRo.Utility.Admin.Framework.Data;
using Dratavo.DorriRo.Utility.Admin.Framework.Properties;
using Dratavo.DorriRo.Utility.Admin.Framework.Services;
using Prism.Commands;

namespace Dratavo.DorriRo.Utility.Admin.Framework.ViewModels
{
    public class ServiceViewModel : NotifyPropertyChangedBase, IDisposable
    {
        /// <summary>
        /// Shown ahead of the bracketed status text in ServiceState.
        /// </summary>
        private readonly string _displayName;

        public ServiceViewModel(IServiceMonitor serviceMonitor, string displayName)
        {
            _displayName = displayName;
            ServiceMonitor = serviceMonitor;

            StartServiceCommand = new DelegateCommand(OnStartService);
            StopServiceCommand = new DelegateCommand(OnStopService);
            RestartServiceCommand = new DelegateCommand(OnRestartService);
        }

        ~ServiceViewModel()
        {
            // Passes false so the finalizer never touches the monitor; only the public Dispose
            // releases it.
            Dispose(false);
        }

        public IServiceMonitor ServiceMonitor { get; private set; }

        public bool CanRestartService
        {
            get { return ServiceMonitor.CanRestartService; }
        }

        public bool CanStartService
        {
            get { return ServiceMonitor.CanStartService; }
        }

        public bool CanStopService
        {
            get { return ServiceMonitor.CanStopService; }
        }

        public bool IsInstalled
        {
            get { return ServiceMonitor.IsInstalled; }
        }

        public string ServiceState
        {
            get
            { 
                // Looks up a resource named "Service" plus the status enum name, e.g. a status of
                // Running reads key "ServiceRunning" and gives "Name [text]". A missing key makes
                // GetString return null, which formats as an empty bracket.
                string serviceStatus;

                try
                {
                    if (ServiceMonitor.IsInstalled)
                    {

                        string statusKey = "Service" + ServiceMonitor.Status.ToString();
                        serviceStatus = Resources.ResourceManager.GetString(statusKey, CultureInfo.CurrentCulture);
                    }
                    else
                    {
                        serviceStatus = Resources.ServiceNotInstalled;
                    }
                }
                catch(InvalidOperationException)
                {
                    // An InvalidOperationException from reading IsInstalled or Status becomes the
                    // Error text rather than failing the binding.
                    serviceStatus = Resources.Error;
                }
                return string.Format(CultureInfo.CurrentCulture, "{0} [{1}]", _displayName, serviceStatus);
            }
        }
        public DelegateCommandBase StartServiceCommand { get; private set; }
        public DelegateCommandBase StopServiceCommand { get; private set; }
        public DelegateCommandBase RestartServiceCommand { get; private set; }

        public void Refresh()
        {
            // The monitor must refresh first so the notifications below make bindings read fresh
            // values.
            ServiceMonitor.Refresh();
            NotifyProperties();
        }

        public void Dispose()
        {
            Dispose(true);
            // The monitor has already been released, so finalization is not needed.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The monitor is disposed only when its runtime type implements IDisposable;
                // otherwise nothing happens.
                var disposableServiceMonitor = ServiceMonitor as IDisposable;
                disposableServiceMonitor?.Dispose();
            }            
        }

        private void NotifyProperties()
        {
            NotifyPropertyChanged(() => IsInstalled);
            NotifyPropertyChanged(() => CanStartService);
            NotifyPropertyChanged(() => CanStopService);
            NotifyPropertyChanged(() => CanRestartService);
            NotifyPropertyChanged(() => ServiceState);
        }

        private void OnStartService()
        {
            try
            {
                // The monitor receives this view model along with the call.
                ServiceMonitor.StartService(this);
            }
            catch (Exception ex)
            {
                // GetBaseException reduces wrapped failures to the innermost cause, whose message
                // is shown in an error box owned by the main window.
                MessageBox.Show(Application.Current.MainWindow, ex.GetBaseException().Message, Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void OnStopService()
        {
            try
            {
                ServiceMonitor.StopService(this);
            }
            catch (Exception ex)
            {
                MessageBox.Show(Application.Current.MainWindow, ex.GetBaseException().Message, Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void OnRestartService()
        {
            try
            {
                ServiceMonitor.RestartService(this);
            }
            catch (Exception ex)
            {
                MessageBox.Show(Application.Current.MainWindow, ex.GetBaseException().Message, Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}

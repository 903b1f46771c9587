/*
 * Reports whether a Windows service exists and is running by reading its status through
 * ServiceController. Each property access opens a new controller and queries again, so results are
 * never cached. Any exception while reading the status counts as not installed.
 */
using System.ServiceProcess;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Tests
{
    public class WindowsServiceTest
    {
        public WindowsServiceTest(string serviceName)
        {
            ServiceName = serviceName;
        }

        public string ServiceName { get; private set; }

        public bool IsInstalled
        {
            get
            {
                // Reading any status, including Stopped, counts as installed.
                return TryGetServiceStatus(out ServiceControllerStatus _);
            }
        }

        public bool IsRunning
        {
            get
            {
                // Only Running counts; pending states such as StartPending report false.
                return TryGetServiceStatus(out var status) && status == ServiceControllerStatus.Running;
            }
        }

        private bool TryGetServiceStatus(out ServiceControllerStatus status)
        {
            // The out value must be set before the try, because the catch paths return without
            // reading a status.
            status = ServiceControllerStatus.Stopped;
            try
            {
                using var serviceController = new ServiceController(ServiceName);
                status = serviceController.Status;
            }
            catch (InvalidOperationException)
            {
                // ServiceController raises InvalidOperationException when no service has that
                // name.
                return false;
            }
            catch (Exception)
            {
                // other exceptions also mean the status could not be read
                return false;
            }

            return true;
        }
    }
}

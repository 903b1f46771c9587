using System.ServiceProcess;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Data;

public class ServiceStatusEvent
{
    public ServiceStatusEvent(string serviceName, ServiceControllerStatus? status, bool failed, object requestToken)
    {
        ServiceName = serviceName;
        Status = status;
        Failed = failed;
        RequestToken = requestToken;
    }

    public string ServiceName { get; }

    /// <summary>Null when the service is not installed.</summary>
    public ServiceControllerStatus? Status { get; }

    public bool Failed { get; }

    /// <summary>The token the requester passed to StartService/StopService/RestartService.</summary>
    public object RequestToken { get; }
}

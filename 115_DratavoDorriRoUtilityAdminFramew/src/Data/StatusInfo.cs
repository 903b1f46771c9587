namespace Dratavo.DorriRo.Utility.Admin.Framework.Data;

/// <summary>
/// State of one health check or action shown by a StatusControl.
/// </summary>
public class StatusInfo
{
    public StatusInfo()
    {
    }

    public StatusInfo(StatusState statusState, Exception exception = null)
    {
        StatusState = statusState;
        Exception = exception;
    }

    public StatusState StatusState { get; set; }

    public Exception Exception { get; set; }

    public bool IsTestRunning => StatusState == StatusState.Working;
}

namespace Dratavo.DorriRo.Utility.Admin.Framework.Data;

public enum StatusState
{
    None,
    Working,
    Success,
    Warning,
    Failed,
    Error,

    // Other names of the states above, as the pages name them.
    Running = Working,
    Succeeded = Success,
    Healthy = Success
}

namespace Dratavo.DorriRo.Utility.Admin.Framework.Exceptions;

/// <summary>The checked component is not configured; the health check shows no state.</summary>
public class NotConfiguredException : Exception
{
    public NotConfiguredException(string message) : base(message)
    {
    }
}

namespace Dratavo.DorriRo.Utility.Admin.Framework.Data;

public class ProgressResult
{
    public int Progress { get; set; }

    public Exception Error { get; set; }
}

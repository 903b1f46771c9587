namespace Dratavo.DorriRo.Utility.Admin.Framework.Data;

/// <summary>
/// One step run by the progress window: the status text shown while it runs, the work, and the
/// progress percentage reached when it is done.
/// </summary>
public class ProgressAction
{
    public string Status { get; set; }

    public Action Action { get; set; }

    public int NextProgressStep { get; set; }
}

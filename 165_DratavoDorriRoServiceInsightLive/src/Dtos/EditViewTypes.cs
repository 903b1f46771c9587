namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds.Dtos
{
    /// <summary>
    /// The edit that lv_RenameView applies to a session (@Type).
    /// </summary>
    public enum EditViewTypes
    {
        Rename = 1
    }
}

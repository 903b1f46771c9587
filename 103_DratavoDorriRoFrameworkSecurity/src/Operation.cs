namespace Dratavo.DorriRo.Framework.Security
{
    /// <summary>
    /// The change a published update message reports.
    /// </summary>
    public enum Operation
    {
        Add,
        Edit,
        Delete
    }
}

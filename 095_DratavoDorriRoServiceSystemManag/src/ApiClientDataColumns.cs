namespace Dratavo.DorriRo.Service.SystemManagement.Database.Interface
{
    /// <summary>
    /// The updatable columns of an API client, as flags naming the columns an update leaves alone.
    /// </summary>
    [System.Flags]
    public enum ApiClientDataColumns
    {
        None = 0,
        ClientSecret = 1,
    }
}

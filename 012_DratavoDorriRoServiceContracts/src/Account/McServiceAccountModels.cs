namespace Dratavo.DorriRo.Service.Contracts.Account
{
    /// <summary>
    /// The device-server service account; an empty user name means none is set.
    /// </summary>
    public class McServiceCredentialModel
    {
        public string UserName { get; set; }
    }

    /// <summary>
    /// A session of the device-server service account.
    /// </summary>
    public class McServiceSessionModel
    {
        public string AuthToken { get; set; }
    }
}

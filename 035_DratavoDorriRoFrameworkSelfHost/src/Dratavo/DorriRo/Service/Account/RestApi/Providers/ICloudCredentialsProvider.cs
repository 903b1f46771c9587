namespace Dratavo.DorriRo.Service.Account.RestApi.Providers
{
    /// <summary>
    /// Gives the map service credentials handed to find-device clients.
    /// </summary>
    public interface ICloudCredentialsProvider
    {
        Task<string> GetKey(bool forceRefresh);

        string GetClientId();
    }
}

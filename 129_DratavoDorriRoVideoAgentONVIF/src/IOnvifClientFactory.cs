/*
 * Declares the asynchronous entry point that produces an OnvifClient from a URL, credentials and a
 * flag for ignoring certificate errors.
 */
namespace Dratavo.DorriRo.VideoAgent.ONVIF;

public interface IOnvifClientFactory
{
    Task<OnvifClient> CreateOnvifClientAsync(string url,
                                             string username,
                                             string password,
                                             bool ignoreCertificateErrors);
}

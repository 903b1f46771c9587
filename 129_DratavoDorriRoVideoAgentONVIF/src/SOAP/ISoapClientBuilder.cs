/*
 * Abstracts the creation of typed WCF SOAP proxies so that service factories can request one by
 * contract and client type.
 */
using System.ServiceModel;

namespace Dratavo.DorriRo.VideoAgent.ONVIF.SOAP;

public interface ISoapClientBuilder
{
    /// <summary>
    /// TClientBase must be a ClientBase over TInterface that also implements it, so the built proxy
    /// can be returned as the contract itself.
    /// </summary>
    TInterface BuildClient<TInterface, TClientBase>(string url,
                                                    bool ignoreCertificateErrors,
                                                    TimeSpan? legacyAuthenticationOffset = null,
                                                    string username = null,
                                                    string password = null)
        where TInterface : class
        where TClientBase : ClientBase<TInterface>, TInterface;
}

/*
 * Lists ICE servers for Coturn, each with a URL, key, optional key expiry, time-to-live and
 * credential type.
 */
using System;
using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.Entities.Services;

public class CoturnConfiguration
{
    public IceServerConfiguration[] IceServers { get; set; }
}

public class IceServerConfiguration
{
    public string Url { get; set; }
    public string Key { get; set; }
    public DateTime? KeyExpiration { get; set; }
    /// <summary>
    /// Defaults to 3600 when the source leaves it unset.
    /// </summary>
    public int Ttl { get; set; } = 3600;
    public IceCredentialType CredentialType { get; set; }
}

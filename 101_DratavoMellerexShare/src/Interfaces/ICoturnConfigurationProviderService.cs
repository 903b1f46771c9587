namespace Dratavo.Mellerex.Share.Interfaces
{
    using System.Collections.Generic;
    using INTEROP = Dratavo.DorriRo.Chat.InterServerMessaging;
    using MODEL = Dratavo.Mellerex.Share.Model.Configuration;

    /// <summary>
    /// Provides the methods to fetch Coturn(IceServer) configuration from different source.
    /// </summary>
    public interface ICoturnConfigurationProviderService
    {
        List<MODEL.IceServerSettingContract> GetLocalCachedIceServersConfiguration(string userId);
    }
}

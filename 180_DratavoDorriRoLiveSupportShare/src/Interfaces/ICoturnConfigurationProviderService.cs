/*
 * Contract that returns the locally cached ICE server settings for a user id, synchronously and
 * without a Task.
 */
using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;
using System.Collections.Generic;

namespace Dratavo.DorriRo.LiveSupport.Share.Interfaces
{
    public interface ICoturnConfigurationProviderService
    {
        List<IceServerSettingContract> GetLocalCachedIceServersConfiguration(string userId);
    }
}

/*
 * Declares lookups that map an int or string id to a server id, with the returned bool reporting
 * whether one was found.
 */
namespace Dratavo.DorriRo.LiveSupport.Integration.Common
{
    public interface IMellerexServerIdProvider
    {
        bool TryGetMellerexServerIdByLandanixId(int landanixId, out string mellerexServerId);
        bool TryGetMellerexServerIdByXdsId(string xdsId, out string mellerexServerId);
    }
}

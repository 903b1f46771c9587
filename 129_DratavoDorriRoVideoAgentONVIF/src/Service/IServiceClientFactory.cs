/*
 * Defines the two asynchronous lookups that return a media or PTZ service wrapper for the given
 * credentials, or null when none is available.
 */
using Dratavo.DorriRo.VideoAgent.ONVIF.Service.Media;
using Dratavo.DorriRo.VideoAgent.ONVIF.Service.PTZ;

namespace Dratavo.DorriRo.VideoAgent.ONVIF.Service;

interface IServiceClientFactory
{
    Task<MediaService?> CreateMediaServiceClient(string username, string password);
    Task<PtzService?> CreatePtzServiceClient(string username, string password);
}

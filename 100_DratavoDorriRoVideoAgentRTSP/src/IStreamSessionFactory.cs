/*
 * Declares how callers get stream sessions: one from a fixed URI string, or an adaptive one from a
 * URI provider plus stream parameters.
 */
using System.Net;

using Dratavo.DorriRo.VideoAgent.Contracts.Models.Streaming;

namespace Dratavo.DorriRo.VideoAgent.RTSP
{
    public interface IStreamSessionFactory
    {
        IStreamSession CreateStreamSession(
            string uri,
            NetworkCredential credential);

        IAdaptiveStreamSession CreateAdaptiveStreamSession(
            IRtspUriProvider uriProvider,
            NetworkCredential credential,
            StreamParameters streamParameters);
    }
}

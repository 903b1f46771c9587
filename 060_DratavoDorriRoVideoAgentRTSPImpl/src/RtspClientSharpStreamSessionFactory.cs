/*
 * Builds stream sessions with loggers from the injected logger factory: a BasicRtspStreamSession
 * for a fixed URI, or an AdaptiveRtspStreamSession that resolves its URI through the given
 * provider and parameters.
 */
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.Streaming;
using System.Net;

namespace Dratavo.DorriRo.VideoAgent.RTSP.Implementation
{
    public class RtspClientSharpStreamSessionFactory : IStreamSessionFactory
    {
        private readonly ILoggerFactory _loggerFactory;

        public RtspClientSharpStreamSessionFactory(ILoggerFactory loggerFactory)
        {
            _loggerFactory = loggerFactory;
        }

        public IStreamSession CreateStreamSession(string uri, NetworkCredential? credential)
        {
            return new BasicRtspStreamSession(_loggerFactory.CreateLogger<BasicRtspStreamSession>(), uri, credential);
        }

        public IAdaptiveStreamSession CreateAdaptiveStreamSession(IRtspUriProvider uriProvider, NetworkCredential? credential, StreamParameters streamParameters)
        {
            // The adaptive session also receives the logger factory itself, because it creates a
            // new inner basic session, with its own logger, on every setup.
            return new AdaptiveRtspStreamSession(_loggerFactory.CreateLogger<AdaptiveRtspStreamSession>(), _loggerFactory, uriProvider, credential, streamParameters);
        }
    }
}

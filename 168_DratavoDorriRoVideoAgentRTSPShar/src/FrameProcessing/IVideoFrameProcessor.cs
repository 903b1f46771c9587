/*
 * Defines the contract that turns one RTSP client data event into zero or more stream frame
 * messages.
 */
using System.Collections.Generic;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.Streaming;
using SharpRTSPClient.Events;

namespace Dratavo.DorriRo.VideoAgent.RTSP.SharpRtsp.FrameProcessing;
internal interface IVideoFrameProcessor
{
    public IEnumerable<StreamFrameMessage> ProcessVideoFrames(SimpleDataEventArgs simpleDataEventArgs);
}

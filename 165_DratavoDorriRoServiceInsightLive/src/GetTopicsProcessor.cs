/*
 * Answers a "GetTopics" message by sending the provider only its filter, wrapped in a fresh
 * message and serialized to JSON, together with the platform and MC ids. It then copies the
 * returned topic set back onto the message and replies OK.
 */
using System;
using System.Threading.Tasks;
using Dratavo.DorriRo.Service.Insight.LiveView.Xds.Models;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds;

internal class GetTopicsProcessor : LiveViewMessageProcessorBase
{
    #region Data Members

    private ILiveViewDataProvider dataProvider;

    #endregion

    #region Lifetime

    public GetTopicsProcessor(ILiveViewDataProvider dataProvider)
    {
        this.dataProvider = dataProvider;
    }

    #endregion

    #region ILiveViewMessageProcessor

    public override string MessageType => "GetTopics";

    public override async Task Process(LiveViewMessage message)
    {
        ArgumentNullException.ThrowIfNull(message);

        Logger.InfoFormat("{0}: LiveView service GetTopics()", message.Connection);
        var subMessage = new LiveViewMessage { Filter = message.Filter };
        // Reading MCId.Value requires the message to carry an MC id before any query runs.
        var response = LiveViewMessage.FromJson(LiveViewMessage.HandleXml(await dataProvider.GetTopics(subMessage.ToJson(),
      message.PlatformId, message.MCId.Value)));
        message.TopicSet = response.TopicSet;

        message.SendOkResponse();
    }

    #endregion
}

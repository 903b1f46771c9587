/*
 * Routes each incoming live-view message to the processor registered for its type. It first checks
 * a permission for the shared-topic message types. Processors are indexed once, at construction,
 * by their MessageType. Failures while processing are logged, and for request-mode messages on a
 * connection the exception text is sent back as the reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.DorriRo.Framework.Security.UserAccessControl;
using Dratavo.DorriRo.Service.Insight.LiveView.Xds.Models;
using log4net;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds;

internal class LiveViewMessageHandler : ILiveViewMessageHandler
{
    private readonly Dictionary<string, ILiveViewMessageProcessor> _processors;
    private readonly IAccessControlService _accessControlService;
    private readonly ILog _logger = LogManager.GetLogger(typeof(ILiveViewService).Namespace + ".LiveViewService");

    private readonly List<string> _sharedTopicMessageTypes = new()
    {
        "GetShTopBndLst",
        "GetShTopBnd",
        "DeleteShTopBnd",
        "SaveShTopBnd"
    };

    internal LiveViewMessageHandler(IEnumerable<ILiveViewMessageProcessor> processors, IAccessControlService accessControlService)
    {
        // ToDictionary throws ArgumentException if two processors report the same MessageType.
        _processors = processors.ToDictionary(p => p.MessageType);
        _accessControlService = accessControlService;
    }

    public async Task Process(LiveViewMessage message)
    {
        ArgumentNullException.ThrowIfNull(message);
        
        if (_processors.TryGetValue(message.Type, out var processor))
        {
            try
            {
                // Only the four listed types need the ManageSharedTopicAccess check. A denied user
                // gets an "Unauthorized" reply and the processor is never called.
                if (_sharedTopicMessageTypes.Contains(message.Type)
                    && !await _accessControlService.IsUserAllowed(message.GetUserClaimIdentity(), 
                        "ManageSharedTopicAccess"))
                {
                    message.SendResponse("Unauthorized");
                    return;
                }
                    
                await processor.Process(message);
            }
            catch (Exception ex)
            {
                // Errors thrown by the access check are caught here too. Messages that are not
                // requests, or have no connection, get no reply.
                _logger.ErrorFormat("LiveView: Error processing message {0} on connection {1}. {2}", message.Type, message.Connection, ex);
                    
                // not able to process the message
                if (message.Connection != null && message.Mode == "req")
                {
                    // exception, we can't process the topics
                    message.SendResponse(ex.Message);
                }
            }
        }
        else
        {
            // This throw sits outside the try, so an unknown type is not logged here and reaches
            // the caller.
            throw new InvalidOperationException("Unknown message type " + message.Type);
        }
    }
}

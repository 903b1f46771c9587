using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Dratavo.Mellerex.ParticipantService.Interfaces;
using Dratavo.Mellerex.ParticipantService.Models.Messages;
using Dratavo.Mellerex.ParticipantService.Models.Messages.ClientMessageRedirect;
using Dratavo.Mellerex.Share.Exceptions;
using Dratavo.Mellerex.Share.InterServerInternalMessaging.Interfaces;
using Dratavo.Mellerex.Share.InterServerInternalMessaging.Models.EventArgs;
using Dratavo.Mellerex.Share.InterServerInternalMessaging.Models.Messages.Internal;
using Dratavo.Mellerex.Share.InterServerInternalMessaging.Models.Messages.Internal.SupportRequestMessaging;
using Dratavo.Mellerex.SignalingService.Common.Interfaces;
using Dratavo.Mellerex.SupportRequestService.Common.InterServerInternalMessaging.Interfaces;
using Dratavo.Mellerex.SupportRequestService.Common.Models.Local;
using Dratavo.Mellerex.SupportRequestService.Common.Models.Message.SupportRequest;
using Dratavo.Mellerex.SupportRequestService.Implementation.Interfaces;
using Dratavo.DorriRo.Chat.InterServerMessaging;
using System;
using System.Text.Json;

namespace Dratavo.Mellerex.SupportRequestService.Host.Common.BackgroundServices
{
    internal static partial class SupportRequestMessagesBackgroundServiceLog
    {
        [LoggerMessage(Message = "Start listening for support request messages")]
        internal static partial void LogStartListeningForSupportRequestMessages(this ILogger logger, LogLevel logLevel);

        [LoggerMessage(Message = "Error on {handlerName}", Level = LogLevel.Error)]
        internal static partial void LogErrorOnHandler(this ILogger logger, string handlerName, Exception exception);
    }
}

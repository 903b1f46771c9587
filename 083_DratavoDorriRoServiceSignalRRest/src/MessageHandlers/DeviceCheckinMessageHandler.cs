/*
 * Turns device check-in results into notification messages for topic handlers. Handle throws on
 * null content and ignores content without a NewValue. Otherwise the check-in result picks either
 * a failure notification or a completion notification, which is handed to TryDeliverMessage in the
 * base class. The status is Handled only when at least one topic handler accepted the
 * notification.
 */
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Messaging;
using Dratavo.DorriRo.Framework.RestApi.Models;
using Dratavo.DorriRo.Service.Contracts.Device;
using Dratavo.DorriRo.Service.Contracts.SignalR;
using Dratavo.DorriRo.Service.SignalR.RestApi.TopicHandlers;

namespace Dratavo.DorriRo.Service.SignalR.RestApi.MessageHandlers
{
    /// <summary>
    /// A message handler for "Device.Checkin.Completed" messages which triggers a notifications
    /// to the SignalR clients which are subscribed to the corresponding topics.
    /// </summary>
    internal class DeviceCheckinMessageHandler : BaseMessageHandler<OperationMessageContent<DeviceCheckinResult>>
    {
        /// <summary>
        /// Sent as ErrorCode in every failure notification; the specific detail travels in
        /// ErrorDescription.
        /// </summary>
        internal const int DefaultErrorCode = 1;

        #region Public Properties

        /// <inheritdoc cref="BaseMessageHandler{T}.ExpectedMessageName" />
        public override string ExpectedMessageName => "Device.Checkin.Completed";

        #endregion Public Properties

        #region Constructors

        public DeviceCheckinMessageHandler(IEnumerable<ITopicHandler> topicHandlers)
            : base(topicHandlers)
        {
        }

        #endregion Constructors


        #region Helper methods

        /// <inheritdoc cref="BaseMessageHandler{T}.Handle" />
        protected override ResponseStatus Handle(OperationMessageContent<DeviceCheckinResult> message)
        {
            Log.TraceBegin();
            if (message == null)
            {
                // Null content throws, unlike a missing NewValue, which only yields NotHandled.
                throw new ArgumentNullException(nameof(message));
            }

            var status = ResponseStatus.NotHandled;
            // Content with no NewValue has nothing to report, so it is returned as NotHandled
            // rather than treated as an error.
            if (message.NewValue != null)
            {
                status = HandleInternal(message) ? ResponseStatus.Handled : ResponseStatus.NotHandled;
            }

            Log.TraceEnd();
            return status;
        }

        private bool HandleInternal(OperationMessageContent<DeviceCheckinResult> message)
        {
            Log.TraceBegin();

            // Only Failed takes the failure path; Forced, Scheduled and any other result value
            // build a completion notification.
            var result = message.NewValue.Result != Contracts.Device.DeviceCheckinResultType.Failed
                                                                    ? HandleSucceeded(message)

                                                                    : HandleFailed(message);

            Log.TraceEnd();
            return result;
        }

        private bool HandleSucceeded(OperationMessageContent<DeviceCheckinResult> message)
        {
            Log.TraceBegin();
            var messageToDeliver =  new CheckinActionCompleted
                                    {
                                         DeviceId = message.NewValue.DeviceId,
                                         Result = GetActionResult(message.NewValue.Result),
                                         CheckinTimeUtc = message.NewValue.LastCheckinTime,
                                         UserInfoPublicId = message.UserId
                                    };

            // False when no topic handler accepted the message, which Handle turns into
            // NotHandled.
            var result = TryDeliverMessage(messageToDeliver);
            Log.TraceEnd();
            return result;
        }

        private bool HandleFailed(OperationMessageContent<DeviceCheckinResult> message)
        {
            Log.TraceBegin();
            // The failure notification carries no check-in time, only the fixed code and the
            // result's description.
            var messageToDeliver =  new CheckinActionFailed
                                    {
                                        DeviceId = message.NewValue.DeviceId,
                                        ErrorCode = DefaultErrorCode,
                                        ErrorDescription = message.NewValue.Description,
                                        UserInfoPublicId = message.UserId
                                    };

            var result = TryDeliverMessage(messageToDeliver);
            Log.TraceEnd();
            return result;
        }

        #endregion Helper methods


        #region Private Methods

        /// <summary>
        /// Forced maps to Completed and Scheduled stays Scheduled; any other value keeps the
        /// initial Scheduled.
        /// </summary>
        private static CheckinActionResult GetActionResult(DeviceCheckinResultType deviceCheckinResult)
        {
            CheckinActionResult actionResult = CheckinActionResult.Scheduled;
            switch(deviceCheckinResult)
            {
                case DeviceCheckinResultType.Forced:
                    actionResult = CheckinActionResult.Completed;
                    break;
                case DeviceCheckinResultType.Scheduled:
                    actionResult = CheckinActionResult.Scheduled;
                    break;
            }
            return actionResult;
        }

        #endregion Private Methods

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(DeviceCheckinMessageHandler));
    }
}

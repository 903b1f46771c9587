namespace Dratavo.DorriRo.Framework.RestApi.Controllers
{
    using System;
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Mvc;
    using Dratavo.DorriRo.Framework.Messaging;

    /// <summary>
    /// Receives the messages other hosts publish (see RestMessageTransport) and hands them to the
    /// messengers of the services hosted in this process.
    /// </summary>
    [Route("messages")]
    [Authorize]
    public class RestMessageController : BasicController
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RestMessageController"/> class.
        /// </summary>
        /// <param name="messengerRegistry">The messengers of this process.</param>
        public RestMessageController(IMessengerRegistry messengerRegistry)
        {
            this.MessengerRegistry = messengerRegistry ?? throw new ArgumentNullException(nameof(messengerRegistry));
        }

        private IMessengerRegistry MessengerRegistry { get; }

        /// <summary>
        /// Hands the message to the messengers of this process.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns>What the messengers did with it.</returns>
        [HttpPost]
        [Route("")]
        public ResponseStatus SendMessage([FromBody] Message<object> message)
        {
            return this.MessengerRegistry.HandleMessage(message);
        }
    }
}

namespace Dratavo.DorriRo.Framework.Messaging
{
    /// <summary>
    /// The messengers of the services hosted in this process.
    /// </summary>
    public interface IMessengerRegistry
    {
        void RegisterMessengerByService(string serviceName, IMessenger messenger);

        /// <summary>
        /// Hands a message that came from a transport to every registered messenger except the
        /// one that published it, which has already handled it.
        /// </summary>
        ResponseStatus HandleMessage(Message<object> message);
    }
}

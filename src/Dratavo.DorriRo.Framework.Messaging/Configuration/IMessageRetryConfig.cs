namespace Dratavo.DorriRo.Framework.Messaging.Configuration
{
    /// <summary>
    /// How often a message that could not be delivered is sent again.
    /// </summary>
    public interface IMessageRetryConfig
    {
        int RetryCount { get; }

        int RetryIntervalInMilliseconds { get; }
    }
}

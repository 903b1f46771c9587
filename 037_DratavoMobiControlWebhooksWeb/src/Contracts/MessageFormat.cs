namespace Dratavo.MobiControl.Webhooks.Web.Contracts
{
    /// <summary>
    /// Represents the format of a webhook message payload.
    /// </summary>
    public enum MessageFormat
    {
        /// <summary>
        /// The payload is formatted using JSON (JavaScript Object Notation).
        /// </summary>
        JSON = 1,

        /// <summary>
        /// The payload is formatted using XML (eXtensible Markup Language).
        /// </summary>
        XML,

        /// <summary>
        /// The name callers use for <see cref="JSON"/>.
        /// </summary>
        json = JSON
    }
}

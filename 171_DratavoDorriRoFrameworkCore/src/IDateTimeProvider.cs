namespace Dratavo.DorriRo.Framework.Core
{
    /// <summary>
    /// Represents a current date/time provider.
    /// </summary>
    public interface IDateTimeProvider
    {
        /// <summary>
        /// Gets the UTC time.
        /// </summary>
        DateTime UtcNow { get; }

        /// <summary>
        /// Gets the local time.
        /// </summary>
        DateTime Now { get; }
    }
}

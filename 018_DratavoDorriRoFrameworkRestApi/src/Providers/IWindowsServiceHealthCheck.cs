namespace Dratavo.DorriRo.Framework.RestApi.Providers
{
    /// <summary>
    /// Defines an instance for <see cref="IWindowsServiceHealthCheck"/>.
    /// </summary>
    public interface IWindowsServiceHealthCheck : IHealthCheck
    {
        /// <summary>
        /// Gets the name of the Windows service.
        /// </summary>
        string Name { get; }
    }
}

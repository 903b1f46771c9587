/*
 * Supplies the configuration provider to use for a given group id.
 */
namespace Dratavo.DorriRo.Framework.Configuration.Providers
{
    public interface IConfigurationProviderContainer
    {
        IConfigurationProvider GetConfigurationProvider(int groupId);
    }
}

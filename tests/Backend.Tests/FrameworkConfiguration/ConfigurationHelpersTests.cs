using Dratavo.DorriRo.Framework.Configuration;
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Xunit;

namespace Backend.Tests.FrameworkConfiguration;

public class ConfigurationHelpersTests
{
    [Fact]
    public void EncryptedSettingNamesAreListedAcrossTypes()
    {
        var names = ConfigurationSettingAttributeHelper.GetEncryptedSettingNames(
            new[] { typeof(DefaultConfigurationProviderTests.SampleSettings), typeof(AttachmentServiceConfig) });

        Assert.Equal(new[] { "Sample.Secret" }, names);
    }

    [Fact]
    public void ContainerGivesTheProviderOfTheGroup()
    {
        var store = new FakeSettingsDataProvider();
        var group5 = new DefaultConfigurationProvider(store, null, 5, null);
        var container = new ConfigurationProviderContainer(new[] { new DefaultConfigurationProvider(store, null, 4, null), group5 });

        Assert.Same(group5, container.GetConfigurationProvider(5));
        Assert.Throws<InvalidOperationException>(() => container.GetConfigurationProvider(6));
    }
}

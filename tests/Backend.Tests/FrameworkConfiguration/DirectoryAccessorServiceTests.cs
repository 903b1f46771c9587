using Dratavo.DorriRo.Framework.Configuration.DirectoryAccessor;
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Dratavo.DorriRo.Framework.Core;
using Microsoft.Extensions.Caching.Memory;
using Xunit;

namespace Backend.Tests.FrameworkConfiguration;

public class DirectoryAccessorServiceTests
{
    [Fact]
    public void AttachmentServiceConfigIsReadFromTheSettings()
    {
        var store = new FakeSettingsDataProvider();
        store.Add("AttachmentServiceConfig.MaxFileSize", "10");
        store.Add("AttachmentServiceConfig.DownloadExpiryTimeSpan", "2.00:00:00");
        store.Add("AttachmentServiceConfig.DownloadMaxExtensionTimeSpan", "0:30:30");
        store.Add("AttachmentServiceConfig.DownloadUri", "https://127.0.0.1/d");
        store.Add("AttachmentServiceConfig.StandaloneRCDownloadUri", "https://127.0.0.1/rc");
        var service = new DirectoryAccessorService(new DefaultConfigurationProvider(store), null, new MemoryCacheWrapper(new MemoryCache(new MemoryCacheOptions())));

        var config = service.GetAttachmentServiceConfig();

        Assert.Equal((10, 4, TimeSpan.FromDays(2).TotalMilliseconds), (config.MaxFileSize, config.MaxPreviewSize, config.DownloadExpiryMilliseconds));
        Assert.Equal(@"%PROGRAMDATA%\DRATAVO\DorriRo\", config.StorageFolder);
    }
}

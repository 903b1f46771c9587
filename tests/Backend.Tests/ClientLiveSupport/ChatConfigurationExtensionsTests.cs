using Dratavo.DorriRo.Framework.Client.LiveSupport.Utils;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models;
using Dratavo.DorriRo.Service.Contracts.Chat;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests.ClientLiveSupport;

public class ChatConfigurationExtensionsTests
{
    [Theory]
    [InlineData(null, true)]
    [InlineData("2024.4", true)]
    [InlineData("2025.1", false)]
    public void ToMobiControlContract_SendsIsInstalledOnlyToServersBefore2025_1(string mcVersion, bool sendsIsInstalled)
    {
        var configuration = new ChatConfiguration { IsEnabled = true, SupportChannel = McChatSupportChannel.Voice };

        var json = JObject.FromObject(configuration.ToMobiControlContract(mcVersion == null ? null : Version.Parse(mcVersion)));

        Assert.True(json.Value<bool>("IsEnabled"));
        Assert.Equal((int)McChatSupportChannel.Voice, json.Value<int>("SupportChannel"));
        Assert.Equal(sendsIsInstalled, json.ContainsKey("IsInstalled"));
    }
}

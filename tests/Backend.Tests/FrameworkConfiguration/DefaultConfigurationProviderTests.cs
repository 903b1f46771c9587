using Dratavo.DorriRo.Framework.Configuration;
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.Model;
using Xunit;

namespace Backend.Tests.FrameworkConfiguration;

public class DefaultConfigurationProviderTests
{
    public class SampleSettings
    {
        [ConfigurationSetting("Sample.Name")]
        public string Name { get; set; }

        [ConfigurationSetting("Sample.Limit", IsGroupSetting = true)]
        public int Limit { get; set; }

        [ConfigurationSetting("Sample.Theme", UserAccessSetting = UserAccessTypes.UserSpecific)]
        public string Theme { get; set; }

        [ConfigurationSetting("Sample.Timeout")]
        public TimeSpan? Timeout { get; set; }

        [ConfigurationSetting("Sample.Options")]
        public Dictionary<string, bool> Options { get; set; }

        [ConfigurationSetting("Sample.Secret", EncryptToStorage = true)]
        public string Secret { get; set; }
    }

    public class RequiredSettings
    {
        [ConfigurationSetting("Required.Count", Required = true)]
        public int Count { get; set; }
    }

    private static readonly Guid User = Guid.NewGuid();
    private readonly FakeSettingsDataProvider store = new();
    private readonly IEncryptionKey key = EncryptionKey.GenerateRandomKey();

    [Fact]
    public void UpdatedSettingsAreStoredInTheirScopeAndReadBack()
    {
        var settings = new SampleSettings
        {
            Name = "n", Limit = 7, Theme = "dark", Timeout = TimeSpan.FromMinutes(90),
            Options = new Dictionary<string, bool> { ["a"] = true }, Secret = "s3cret"
        };

        new DefaultConfigurationProvider(store, key, 5, User, null).UpdateConfiguration(settings);

        Assert.Equal(5, store.Get("Sample.Limit").GroupId);
        Assert.Equal(User, store.Get("Sample.Theme").UserId);
        Assert.Null(store.Get("Sample.Name").GroupId);
        Assert.True(key.IsEncrypted(store.Get("Sample.Secret").Data));

        var read = new DefaultConfigurationProvider(store, key, 5, User, null).ReadConfiguration<SampleSettings>();
        Assert.Equal(("n", 7, "dark", TimeSpan.FromMinutes(90), "s3cret"), (read.Name, read.Limit, read.Theme, read.Timeout, read.Secret));
        Assert.True(read.Options["a"]);
    }

    [Fact]
    public void ReadPrefersUserThenGroupThenGlobalValues()
    {
        store.Add("Sample.Limit", "1");
        store.Add("Sample.Limit", "5", groupId: 5);
        store.Add("Sample.Theme", "light");
        store.Add("Sample.Theme", "dark", userId: User);

        var mine = new DefaultConfigurationProvider(store, key, 5, User, null).ReadConfiguration<SampleSettings>();
        var otherGroup = new DefaultConfigurationProvider(store, key, 6, Guid.NewGuid(), null).ReadConfiguration<SampleSettings>();
        var assumedRole = new DefaultConfigurationProvider(store, key, 5, User, true).ReadConfiguration<SampleSettings>();
        var skipped = new DefaultConfigurationProvider(store, key, 5, User, null).ReadConfiguration<SampleSettings>(true);

        Assert.Equal((5, "dark"), (mine.Limit, mine.Theme));
        Assert.Equal((1, "light"), (otherGroup.Limit, otherGroup.Theme));
        Assert.Equal("light", assumedRole.Theme);
        Assert.Equal(0, skipped.Limit);
    }

    [Fact]
    public void GroupSettingsAreLeftOutWhenAskedAndNoGroupIsSet()
    {
        new DefaultConfigurationProvider(store, key).UpdateConfiguration(new SampleSettings { Limit = 3 }, true);

        Assert.Null(store.Get("Sample.Limit"));
        Assert.NotNull(store.Get("Sample.Name"));
    }

    [Fact]
    public void AssumedRoleDoesNotWriteUserSettings()
    {
        store.Add("Sample.Theme", "light");

        new DefaultConfigurationProvider(store, key, null, User, true).UpdateConfiguration(new SampleSettings { Theme = "dark" });

        Assert.Equal("light", Assert.Single(store.Rows, r => r.Name == "Sample.Theme").Data);
    }

    [Fact]
    public void UndecryptableOrUnconvertibleValuesAreRejected()
    {
        store.Add("Sample.Secret", "plain");
        var badSecret = Assert.Throws<InvalidConfigurationSettingException>(() => new DefaultConfigurationProvider(store, key).ReadConfiguration<SampleSettings>());
        Assert.Equal("Sample.Secret", badSecret.SettingName);

        store.Rows.Clear();
        store.Add("Sample.Timeout", "soon");
        var badTimeout = Assert.Throws<InvalidConfigurationSettingException>(() => new DefaultConfigurationProvider(store, key).ReadConfiguration<SampleSettings>());
        Assert.Equal("Sample.Timeout", badTimeout.SettingName);
    }

    [Fact]
    public void MissingRequiredSettingThrows()
    {
        Assert.Throws<MissingConfigurationSettingException>(() => new DefaultConfigurationProvider(store).ReadConfiguration<RequiredSettings>());
    }

    [Fact]
    public void UnsetSettingsTakeTheirDefaultValues()
    {
        var parts = new DefaultConfigurationProvider(store).ReadConfiguration<ValraNixUriParts>();

        Assert.Equal("https://localhost/sotixsight", parts.Url);
    }

    [Fact]
    public void DeleteRemovesTheGroupsOrTheGlobalSettingsOfTheType()
    {
        store.Add("Sample.Limit", "1");
        store.Add("Sample.Limit", "5", groupId: 5);
        store.Add("Other", "x", groupId: 5);

        new DefaultConfigurationProvider(store, key, 5, null).DeleteConfiguration(typeof(SampleSettings));
        Assert.Equal(new[] { "1", "x" }, store.Rows.Select(r => r.Data));

        new DefaultConfigurationProvider(store).DeleteConfiguration(typeof(SampleSettings));
        Assert.Equal(new[] { "x" }, store.Rows.Select(r => r.Data));
    }

    [Fact]
    public void UpdateEmailReturnsTheWrittenEntries()
    {
        var entries = new DefaultConfigurationProvider(store).UpdateEmail(new RequiredSettings { Count = 2 });

        var entry = Assert.Single(entries);
        Assert.Equal(("Required.Count", "2"), (entry.Name, entry.Data));
    }
}

using System.Security.Cryptography;
using Dratavo.Data.SqlClient;
using Dratavo.DependencyInjection.Implementation;
using Dratavo.MobiControl.Settings;
using Dratavo.SensitiveDataProtection;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using SettingsDependencyInjection = Dratavo.MobiControl.Settings.Implementation.DependencyInjection;

namespace Backend.Tests.MobiControlSettings;

public class SettingsServiceTests
{
    private readonly FakeSettingsDatabase _database = new();
    private readonly ISettingsManagementService _service;

    public SettingsServiceTests()
    {
        var services = new ServiceCollection();
        SettingsDependencyInjection.ConfigureServices(new ContainerWrapper(services));
        services.AddSingleton<IDatabase>(_database);
        services.AddSingleton(new Lazy<IDataKeyService>(() => new DataKeyService(_database)));
        services.AddSingleton(new Lazy<ISensitiveDataEncryptionService>(() => new SensitiveDataEncryptionService()));
        _service = services.BuildServiceProvider().GetRequiredService<ISettingsManagementService>();
    }

    [Fact]
    public void A_saved_setting_is_stored_under_feature_dot_name_and_read_back()
    {
        _service.SaveSetting("Plain", "Ports", new[] { 80, 443 });

        Assert.Equal("[80,443]", _database.Settings["Plain.Ports"]);
        Assert.Equal(new[] { 80, 443 }, _service.GetSetting<int[]>("Plain", "Ports", CachingOptions.DoNotCache));
    }

    [Fact]
    public void A_deleted_setting_reads_as_the_default_value()
    {
        _service.SaveSetting("Deleted", "Name", "x");
        _service.DeleteSetting("Deleted", "Name");

        Assert.Equal("none", _service.GetSetting("Deleted", "Name", CachingOptions.DoNotCache, defaultValue: "none"));
    }

    [Fact]
    public void A_setting_saved_without_a_value_reads_as_the_default_value()
    {
        _service.SaveSetting<string>("Empty", "Name", null);

        Assert.Equal("none", _service.GetSetting("Empty", "Name", CachingOptions.DoNotCache, defaultValue: "none"));
        Assert.Null(_service.GetAllSettings()["Empty.Name"]);
    }

    [Fact]
    public void An_obfuscated_setting_is_stored_encrypted_with_the_newest_key()
    {
        _database.DataKeys.Add((1, RandomNumberGenerator.GetBytes(32), DataKey.AesAlgorithmId));
        _database.DataKeys.Add((2, RandomNumberGenerator.GetBytes(24), DataKey.TripleDesAlgorithmId));

        _service.SaveSetting("Secret", "Password", "p@ss", ObfuscationOption.Obfuscate);

        var stored = _database.Settings["Secret.Password"];
        Assert.Contains("\"KeyId\":2", stored);
        Assert.DoesNotContain("p@ss", stored);
        Assert.Equal("p@ss", _service.GetSetting<string>("Secret", "Password", CachingOptions.DoNotCache, ObfuscationOption.Obfuscate));
    }

    [Fact]
    public void A_cached_read_is_served_from_the_cache_until_the_setting_is_saved()
    {
        _service.SaveSetting("Cached", "Value", "old");
        _service.GetSetting<string>("Cached", "Value", CachingOptions.Cache);
        _database.Settings["Cached.Value"] = "changed";

        Assert.Equal("old", _service.GetSetting<string>("Cached", "Value", CachingOptions.Cache));
        Assert.Equal("changed", _service.GetSetting<string>("Cached", "Value", CachingOptions.DoNotCache));
        _service.SaveSetting("Cached", "Value", "new");
        Assert.Equal("new", _service.GetSetting<string>("Cached", "Value", CachingOptions.Cache));
    }

    [Fact]
    public void A_refreshing_read_replaces_the_cached_value()
    {
        _service.SaveSetting("Refreshed", "Value", "old");
        _service.GetSetting<string>("Refreshed", "Value", CachingOptions.Cache);
        _database.Settings["Refreshed.Value"] = "new";

        Assert.Equal("new", _service.GetSetting<string>("Refreshed", "Value", CachingOptions.AllowCaching));
        Assert.Equal("new", _service.GetSetting<string>("Refreshed", "Value", CachingOptions.Cache));
    }

    [Fact]
    public void All_settings_are_listed_by_name()
    {
        _service.SaveSetting("All", "A", "1");
        _service.SaveSetting(null, "B", "2");

        Assert.Equal(new Dictionary<string, string> { ["All.A"] = "1", ["B"] = "2" }, _service.GetAllSettings());
    }

    [Fact]
    public void A_name_longer_than_80_characters_is_refused()
    {
        Assert.Throws<ArgumentException>(() => _service.SaveSetting("Feature", new string('x', 80), "v"));
        Assert.Empty(_database.Settings);
    }

    [Fact]
    public void A_global_setting_is_saved_and_read_under_its_stored_key()
    {
        _service.SaveSetting(GlobalSetting.SchemaVersion, "42");
        _service.SaveSetting(GlobalSetting.ManagementServicePath, "/mc");

        Assert.Equal("42", _database.Settings["version"]);
        Assert.Equal("42", _service.GetSetting(GlobalSetting.SchemaVersion));
        Assert.Equal("/mc", _database.Settings["ManagementServicePath"]);
    }
}

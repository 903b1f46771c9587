using System;
using System.Configuration;
using System.IO;
using System.Linq;
using Backend.Tests.SelfHost;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Utility.Admin.Experimental.ViewModels;
using Dratavo.DorriRo.Utility.Admin.Framework.Config;
using Prism.Events;
using Xunit;

namespace Backend.Tests.AdminUtility
{
    public class ExperimentalFeatureTogglesTests : IDisposable
    {
        private readonly string configPath = Path.Combine(Path.GetTempPath(), "admin-toggles-" + Guid.NewGuid().ToString("N") + ".config");

        public void Dispose()
        {
            File.Delete(configPath);
        }

        [Fact]
        public void FeatureToggles_ReadsTheTogglesOfTheConfigFileAndSwitchesOneIntoIt()
        {
            File.WriteAllText(configPath, """
                <?xml version="1.0" encoding="utf-8"?>
                <configuration>
                  <configSections>
                    <section name="featureToggles" type="Dratavo.DorriRo.Framework.Core.FeatureToggleConfigCollection, Dratavo.DorriRo.Framework.Core" />
                  </configSections>
                  <featureToggles>
                    <add id="Groups" isEnabled="false" />
                    <add id="Swagger" isEnabled="true" />
                  </featureToggles>
                </configuration>
                """);
            // The mutable config over the file, as HelpDeskConfigModel reads it (the real one needs the Windows host key).
            var config = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = configPath }, ConfigurationUserLevel.None);
            var mutableConfig = FakeOf.Create<IMutableHelpDeskConfig>(
                ("get_FeatureToggles", (_, _) => config.GetSection("featureToggles")),
                ("Save", (_, _) => { config.Save(); return null; }));

            var viewModel = new FeatureTogglesViewModel(new EventAggregator(), mutableConfig);

            Assert.Equal(new[] { "Groups", "Swagger" }, viewModel.FeatureToggles.Select(t => t.Id));
            Assert.Equal(new[] { false, true }, viewModel.FeatureToggles.Select(t => t.IsEnabled));

            viewModel.FeatureToggles[0].IsEnabled = true;
            mutableConfig.Save();

            var saved = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = configPath }, ConfigurationUserLevel.None);
            var toggles = ((FeatureToggleConfigCollection)saved.GetSection("featureToggles")).Toggles;
            Assert.True(toggles.Single(t => t.Id == "Groups").IsEnabled);
            Assert.True(toggles.Single(t => t.Id == "Swagger").IsEnabled);
        }
    }
}

using System;
using Dratavo.DorriRo.Framework.Core;
using Xunit;

namespace Backend.Tests.FrameworkCore
{
    // The toggles come from the featureToggles section of App.config (copied as testhost.dll.config).
    [Collection(nameof(FeatureToggles))]
    public class FeatureTogglesTests : IDisposable
    {
        public FeatureTogglesTests()
        {
            FeatureToggles.IsReadonlyModeEnabled = false;
            FeatureToggles.Toggles = null;
        }

        public void Dispose()
        {
            FeatureToggles.IsReadonlyModeEnabled = false;
            FeatureToggles.Toggles = null;
        }

        [Fact]
        public void IsEnabled_ReadsOnAndOffFromTheSection()
        {
            Assert.True(FeatureToggles.IsEnabled(FeatureToggleIds.Swagger));
            Assert.True(FeatureToggles.IsEnabled("swagger"));
            Assert.False(FeatureToggles.IsEnabled(FeatureToggleIds.GroupsCache));
        }

        [Fact]
        public void IsEnabled_UnknownId_Throws()
        {
            Assert.Throws<InvalidOperationException>(() => FeatureToggles.IsEnabled("NoSuchToggle"));
        }

        [Fact]
        public void ReadonlyMode_KeepsTheTogglesEnabledWhenSwitchedOn()
        {
            FeatureToggles.IsReadonlyModeEnabled = true;
            FeatureToggles.Toggles = Array.Empty<IFeatureToggle>();

            Assert.True(FeatureToggles.IsEnabled(FeatureToggleIds.Swagger));
            Assert.False(FeatureToggles.IsEnabled(FeatureToggleIds.GroupsCache));
            Assert.False(FeatureToggles.IsEnabled("NoSuchToggle"));
        }

        [Fact]
        public void ReadonlyMode_IgnoresCaseLikeNormalMode()
        {
            FeatureToggles.IsReadonlyModeEnabled = true;

            Assert.True(FeatureToggles.IsEnabled("swagger"));
        }
    }
}

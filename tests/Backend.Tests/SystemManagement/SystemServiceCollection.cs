using Xunit;
using Dratavo.DorriRo.Framework.Core;

namespace Backend.Tests.SystemManagement;

/// <summary>
/// The tests that read or set the process-wide feature toggles, one at a time. The system service
/// reads them on each request, so its tests are among them and share the one started service.
/// </summary>
[CollectionDefinition(Name)]
public sealed class SystemServiceCollection : ICollectionFixture<SystemServiceFixture>
{
    public const string Name = nameof(FeatureToggles);
}

using Xunit;

namespace Backend.Tests.Location;

/// <summary>
/// The tests that add EasyCaching through 167's CachingDependencies, one at a time: it keeps each service
/// collection's cache registrations in one process-wide dictionary, which is not made for concurrent writers.
/// </summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public sealed class CachingCollection
{
    public const string Name = "EasyCaching registrations";
}

using Xunit;

namespace Backend.Tests.LiveSupportHosts;

/// <summary>
/// Tests that start the live-support hosts' background services or web hosts: they run alone, after the
/// parallel tests, so their timers and hosts never overlap the signalling tests.
/// </summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public class HostServicesCollection
{
    public const string Name = "LiveSupportHostServices";
}

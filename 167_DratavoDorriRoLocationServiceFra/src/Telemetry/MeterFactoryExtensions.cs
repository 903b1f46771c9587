using System.Diagnostics.Metrics;

namespace Dratavo.DorriRo.LocationService.Framework.Core.Telemetry;

/// <summary>
/// Provides helper methods for creating a <see cref="Meter"/>.
/// </summary>
public static class MeterFactoryExtensions
{
    /// <summary>
    /// Creates a new instance of <see cref="Meter"/> using common DRATAVO meter naming convention,
    /// prepending "DRATAVO.LocationServer." to each string given if not already done.
    /// </summary>
    /// <param name="factory">The <see cref="IMeterFactory"/> to create a new meter instance.</param>
    /// <param name="name">The meter name.</param>
    /// <returns>A new instance of <see cref="Meter"/>.</returns>
    /// <remarks>This method checks if the provided <paramref name="factory"/> is not null.</remarks>
    public static Meter CreateDratavoMeter(this IMeterFactory factory, string name)
    {
        ArgumentNullException.ThrowIfNull(factory, nameof(factory));
        name = NormalizeName(name);
        return factory.Create(new MeterOptions(name));
    }

    /// <summary>
    /// Creates a new instance of <see cref="Meter"/> using the specified <see cref="MeterOptions"/>.
    /// </summary>
    /// <param name="factory">The <see cref="IMeterFactory"/> to create the new meter instance with.</param>
    /// <param name="options">The options specified for the new meter instance.</param>
    /// <returns>A new instance of <see cref="Meter"/>.</returns>
    /// <remarks>
    /// This method checks if the provided <paramref name="factory"/> and <paramref name="options"/> are not null
    /// and normalizes the name of the provided <paramref name="options"/>.
    /// </remarks>
    public static Meter CreateDratavoMeter(this IMeterFactory factory, MeterOptions options)
    {
        ArgumentNullException.ThrowIfNull(factory, nameof(factory));
        ArgumentNullException.ThrowIfNull(options, nameof(options));
        options.Name = NormalizeName(options.Name);
        return factory.Create(options);
    }

    private static string NormalizeName(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return name;
        }
        name = name.Trim().TrimStart('.').TrimStart();
        return name.StartsWith("DRATAVO.LocationServer.", StringComparison.OrdinalIgnoreCase)
            ? name
            : "DRATAVO.LocationServer." + name;
    }
}

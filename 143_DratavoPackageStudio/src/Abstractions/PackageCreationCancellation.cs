using System.Threading;

namespace Dratavo.PackageStudio.Abstractions;

/// <summary>
/// Package creation cancellation reasons.
/// </summary>
public sealed class PackageCreationCancellation
{
    /// <summary>
    /// Initializes a new instance of the <see cref="PackageCreationCancellation"/> class.
    /// </summary>
    /// <param name="correlationToken">The <see cref="CancellationToken"/> associated with the cancellation.</param>
    public PackageCreationCancellation(object correlationToken)
    {
        // Whatever object the caller passes; it is stored as given, with no null check.
        CorrelationToken = correlationToken;
    }

    /// <summary>
    /// Gets the correlation token /<see cref="CancellationToken"/>.
    /// </summary>
    public object CorrelationToken { get; }
}

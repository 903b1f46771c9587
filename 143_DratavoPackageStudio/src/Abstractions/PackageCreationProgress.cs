namespace Dratavo.PackageStudio.Abstractions;

/// <summary>
///     Represents the progress of package creation.
/// </summary>
public sealed class PackageCreationProgress
{
    /// <summary>
    ///     The <see cref="PackageCreationProgress" />.
    /// </summary>
    /// <param name="correlationToken">Object used to identify the progress.</param>
    /// <param name="progress">Progress percentage.</param>
    /// <param name="completed">True if process complete, else false.</param>
    public PackageCreationProgress(object correlationToken, ulong progress, bool completed)
    {
        // Stored as given; the progress value is not range-checked here.
        CorrelationToken = correlationToken;
        Progress = progress;
        Completed = completed;
    }

    /// <summary>
    ///     CorrelationToken object for the creation in operation.
    /// </summary>
    public object CorrelationToken { get; }

    /// <summary>
    ///     Represents the progress of package creation.
    /// </summary>
    public ulong Progress { get; }

    /// <summary>
    ///     Flag indicating if package creation is completed.
    /// </summary>
    public bool Completed { get; }
}

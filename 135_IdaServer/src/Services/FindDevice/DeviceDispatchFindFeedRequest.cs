namespace Ida.Server.Services.FindDevice;

/// <summary>
/// A dispatch for a find feed, with a flag saying whether the devices stay tracked.
/// </summary>
internal record DeviceDispatchFindFeedRequest : DeviceDispatchRequest
{
    public DeviceDispatchFindFeedRequest(bool IsTracked)
    {
        this.IsTracked = IsTracked;
    }

    /// <summary>
    /// Gets a value indicating whether all the <see cref="DeviceDispatchRequest.DeviceIds"/> should be further tracked.
    /// </summary>
    public bool IsTracked { get; init; }

    /// <summary>
    /// Lets callers write var (isTracked) = request.
    /// </summary>
    public void Deconstruct(out bool IsTracked)
    {
        IsTracked = this.IsTracked;
    }
}

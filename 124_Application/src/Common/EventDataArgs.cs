/*
 * Event-args wrapper carrying one typed value, exposed read-only as Info.
 */
namespace Application.Common;

public sealed class EventDataArgs<T>(T info) : EventArgs
{
    public T Info { get; } = info;
}

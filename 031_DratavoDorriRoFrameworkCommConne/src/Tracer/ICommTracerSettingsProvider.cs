/*
 * Reloads tracer settings on demand and exposes the latest result.
 */
namespace Dratavo.DorriRo.Framework.CommConnections.Common.Tracer
{
    public interface ICommTracerSettingsProvider
    {
        void Reload();

        DorriroCommTracerSettings Current { get; }
    }
}

/*
 * Pairs a toggle's id with a settable enabled flag.
 */
namespace Dratavo.DorriRo.Framework.Core
{
    public interface IFeatureToggle
    {
        string Id { get; set; }

        bool IsEnabled { get; set; }
    }
}

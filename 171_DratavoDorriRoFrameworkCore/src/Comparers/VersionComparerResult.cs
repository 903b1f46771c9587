/*
 * Outcome of CompareVersion, where Equals is 0, the default value.
 */
namespace Dratavo.DorriRo.Framework.Core.Comparers
{
    public enum VersionComparerResult
    {
        Equals,

        Greater,

        Lesser,

        VersionIsLess = Lesser
    }
}

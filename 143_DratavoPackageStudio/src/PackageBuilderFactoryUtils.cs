/*
 * Supplies a factory delegate that returns a new default-configured PackageBuilder on every call.
 */
using Dratavo.PackageStudio.Abstractions;

namespace Dratavo.PackageStudio
{
    public static class PackageBuilderFactoryUtils
    {
        public static PackageBuilderFactory CreateFactory() =>

            () => new PackageBuilder();
    }
}

/*
 * Contract for turning a package project into package bytes, with optional progress reporting.
 */
using System;
using Dratavo.PackageStudio.Model;

namespace Dratavo.PackageStudio
{
    public interface IPackageStudioService
    {
        byte[] CreatePackage(PackageProject project);

        void SetProgressCallback(Action<int> progressCallback);
    }
}

/*
 * Carries one package-creation request's settings to PackageStudioService.CreatePackage as
 * read-only values fixed at construction. Both callbacks are required and throw
 * ArgumentNullException when null. The correlation token may be null, and the cancellation token
 * may be default.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.PackageStudio.Abstractions;

namespace Dratavo.PackageStudio
{
    internal sealed class PackageCreationState
    {
        public PackageCreationState(
            object correlationToken,
            CancellationToken cancellationToken,
            Func<PackageCreationProgress, Task> progressChangedCallback,
            Func<PackageCreationCancellation, Task> cancellationCallback)
        {

            CorrelationToken = correlationToken;
            CancellationToken = cancellationToken;
            // PackageBuilder always passes non-null callbacks, so this check only fires for other
            // callers.
            ProgressChangedCallback = progressChangedCallback ?? throw new ArgumentNullException(nameof(progressChangedCallback));
            CancellationCallback = cancellationCallback ?? throw new ArgumentNullException(nameof(cancellationCallback));
        }

        public object CorrelationToken {
            get;
        }

        public CancellationToken CancellationToken {
            get;
        }

        public Func<PackageCreationProgress, Task> ProgressChangedCallback {
            get;
        }

        public Func<PackageCreationCancellation, Task> CancellationCallback {
            get;
        }
    }
}

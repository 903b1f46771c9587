/*
 * Configures and starts package creation through an immutable builder: each With method copies the
 * current builder, changes one setting on the copy and returns the copy, so the original stays
 * unchanged and can serve as a template. Settings that are never set fall back to no-op callbacks,
 * a null trace, an empty file provider and a fresh Progress<int>. BuildPackage hands the settings
 * to a PackageStudioService bundled as a PackageCreationState. BuildPackageAsync instead passes
 * the file provider, progress reporter and cancellation token directly.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.FileProviders;
using Dratavo.Diagnostics;
using Dratavo.PackageStudio.Abstractions;
using Dratavo.PackageStudio.Model;

namespace Dratavo.PackageStudio
{
    internal sealed class PackageBuilder : IPackageBuilder
    {
        /// <summary>
        /// Passed on unchanged; no With method rejects null here, so it may stay null.
        /// </summary>
        private object _correlationToken;
        private CancellationToken _cancellationToken = CancellationToken.None;

        /// <summary>
        /// The non-null default callbacks matter because PackageCreationState throws on a null
        /// callback.
        /// </summary>
        private Func<PackageCreationProgress, Task> _progressCallback = static (progress) => Task.CompletedTask;
        private Func<PackageCreationCancellation, Task> _cancellationCallback = static (cancellation) => Task.CompletedTask;

        /// <summary>
        /// Read only by BuildPackageAsync; BuildPackage reports through the callbacks instead.
        /// </summary>
        private IProgress<int> _progress = new Progress<int>();
        private IProgramTrace _logger = new NullProgramTrace();
        private IFileProvider _fileProvider = new NullFileProvider();

        public PackageBuilder()
        {
        }

        /// <summary>
        /// Copies every field by reference; a newly added field must be copied here as well, or
        /// each With call would reset it to its initializer value.
        /// </summary>
        private PackageBuilder(PackageBuilder builder)
        {
            _correlationToken = builder._correlationToken;
            _cancellationToken = builder._cancellationToken;
            _progressCallback = builder._progressCallback;
            _cancellationCallback = builder._cancellationCallback;
            _progress = builder._progress;
            _logger = builder._logger;
            _fileProvider = builder._fileProvider;
        }

        /// <inheritdoc />
        public IPackageBuilder WithCorrelationToken(object correlationToken) =>

            NewBuilder(b => b._correlationToken = correlationToken);

        /// <inheritdoc />
        public IPackageBuilder WithCancellationToken(CancellationToken cancellationToken) =>

            NewBuilder(b => b._cancellationToken = cancellationToken);

        /// <inheritdoc />
        public IPackageBuilder WithProgressCallback(Func<PackageCreationProgress, Task> progressCallback) =>

            NewBuilder(b => b._progressCallback = progressCallback ?? throw new ArgumentNullException(nameof(progressCallback)));

        /// <inheritdoc />
        public IPackageBuilder WithProgress(IProgress<int> progress) =>

            NewBuilder(b => b._progress = progress ?? throw new ArgumentNullException(nameof(progress)));

        /// <inheritdoc />
        public IPackageBuilder WithLogger(IProgramTrace logger) =>

            NewBuilder(b => b._logger = logger ?? throw new ArgumentNullException(nameof(logger)));

        /// <inheritdoc />
        public IPackageBuilder WithSourceFileProvider(IFileProvider fileProvider) =>

            NewBuilder(b => b._fileProvider = fileProvider ?? throw new ArgumentNullException(nameof(fileProvider)));

        /// <inheritdoc />
        public IPackageBuilder WithCancellationCallback(Func<PackageCreationCancellation, Task> cancellationCallback) =>

            NewBuilder(b => b._cancellationCallback = cancellationCallback ?? throw new ArgumentNullException(nameof(cancellationCallback)));

        /// <inheritdoc />
        public Task BuildPackage(PackageProject project, Action<Action<Stream>> packageOutput) =>

            new PackageStudioService(_logger, _fileProvider).CreatePackage(
                project,
                new PackageCreationState(_correlationToken, _cancellationToken, _progressCallback, _cancellationCallback),
                packageOutput);

        /// <inheritdoc />
        public Task BuildPackageAsync(PackageProject project, Stream packageOutput) =>

            new PackageStudioService(_logger, _fileProvider).PackAsync(project, packageOutput, _fileProvider, _progress, _cancellationToken);

        /// <summary>
        /// Runs the modifier on the copy immediately, so the null checks inside the With lambdas
        /// throw when the With method is called, not later at build time.
        /// </summary>
        private IPackageBuilder NewBuilder(Action<PackageBuilder> modifier)
        {

            var builder = new PackageBuilder(this);
            modifier(builder);
            return builder;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

using log4net;

using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.AspNetCore.StaticFiles.Infrastructure;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Primitives;
using Microsoft.Net.Http.Headers;

using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.RestApi.Security;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.SelfHost;
using Dratavo.DorriRo.Framework.SelfHost.Configuration;
using Dratavo.DorriRo.Framework.SelfHost.Middleware;
using Dratavo.DorriRo.Site.Portals.Extensions;
using Dratavo.DorriRo.Site.Portals.Models;
using Dratavo.DorriRo.Site.Portals.Utils;

using Unity;

namespace Dratavo.DorriRo.Site.Portals
{
    /// <summary>
    /// This class provides the framework with pieces it can use to start the WebAPIs service.
    /// </summary>
    /// <remarks>
    /// Most code in this file will be boilerplate across all our self-host services.
    ///
    /// Calls to implemented virtual methods should be the first line implemented.
    /// </remarks>
    [ExcludeFromCodeCoverage]
    public class Startup : StartupBase
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(Startup));

        /// <summary>
        /// Should the common dependency resolver should be configured in this service.
        /// </summary>
        public override bool UseDependencyResolver
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether this service exposes a public API.
        /// </summary>
        public override bool HasPublicApi
        {
            get { return false; }
        }

        #region HelpDesk
        /// <summary>
        ///   Initializes a new instance of the <see cref="Startup"/> class.
        /// </summary>
        public Startup()
            : base()
        {
            CustomConfigSectionName = "saFileServer";
        }

        /// <summary>
        ///   Gets or sets the name of the custom configuration section.
        /// </summary>
        public string CustomConfigSectionName { get; set; }

        /// <summary>
        /// Gets the name of the configuration section.
        /// </summary>
        public override string ConfigSectionName
        {
            get { return CustomConfigSectionName; }
        }
        #endregion

        #region Routing Related

        /// <summary>
        /// Updates HttpContext.Request.PathBase value by appending HttpContext.Request.Path value,
        /// and set HttpContext.Request.Path with a root value.
        /// </summary>
        /// <param name="context">HttpContext</param>
        public static void UpdateRequestPath(HttpContext context)
        {
            if (context is null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            // It's a hacking way to put original Request.Path into Request.PathBase
            context.Request.PathBase = context.Request.PathBase + new PathString(context.Request.Path.Value);
            context.Request.Path = new PathString("/");
        }

        /// <summary>
        /// Determines whether the regular expression matches the path value.
        /// </summary>
        /// <param name="regexValue">Regular Expression value</param>
        /// <param name="pathValue">Path value</param>
        /// <returns>true if the path value matches</returns>
        public static bool MatchesRegularExpression(string regexValue, string pathValue)
        {
            if (regexValue is null)
            {
                throw new ArgumentNullException(nameof(regexValue));
            }

            if (pathValue is null)
            {
                throw new ArgumentNullException(nameof(pathValue));
            }

            // The 2-second match timeout caps the cost of a configured pattern; a match that runs
            // longer throws RegexMatchTimeoutException instead of returning false.
            MatchCollection matchList = new Regex(regexValue, RegexOptions.Compiled | RegexOptions.CultureInvariant, TimeSpan.FromSeconds(2)).Matches(pathValue);
            bool matched = false;

            for (int i = 0; i < matchList.Count; i++)
            {
                // Regex.Matches also finds partial matches anywhere in the path, so only a match
                // as long as the whole path counts. For example, the pattern "/help/.*" matched
                // against "/x/help/a" yields "/help/a", 7 characters against 9, so it is rejected.
                // A match of full length can only start at position 0.
                matched |= matchList[i].Success && (matchList[i].Value.Length == pathValue.Length);
            }

            return matched;
        }

        #endregion

        /// <summary>
        /// Configures the WebAPIs service.
        /// </summary>
        /// <param name="appBuilder">Application service builder</param>
        /// <param name="unityContainer">Unity container</param>
        public override void Configuration(IApplicationBuilder appBuilder, IUnityContainer unityContainer)
        {
            Log.TraceBegin();
            Log.Debug("Configuring Static Site for HelpDesk Portals");

            #region Middleware must be configured before all other app.UseXYZ() calls
            // These header middlewares run first, so every response gets the headers, including
            // responses ended early by later middleware. An empty Server value hides the server
            // identity.
            appBuilder.Use(async (context, next) =>
            {
                context.Response.Headers.Add("Server", string.Empty);
                await next();
            });

            appBuilder.Use(async (context, next) =>
            {
                context.Response.Headers.Add(HeaderNames.XFrameOptions, "SAMEORIGIN");
                await next();
            });

            appBuilder.Use(async (context, next) =>
            {
                context.Response.Headers.Add("Strict-Transport-Security", "max-age=31536000; includeSubdomains");
                await next();
            });

            appBuilder.Use(async (context, next) =>
            {
                context.Response.Headers.Add("X-Content-Type-Options", "nosniff");
                await next();
            });

            appBuilder.UseMiddleware<CultureMiddleware>();
            appBuilder.UseMiddleware<RequestIdMiddleware>();
            appBuilder.UseMiddleware<RequestLogMiddleware>();
            appBuilder.UseMiddleware<ReferrerPolicyHeaderMiddleware>();

            appBuilder.UseCorsMiddleware();
            #endregion

            // Must use the same toggle as the anti-forgery and data protection registration in
            // ConfigureServicesWithUnity; the CSRF middleware depends on those services.
            if (FeatureToggles.IsEnabled("AntiForgeryProtection"))
            {
                appBuilder.UseDorriRoCsrf();
            }

            FileServerConfigSection fileServerConfig = (FileServerConfigSection)ConfigurationManager.GetSection(ConfigSectionName);

            if (fileServerConfig != null)
            {
                if (fileServerConfig.UnderLoad != null)
                {
                    // The under-load middleware is added only when at least one of the two delays
                    // is non-zero.
                    if (fileServerConfig.UnderLoad.MinDelayInSeconds != 0 || fileServerConfig.UnderLoad.MaxDelayInSeconds != 0)
                    {
                        appBuilder.UseMiddleware<UnderLoadMiddleware>(fileServerConfig.UnderLoad);
                    }
                }

                appBuilder.UseHttpsRedirection();

                // Authentication and the default-scheme middleware come before the file servers,
                // so static files are served with the user already resolved.
                appBuilder.UseRouting();
                appBuilder.UseAuthentication();
                appBuilder.UseMiddleware<DefaultAuthenticationSchemeMiddleware>();

                ConfigureVirtualDirectoryOptions(appBuilder, fileServerConfig, unityContainer);
            }

            Log.TraceEnd();
        }

        /// <summary>
        /// Configure Services for the application using Unity Container.
        /// </summary>
        /// <param name="services">Services to configure.</param>
        /// <param name="unityContainer">Unity Container.</param>
        public override void ConfigureServicesWithUnity(IServiceCollection services, IUnityContainer unityContainer)
        {
            services.AddHttpContextAccessor();
            services.AddCors();

            OAuthConfigSection oAuthConfigSection = unityContainer.Resolve<OAuthConfigSection>();
            services.AddDorriRoAuthenticationSchemes(unityContainer.Resolve<IEncryptionManager>(), oAuthConfigSection.ValraNixProvider.RefreshTokenExpireTimeInSeconds);

            // Register anti-forgery options and service only if the feature toggle is enabled.
            if (FeatureToggles.IsEnabled("AntiForgeryProtection"))
            {
                // The anti-forgery cookie is HttpOnly and Secure, so it is sent only over HTTPS.
                // Client requests return the token in the X-Xsrf-Token header.
                _ = services.AddAntiforgery(options =>
                {
                    options.Cookie.Path = "/";
                    options.HeaderName = "X-Xsrf-Token";
                    options.Cookie.HttpOnly = true;
                    options.Cookie.SecurePolicy = CookieSecurePolicy.Always;
                    options.Cookie.SameSite = Microsoft.AspNetCore.Http.SameSiteMode.Lax;
                    options.Cookie.IsEssential = true;
                });

                // When the toggle is on, the AccountDatabaseConnection connection string must be
                // configured. It is read without a null check.
                string connectionString = ConfigurationManager.ConnectionStrings["AccountDatabaseConnection"].ConnectionString;
                services.AddDorriRoDataProtection(unityContainer.Resolve<IMemoryCache>(), connectionString);
            }

            // Calling the base implementation will marshal dependency resolver into unity container property.
            base.ConfigureServicesWithUnity(services, unityContainer);
        }

        /// <summary>
        /// Configures the properties of file server.
        /// </summary>
        /// <param name="appBuilder">Application service builder</param>
        /// <param name="fileServerConfig">FileServer Configuratin Section.</param>
        /// <param name="unityContainer">Unity container.</param>
        private static void ConfigureVirtualDirectoryOptions(IApplicationBuilder appBuilder, FileServerConfigSection fileServerConfig, IUnityContainer unityContainer)
        {
            // Directories are registered in configuration order, and the first file server that
            // serves a request ends the pipeline. A folder whose physical path is missing is
            // skipped with a warning.
            foreach (VirtualDirectoryConfigElement directory in fileServerConfig.VirtualDirectories)
            {
                // Check to make sure the path we're interested in actually exists.
                if (!new DirectoryInfo(directory.PhysicalPath).Exists)
                {
                    Log.WarnFormat("Physical path \"{0}\" does not exist and so the Virtual Directory \"{1}\" cannot be set up.", directory.PhysicalPath, directory.VirtualPath);
                    continue;
                }

                // Virtual Directory is configured to be served. 
                // Returns associated file/directory content.
                if (directory.ServeFiles)
                {
                    if (directory.EnableRegularExpression)
                    {
                        ConfigureVirtualDirectoryWithRegex(appBuilder, fileServerConfig, directory, unityContainer);
                    }
                    else
                    {
                        ConfigureVirtualDirectoryNonRegex(appBuilder, fileServerConfig, directory, unityContainer);
                    }
                }
                // Virtual Directory is configured to allow directory browsing.
                else if (directory.EnableDirectoryBrowsing)
                {
                    appBuilder.UseDirectoryBrowser(new DirectoryBrowserOptions()
                    {
                        RequestPath = new PathString(directory.VirtualPath),
                        FileProvider = new PhysicalFileProvider(Path.GetFullPath(directory.PhysicalPath))
                    });
                }
                else
                {
                    Log.WarnFormat(@"Virtual Directory in fileServer configuration neither serves
                          files nor allows directory browsing.  Nothing done for: {0}", directory.VirtualPath);
                }
            }

            if (fileServerConfig.UseWelcomePage)
            {
                appBuilder.UseWelcomePage();
            }

            // The developer exception page catches only exceptions from middleware added after it.
            // Placed here, it does not cover the file servers above.
            if (fileServerConfig.UseErrorPage)
            {
                appBuilder.UseDeveloperExceptionPage();
            }
        }

        /// <summary>
        /// Configures virtual directory with regex.
        /// </summary>
        /// <param name="appBuilder">Application service builder</param>
        /// <param name="fileServerConfig">FileServer Configuratin Section.</param>
        /// <param name="virtualDirectory">Virtual Directory Configuration.</param>
        /// <param name="unityContainer">Unity container.</param>
        private static void ConfigureVirtualDirectoryWithRegex(IApplicationBuilder appBuilder, FileServerConfigSection fileServerConfig, VirtualDirectoryConfigElement virtualDirectory, IUnityContainer unityContainer)
        {
            VirtualDirectoryConfigElement directory = virtualDirectory;

            appBuilder.MapWhen(
                context =>
                {
                    // The configured VirtualPath is used as a regular expression and must match
                    // the whole request path.
                    return MatchesRegularExpression(directory.VirtualPath, context.Request.Path.Value);
                },

                app =>
                {
                    IApplicationBuilder filteredApp = app.UseHealthChecksFilter().Use(async (context, next) =>
                    {
                        UpdateRequestPath(context);
                        await next.Invoke();
                    });

                    var fileServerOptions = new FileServerOptions
                    {
                        FileProvider = new CompressedFileProvider(Path.GetFullPath(directory.PhysicalPath), unityContainer),

                        DefaultFilesOptions =
                        {
                            DefaultFileNames = new List<string>
                            {
                                directory.DefaultFile
                            }
                        },
                        RequestPath = new PathString(string.Empty),
                    };
                    fileServerOptions.StaticFileOptions.ServeUnknownFileTypes = virtualDirectory.ServeUnknownFileTypes;

                    fileServerOptions.StaticFileOptions.OnPrepareResponseAsync = context =>
                    {
                        return SetResponseHeaders(fileServerConfig, context);
                    };

                    filteredApp.UseFileServer(fileServerOptions);
                });
        }

        /// <summary>
        /// Configures the virtual directory without regex.
        /// </summary>
        /// <param name="appBuilder">Application service builder</param>
        /// <param name="fileServerConfig">FileServer Configuratin Section.</param>
        /// <param name="directory">Virtual Directory Configuration.</param>
        /// <param name="unityContainer">Unity container.</param>
        private static void ConfigureVirtualDirectoryNonRegex(IApplicationBuilder appBuilder, FileServerConfigSection fileServerConfig, VirtualDirectoryConfigElement directory, IUnityContainer unityContainer)
        {
            FileServerConfigSection fileServerConfigSection = fileServerConfig;

            FileServerOptions fileServerOptions = new FileServerOptions
            {
                RequestPath = new PathString(directory.VirtualPath),
                FileProvider = new CompressedFileProvider(Path.GetFullPath(directory.PhysicalPath), unityContainer),
                EnableDirectoryBrowsing = directory.EnableDirectoryBrowsing
            };

            // Without a default file configured, the file server's built-in default file names are
            // used.
            if (!string.IsNullOrWhiteSpace(directory.DefaultFile))
            {
                fileServerOptions.DefaultFilesOptions.DefaultFileNames = new[]
                {
                    directory.DefaultFile
                };
            }

            if (directory.ServeUnknownFileTypes)
            {
                fileServerOptions.StaticFileOptions.ServeUnknownFileTypes = true;
            }

            FileExtensionContentTypeProvider provider = new FileExtensionContentTypeProvider();
            // Explicitly maps .json to application/json for non-regex directories; the regex
            // branch keeps the default mappings.
            provider.Mappings[".json"] = "application/json";
            fileServerOptions.StaticFileOptions.ContentTypeProvider = provider;

            fileServerOptions.StaticFileOptions.OnPrepareResponseAsync = context =>
            {
                return SetResponseHeaders(fileServerConfigSection, context);
            };             

            appBuilder.UseHealthChecksFilter().UseFileServer(fileServerOptions);
        }

        /// <summary>
        /// Set headers for the response message.
        /// </summary>
        /// <param name="fileServerConfig">FileServer Configuratin Section.</param>
        /// <param name="context">StaticFileResponseContext.</param>
        /// <returns>Task.</returns>
        private static async Task SetResponseHeaders(FileServerConfigSection fileServerConfig, StaticFileResponseContext context)
        {
            // Headers are set only when the unauthenticated-redirection handler did not take over
            // the response.
            if (!await UnauthRedirectionHandler.StaticFileRedirection(context))
            {
                if (fileServerConfig.NoCacheFiles.Length > 0)
                {
                    string[] extensions = fileServerConfig.NoCacheFiles.Split(',');
                    if (extensions.Length > 0)
                    {
                        FileInfo fileInfo = new FileInfo(context.File.PhysicalPath);
                        bool matched = false;
                        // The extension is compared without its dot, after trimming each
                        // configured entry, and case-sensitively. With "json, html" a file
                        // "a.json" matches, but "a.JSON" and a file with no extension do not.
                        string extensionNoDot = fileInfo.Extension.Length > 0 ? fileInfo.Extension.Substring(1) : string.Empty;
                        foreach (string extension in extensions)
                        {
                            if (extension.Trim().Equals(extensionNoDot, StringComparison.Ordinal))
                            {
                                matched = true;
                                break;
                            }
                        }

                        if (matched)
                        {
                            context.Context.Response.Headers[HeaderNames.CacheControl] = "no-cache, no-store, must-revalidate";
                        }
                    }
                }

                // The CSP and Report-To headers are added only when no CSP is present yet, so a
                // policy set earlier for the response is not overwritten.
                if (!context.Context.Response.Headers.ContainsKey(HeaderNames.ContentSecurityPolicy))
                {
                    ISecurityHeadersProvider securityHeadersProvider = context.Context.RequestServices.GetRequiredService<ISecurityHeadersProvider>();
                    context.Context.Response.Headers[HeaderNames.ContentSecurityPolicy] = await securityHeadersProvider.GetContentSecurityPolicy();
                    context.Context.Response.Headers[securityHeadersProvider.ReportToHeaderName] = securityHeadersProvider.ReportToHeaderValue;
                }

                // Content-Encoding is added only when the compressed bytes are really sent.
                // Without it the browser would get Brotli or gzip data it does not know to decode.
                if (context.File is CompressedFileInfo file && file.IsCompressed)
                {
                    context.Context.Response.Headers.Add(HeaderNames.ContentEncoding, file.ContentEncoding);
                }

                if (context.File.Name == "index.html")
                {
                    context.Context.Response.Headers[HeaderNames.CacheControl] = "no-cache, no-store, must-revalidate";
                    context.Context.Response.Headers.Add(HeaderNames.Pragma, "no-cache");
                    context.Context.Response.Headers.Add(HeaderNames.Expires, "0");
                }
            }
        }

        private sealed class CompressedFileProvider : IFileProvider, IDisposable
        {
            private readonly IUnityContainer _unityContainer;
            private readonly PhysicalFileProvider _fileProvider;

            public CompressedFileProvider(string root, IUnityContainer unityContainer)
            {
                _unityContainer = unityContainer ?? throw new ArgumentNullException(nameof(unityContainer));
                _fileProvider = new PhysicalFileProvider(root);
            }

            /// <summary>
            /// Compresses the files under the given physical path ahead of time.
            /// </summary>
            /// <param name="path">The given physical path for serving files.</param>
            /// <param name="watchHiddenDirectories">
            /// Boolean value that controls whether or not to recursively go into 
            /// hidden directories to compress their files.
            /// </param>
            public static void CompressFilesInBounds(string path, bool watchHiddenDirectories = false)
            {
                using (var provider = new PhysicalFileProvider(path))
                {
                    // Compress all files in the directory
                    foreach (var file in provider.GetDirectoryContents(string.Empty))
                    {
                        if (!file.IsDirectory)
                        {
                            // Decorate it with a compressed file normally
                            // This generates the compressed copies on disk to be used in the future
                            _ = new CompressedFileInfo(file, CompressedFileInfo.Encoding.Brotli);
                            _ = new CompressedFileInfo(file, CompressedFileInfo.Encoding.Gzip);
                        }
                        else if (watchHiddenDirectories)
                        {
                            // Subfolders are compressed only when the flag is set. Otherwise only
                            // files directly under the path are handled.
                            CompressFilesInBounds(file.PhysicalPath, watchHiddenDirectories);
                        }
                    }
                }
            }

            public void Dispose()
            {
                GC.SuppressFinalize(this);
                _fileProvider.Dispose();
            }

            public IDirectoryContents GetDirectoryContents(string subpath)
            {
                return _fileProvider.GetDirectoryContents(subpath);
            }

            public IFileInfo GetFileInfo(string subpath)
            {
                IFileInfo fileInfo = _fileProvider.GetFileInfo(subpath);

                HttpContext context = _unityContainer.Resolve<IHttpContextAccessor>()?.HttpContext;
                CompressedFileInfo compressedFileInfo = new CompressedFileInfo(fileInfo, context);

                // The plain file info is returned when no smaller copy exists, so a
                // CompressedFileInfo reaching SetResponseHeaders always has IsCompressed set to
                // true.
                return compressedFileInfo.IsCompressed ? compressedFileInfo : fileInfo;
            }

            public IChangeToken Watch(string filter)
            {
                return _fileProvider.Watch(filter);
            }
        }

        private sealed class CompressedFileInfo : IFileInfo
        {
            public enum Encoding
            {
                None,
                Brotli,
                Gzip
            }

            private const int DefaultFileSystemBlockSize = 256;
            private const int FileSystemPathLengthHardLimit = 256;
            private const CompressionLevel DefaultCompressionLevel = CompressionLevel.Optimal;
            private const string BrotliContentEncoding = "br";
            private const string GzipContentEncoding = "gzip";

            private readonly IFileInfo _fileInfo;

            public CompressedFileInfo(IFileInfo fileInfo, HttpContext context)
                : this(fileInfo, DetermineEncoding(context))
            {
                // For index.html the strict CSP header is set synchronously while the provider
                // builds the file info, before the static file middleware prepares the response.
                if (fileInfo.Name == "index.html")
                {
                    CSPUtil.SetStrictCSPHeader(fileInfo, context).GetAwaiter().GetResult();
                }
            }

            public CompressedFileInfo(IFileInfo fileInfo, Encoding encoding)
            {
                _fileInfo = fileInfo ?? throw new ArgumentNullException(nameof(fileInfo));
                Type = encoding;

                // index.html never gets a compressed copy, so it is always served from the
                // original file.
                if (!fileInfo.Name.Equals("index.html", StringComparison.InvariantCultureIgnoreCase))
                {
                    FileInfo compressedFile = GenerateCompressedFile();
                    // If the compressed file is actually larger or the same size (tiny file, high entropy, etc.), revert to the uncompressed file path.
                    CompressedFile = compressedFile != null && compressedFile.Exists && (compressedFile.Length < _fileInfo.Length) ? compressedFile : null;
                }
            }

            public bool IsCompressed => (CompressedFile != null);

            private FileInfo CompressedFile { get; }

            private Encoding Type { get; }

            public string ContentEncoding
            {
                get
                {
                    switch (Type)
                    {
                        case Encoding.Brotli:
                            return BrotliContentEncoding;
                        case Encoding.Gzip:
                            return GzipContentEncoding;
                        default:
                            return string.Empty;
                    }
                }
            }

            public bool Exists => _fileInfo.Exists;

            /// <summary>
            /// Reports the size of the compressed copy when there is one, so Content-Length matches
            /// the bytes that CreateReadStream returns.
            /// </summary>
            public long Length => CompressedFile?.Length ?? _fileInfo.Length;

            public string PhysicalPath => CompressedFile?.FullName ?? _fileInfo.PhysicalPath;

            public string Name => _fileInfo.Name;

            public DateTimeOffset LastModified => _fileInfo.LastModified;

            public bool IsDirectory => _fileInfo.IsDirectory;

            public Stream CreateReadStream()
            {
                return IsCompressed
                    ? new FileStream(CompressedFile.FullName, FileMode.Open, FileAccess.Read, FileShare.Read)
                    : _fileInfo.CreateReadStream();
            }

            private static Encoding DetermineEncoding(HttpContext context)
            {
                StringValues? acceptEncoding = context?.Request.Headers.FirstOrDefault(header => string.Equals(header.Key,
                                                                            HeaderNames.AcceptEncoding, StringComparison.OrdinalIgnoreCase)).Value;
                // Brotli wins over gzip whenever both are accepted. The test is a substring test
                // on the lower-cased header, so any value containing "br" selects Brotli. A null
                // context or a missing header gives Encoding.None.
                return
                    acceptEncoding?.Any(val => val?.ToLowerInvariant().Contains(BrotliContentEncoding, StringComparison.Ordinal) == true) == true ? Encoding.Brotli :
                    acceptEncoding?.Any(val => val?.ToLowerInvariant().Contains(GzipContentEncoding, StringComparison.Ordinal) == true) == true ? Encoding.Gzip :
                    Encoding.None;
            }

            private FileInfo GenerateCompressedFile()
            {
                // Fast path out for no encoding - will just revert to the existing file if it exists
                if (Type == Encoding.None)
                {
                    return null;
                }

                // Fast path out of any invalid conditions - will just revert to the existing file if it exists
                if (!_fileInfo.Exists || _fileInfo.IsDirectory || (_fileInfo.Length < DefaultFileSystemBlockSize))
                {
                    return null;
                }

                // Generate the compressed output path (e.g. path/folder/.br/index.html)
                string directory = Path.Combine(Path.GetDirectoryName(_fileInfo.PhysicalPath), '.' + ContentEncoding);

                // Lazy create hidden directory for storing content in case it doesn't already exist
                string compressedDiskPath = Path.Combine(directory, Path.GetFileName(_fileInfo.PhysicalPath));
                FileInfo alreadyCompressedFile = new FileInfo(compressedDiskPath);
                if (IsCacheFileViable(alreadyCompressedFile))
                {
                    return alreadyCompressedFile;
                }

                // Ensure directory exists
                if (!Directory.Exists(directory))
                {
                    try
                    {
                        Directory.CreateDirectory(directory);
                    }
                    catch (Exception e)
                    {
                        Log.Error("Error creating directory '" + directory + "'", e);
                        return null;
                    }
                }

                // Have to create a mutex based on the disk path otherwise multiple threads could try to compress the same file at once 
                // this could lead to lost writes against the disk stream and thus corrupt compressed output
                string mutexId = compressedDiskPath.Replace(':', '.').Replace('\\', '-').Replace('/', '-').ToLowerInvariant();
                // Named mutexes are system-wide, so this also serializes compression across
                // processes that serve the same folder. Colons and path separators are replaced to
                // form the name, and the name is cut to 256 characters, so two very long paths
                // with the same first 256 characters share one lock.
                using (Mutex m = new Mutex(false, mutexId.Length > FileSystemPathLengthHardLimit ? mutexId.Substring(0, FileSystemPathLengthHardLimit) : mutexId))
                {
                    bool bAcquiredLock = false;
                    try
                    {
                        bAcquiredLock = m.WaitOne(); // Block currently outputting thread until available
                        // Need to check cache again incase another thread already completed this work while we were waiting for the lock
                        alreadyCompressedFile = new FileInfo(compressedDiskPath);
                        // Checks the cache again after taking the lock, because another thread or
                        // process may have finished the same file while this one was waiting.
                        if (IsCacheFileViable(alreadyCompressedFile))
                        {
                            return alreadyCompressedFile;
                        }

                        Stopwatch timer = Stopwatch.StartNew();
                        // Create new output stream to hidden compression file
                        using (FileStream outputStream = new FileStream(compressedDiskPath + ".tmp", FileMode.Create))
                        {
                            using (Stream compressor = Type == Encoding.Brotli ? (Stream)new BrotliStream(outputStream, DefaultCompressionLevel) : new GZipStream(outputStream, DefaultCompressionLevel))
                            using (Stream input = _fileInfo.CreateReadStream()) // Create hot input read stream
                            {
                                input.CopyTo(compressor); // Compress input
                            }
                        }

                        // Lastly (with possibly ample time delta from the reads), move the compressed output to the final path for use in future calls
                        File.Delete(compressedDiskPath);
                        File.Move(compressedDiskPath + ".tmp", compressedDiskPath);

                        // Ensure the compression file is flagged as write complete and stable for our viable cache check
                        File.SetLastWriteTimeUtc(compressedDiskPath, _fileInfo.LastModified.ToUniversalTime().DateTime);

                        timer.Stop();

                        alreadyCompressedFile = new FileInfo(compressedDiskPath);

                        Log.Info($"Static file {_fileInfo.Name}: Compressed from {_fileInfo.Length} to {alreadyCompressedFile.Length} in {timer.Elapsed}");
                    }
                    catch (Exception e)
                    {
                        // Any failure leaves the result null, and the caller then serves the
                        // uncompressed original.
                        Log.Error("Error compressing file '" + compressedDiskPath + "'", e);
                        alreadyCompressedFile = null;
                    }
                    finally
                    {
                        if (bAcquiredLock)
                        {
                            m.ReleaseMutex();
                        }
                    }
                }

                return alreadyCompressedFile;
            }

            private bool IsCacheFileViable(FileInfo alreadyCompressedFile)
            {
                // A copy is reused only if it is non-empty and its write time is within 2 seconds
                // of the source's last-modified time. Editing the source file therefore forces
                // recompression on the next request.
                return alreadyCompressedFile.Exists
                        && alreadyCompressedFile.Length > 0
                        && Math.Abs((alreadyCompressedFile.LastWriteTimeUtc - _fileInfo.LastModified.ToUniversalTime()).TotalSeconds) <= 2; // Ensure that the compressed file was written for the current version of the original file, with a small allowance for clock or storage skew
            }
        }
    }
}

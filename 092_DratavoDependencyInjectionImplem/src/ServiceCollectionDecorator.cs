/*
 * Wraps a real IServiceCollection and checks each registration against a per-type configuration
 * taken from an EnumerableServiceAttribute, from the "Dratavo:DependencyInjection" configuration
 * section matched by type-name prefix, from a cfg file beside the assembly, or from a
 * namespace-based default. The check rejects prohibited or duplicate registrations and mirrors
 * keyed services as non-keyed factory registrations. Checks run either on each Add or in deferred
 * batches: a stored index marks the first unchecked descriptor, and Count, enumeration, CopyTo and
 * MakeReadOnly check the pending range first. Errors and logged registrations write a dump file
 * listing the services, masked configuration and lifetime or manual/automatic collisions.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Dratavo.DependencyInjection.Abstractions;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;

#pragma warning disable CA1846 

namespace Dratavo.DependencyInjection.Implementation;

/// <summary>
/// Decorator for <see cref="IServiceCollection"/> that adds additional helpers to the service registrations.
/// </summary>
internal class ServiceCollectionDecorator : IServiceCollection
{
    /// <summary>
    /// Holds every descriptor; the decorator keeps no list of its own, so all reads and writes go
    /// through this collection.
    /// </summary>
    private IServiceCollection _services;
    private IConfiguration? _configuration;
    private IConfigurationSection? _configurationSection;
    /// <summary>
    /// Registered as a singleton instance so that resolved code can read the collection and the
    /// computed type configurations.
    /// </summary>
    private ServiceCollectionMetadata _serviceCollectionMetadata;
    /// <summary>
    /// Null means immediate validation. A number means batch mode and is the index of the first
    /// descriptor not yet validated.
    /// </summary>
    private int? _batchModeFrom;
    /// <summary>
    /// Stays null until CustomConfig is first read, then holds the cfg file entries for the life of
    /// this decorator.
    /// </summary>
    private Dictionary<string, object?>? _customConfig;

    /// <summary>
    /// Dictionary cache to speed up implicit service type configuration calculation.
    /// </summary>
    internal ConcurrentDictionary<Type, ServiceTypeConfiguration> TypeConfigurationCache = new ConcurrentDictionary<Type, ServiceTypeConfiguration>();

    /// <summary>
    /// Records (service type, key) pairs for types that forbid duplicates; non-keyed registrations
    /// use a null key, so (IFoo, null) and (IFoo, "a") are tracked separately.
    /// </summary>
    private HashSet<(Type, object?)> _uniqueServices = new HashSet<(Type, object?)>();

    /// <summary>
    /// Creates a new instance of <see cref="ServiceCollectionDecorator"/>
    /// </summary>
    /// <param name="services">Underlying service collection real instance. Can not be a decorator.</param>
    /// <param name="configuration">Really existing <see cref="IConfiguration"/> needed to enable configuration for <see cref="ServiceCollectionDecorator"/> functionality.</param>
    /// <param name="immediateValidation">See <see cref="ImmediateValidation"/>.</param>
    /// <exception cref="System.ArgumentException">When <paramref name="services"/> is a decorator.</exception>
    /// <exception cref="System.ArgumentNullException">When <paramref name="services"/> is null.</exception>
    internal ServiceCollectionDecorator(IServiceCollection services, IConfiguration? configuration, bool immediateValidation)
    {
        if (services == null)
            throw new ArgumentNullException("services");
        if (services is ServiceCollectionDecorator)
            throw new ArgumentException("Can not decorate a decorator", "services");
        _services = services;

        if (configuration == null)
        {
            // Without an explicit configuration, an IConfiguration already registered in the
            // collection is used: its instance, or else the result of its factory.
            var configServiceDescriptor = services.FirstOrDefault(x => x.ServiceType == typeof(IConfiguration));
            if (configServiceDescriptor != null)
                _configuration = (IConfiguration?)(configServiceDescriptor.ImplementationInstance ?? configServiceDescriptor.ImplementationFactory?.Invoke(null!));
            else
                _configuration = TryGetDefaultConfiguration();
        }
        else
        {
            _configuration = configuration;
        }
        // Per-type settings are looked up under this section; it is null when no configuration
        // could be found.
        _configurationSection = _configuration?.GetSection("Dratavo:DependencyInjection");

        // TryAdd leaves an existing registration for the open generic type in place. The Initial
        // tag makes the public Add ignore descriptors carrying it.
        _services.TryAdd(new ServiceDescriptor(typeof(INamedDependencyProvider<>), typeof(NamedDependencyProvider<>), ServiceLifetime.Singleton).SetExtra(AutomaticServiceType.Initial));
        _services.TryAdd(new ServiceDescriptor(typeof(IReadOnlyDictionary<,>), typeof(KeyedDependencyProvider<,>), ServiceLifetime.Singleton).SetExtra(AutomaticServiceType.Initial));

        // The metadata shares TypeConfigurationCache by reference, so configurations computed
        // after this point are visible through it.
        _serviceCollectionMetadata = new ServiceCollectionMetadata(_services, TypeConfigurationCache);
        _services.Add(new ServiceDescriptor(typeof(ServiceCollectionMetadata), _serviceCollectionMetadata).SetExtra(AutomaticServiceType.Initial));

        // Starting the batch at zero validates every descriptor already present, including the
        // ones just added. Validation ends with the batch index at Count, so the collection stays
        // in batch mode until ImmediateValidation is set.
        _batchModeFrom = 0;
        IncrementalBatchValidation();

        ImmediateValidation = immediateValidation;
    }

    /// <summary>
    /// Makes the underlying service collection readonly. See <see cref="ServiceCollection"/> documentations, and throws <see cref="InvalidOperationException"/> if unable to do so.
    /// </summary>
    /// <param name="makeReadonly">Supply an action that can make your service collection a readonly (sealed) to receive an exception whenever your custom service collection can not be made readonly.</param>
    public void MakeReadOnly(Action<IServiceCollection>? makeReadonly = null)
    {
        // Pending descriptors are validated before sealing, so their errors surface while the
        // collection can still be changed.
        IncrementalBatchValidation();

        if (makeReadonly != null)
        {
            makeReadonly(_services);
            // A custom action that returns without sealing the collection is reported instead of
            // being silently accepted.
            if (!_services.IsReadOnly)
                throw new InvalidOperationException("The service collection did not turned readonly by the method you have provided!");
        }
        else if (_services is ServiceCollection sc)
        {
            sc.MakeReadOnly();
        }
        else
        {
            throw new InvalidOperationException($"The '{_services.GetType().FullName}' is not standard, please supply makeReadOnly action to provide a way to make your custom service collection readonly!");
        }

        // Passing a message also appends to the .log file next to the dump.
        DumpServices(null, "Service collection is now sealed!");
    }

    /// <summary>
    /// Validates one descriptor but does not store it; the caller adds it afterwards. The only
    /// descriptor it adds itself is the keyed-to-non-keyed mirror. It returns at once in batch
    /// mode, which is why batch validation clears the batch index before calling it.
    /// </summary>
    private void AddCore(ServiceDescriptor serviceDescriptor, int? currentIndex = null, bool autoDumpCreation = true)
    {
        if (_batchModeFrom.HasValue)
            return;

        var automaticServiceType = serviceDescriptor.GetAutomaticServiceType();
        try
        {
            // Closed generic types are resolved to their generic definition inside this call, so
            // IRepo<A> and IRepo<B> share one configuration.
            var serviceTypeConfiguration = GetServiceTypeConfiguration(serviceDescriptor.ServiceType);
            var keyIfAny = serviceDescriptor.IsKeyedService ? serviceDescriptor.ServiceKey : null;

            if (serviceTypeConfiguration.AllowRegistration == false)
                throw new InvalidOperationException($"Service '{serviceDescriptor.ServiceType}' cannot be registered because it is prohibited by service type configuration.");

            // Each registration of a type with logging enabled rewrites the dump and appends the
            // call-site stack trace to the log.
            if (serviceTypeConfiguration.LogRegistration == true)
                DumpServices((serviceDescriptor.ServiceType, keyIfAny), new StackTrace(fNeedFileInfo: true).ToString());

            // Non-keyed registrations obey AllowDuplicateRegistration and keyed ones obey
            // AllowKeyedDuplicateRegistration; the uniqueness set is only consulted when the
            // relevant setting is false.
            if (!serviceDescriptor.IsKeyedService
                    ? (serviceTypeConfiguration != null && serviceTypeConfiguration.AllowDuplicateRegistration == false)
                    : (serviceTypeConfiguration != null && serviceTypeConfiguration.AllowKeyedDuplicateRegistration == false))
            {
                // HashSet.Add returns false for a pair already seen, so a second (IFoo, "a")
                // registration fails here.
                if (!_uniqueServices.Add((serviceDescriptor.ServiceType, keyIfAny)))
                    throw new InvalidOperationException($"Service {serviceDescriptor.ServiceType}{(serviceDescriptor.IsKeyedService ? $" with key '{serviceDescriptor.ServiceKey}'" : null)} already registered and multiple registration is prohibited by service configuration.");
            }

            // The keyed descriptor is marked before the mirror is created, so validating it again
            // does not produce a second mirror. The mirror resolves the keyed service through
            // GetRequiredKeyedService with the same lifetime. In immediate mode it is added to the
            // collection ahead of the keyed descriptor, because Add stores the keyed descriptor
            // only after this method returns.
            if (serviceDescriptor.IsKeyedService && serviceTypeConfiguration != null && serviceTypeConfiguration.AutoRegisterKeyedToNonKeyedEnumerable == true && automaticServiceType != AutomaticServiceType.KeyedEnumerableAlreadyProcessed)
            {
                serviceDescriptor.SetExtra(AutomaticServiceType.KeyedEnumerableAlreadyProcessed);

                var mirrorDescriptor = new ServiceDescriptor(serviceDescriptor.ServiceType,sp => sp.GetRequiredKeyedService(serviceDescriptor.ServiceType, serviceDescriptor.ServiceKey), serviceDescriptor.Lifetime);
                mirrorDescriptor.SetExtra(AutomaticServiceType.Enumerable, serviceDescriptor.ServiceKey);
                _services.Add(mirrorDescriptor);
            }
        }
        catch (Exception ex)
        {
            // Batch validation passes false so that a single dump covering all failures is written
            // after the pass.
            if (autoDumpCreation)
                DumpServices(null, null, ex);
            throw;
        }
    }

    /// <summary>
    /// Validates descriptors from the batch index to the end of the collection, then resumes batch
    /// mode from the new end.
    /// </summary>
    private void IncrementalBatchValidation()
    {
        if (!_batchModeFrom.HasValue)
            return;
        var batchModeFrom = _batchModeFrom.Value;
        // Clearing the index takes the decorator out of batch mode during the pass; otherwise
        // AddCore would return without validating.
        _batchModeFrom = null;

        Exception? exception = null;
        var errors = new List<string>();
        // Count is reread on every iteration, so mirror descriptors appended during the pass are
        // validated in the same pass. Mirrors are non-keyed and produce no further mirrors.
        for (int batchModeTo = batchModeFrom; batchModeTo < _services.Count; batchModeTo++)
        {
            var serviceDescriptor = _services[batchModeTo];
            try
            {
                AddCore(serviceDescriptor, null, false);
            }
            catch (Exception ex)
            {
                // Only the first exception is kept; later failures contribute only their type and
                // key to the message.
                if (exception == null)
                    exception = ex;

                if (serviceDescriptor.IsKeyedService)
                    errors.Add($"{serviceDescriptor.ServiceType} with key {serviceDescriptor.ServiceKey}");
                else
                    errors.Add($"{serviceDescriptor.ServiceType}");
            }
        }
        // The index moves to the end before any throw, so descriptors that failed are not
        // validated again on the next call.
        _batchModeFrom = _services.Count;
        if (exception != null)
        {
            var exc = exception;
            DumpServices(null, null, exc);
            // A single failure rethrows the original exception. Several failures are wrapped in
            // one exception that lists each type and key, with the first exception as the inner
            // one.
            if (errors.Count == 1)
                throw exception;
#pragma warning disable CA1508 // Avoid dead conditional code
#pragma warning disable CA2201 // Do not raise reserved exception types
            throw new InvalidOperationException("This problems occured during container validation:\r\n" + string.Join("\r\n", errors), exception);
#pragma warning restore CA2201 // Do not raise reserved exception types
#pragma warning restore CA1508 // Avoid dead conditional code
        }
    }

    /// <summary>
    /// Looks up the cache first, then the attribute, then each type-name prefix from longest to
    /// shortest against the configuration section and the cfg file, and finally falls back to a
    /// namespace-based default. Every result is cached.
    /// </summary>
    internal ServiceTypeConfiguration GetServiceTypeConfiguration(Type type)
    {
        if (type.IsGenericType && !type.IsGenericTypeDefinition)
            type = type.GetGenericTypeDefinition();

        if (!TypeConfigurationCache.TryGetValue(type, out var result))
        {
            var service = type.GetCustomAttribute<EnumerableServiceAttribute>();
            if (service != null)
            {
                result = new ServiceTypeConfiguration(service);
                // If another thread stores a value first, TryAdd keeps that value, but this call
                // still returns the configuration it built.
                TypeConfigurationCache.TryAdd(type, result);
            }
            else
            {
                var typeName = type.FullName!;
                // For "A.B.C.Service" (length 13), the names tried are "A.B.C.Service", then
                // "A.B.C" (last dot at 5), "A.B" and "A". The search then stops because
                // LastIndexOf returns -1.
                var subTypeLength = typeName.Length;
                while (subTypeLength > 0)
                {
                    var subTypeName = typeName.Substring(0, subTypeLength);
                    var sectionBySerivceType = _configurationSection?.GetSection(subTypeName);
                    // At each prefix the configuration section is checked before the cfg file, so
                    // a cfg entry for a longer prefix wins over a section for a shorter one.
                    if (sectionBySerivceType != null && sectionBySerivceType.Exists())
                    {
                        result = new ServiceTypeConfiguration();
                        TryBindConfiguration(result, sectionBySerivceType);
                        TypeConfigurationCache.TryAdd(type, result);
                        return result;
                    }
                    else if (CustomConfig.TryGetValue(subTypeName, out object? o))
                    {
                        // A cfg file entry only marks the type as enumerable; the line carries no
                        // further settings.
                        result = new ServiceTypeConfiguration() { Enumerable = true };
                        TypeConfigurationCache.TryAdd(type, result);
                        return result;
                    }
                    subTypeLength = typeName.LastIndexOf('.', subTypeLength - 1);
                }
                // Types that match nothing get a default chosen by whether their namespace starts
                // with "Dratavo", ignoring case.
                result = type.Namespace?.StartsWith("Dratavo", StringComparison.OrdinalIgnoreCase) == true ? ServiceTypeConfiguration.DefaultDratavo : ServiceTypeConfiguration.DefaultNonDratavo;
                TypeConfigurationCache.TryAdd(type, result);
            }
        }
        return result;
    }

    #region Incremental validation
    /// <summary>
    /// True when nothing is pending validation. Switching from batch to immediate validates the
    /// pending descriptors first; if that throws, the decorator stays in batch mode.
    /// </summary>
    internal bool ImmediateValidation
    {
        get
        {
            return !_batchModeFrom.HasValue;
        }
        set
        {
            if (value && !ImmediateValidation)
            {
                IncrementalBatchValidation();
                // Batch validation always ends by re-entering batch mode at the end, so the index
                // must be cleared here to actually switch to immediate mode.
                _batchModeFrom = null;
            }
            else if (!value && ImmediateValidation)
            {
                // Batch mode starts at the current end, so descriptors already validated are not
                // checked again.
                _batchModeFrom = _services.Count;
            }
        }
    }
    #endregion

    #region IList<ServiceDescriptor> implementation.
    public void Clear()
    {
        throw new NotSupportedException("Modifying existing items in ServiceCollection is not allowed");
    }

    public void Insert(int index, ServiceDescriptor item)
    {
        throw new NotSupportedException("Modifying the order of existing items in ServiceCollection is not allowed");
    }

    public bool Remove(ServiceDescriptor item)
    {
        throw new NotSupportedException("Modifying existing items in ServiceCollection is not allowed");
    }

    public void RemoveAt(int index)
    {
        throw new NotSupportedException("Modifying existing items in ServiceCollection is not allowed");
    }

    /// <summary>
    /// Reading by index does not trigger pending validation, unlike Count and enumeration.
    /// </summary>
    public ServiceDescriptor this[int index]
    {
        get
        {
            return _services[index];
        }

        set
        {
            throw new NotSupportedException("Modifying existing items in ServiceCollection is not allowed");
        }
    }
    #endregion

    #region IServiceCollection implementation.
    /// <summary>
    /// Descriptors tagged Initial are dropped, neither validated nor stored. In immediate mode a
    /// descriptor that fails validation never reaches the collection. In batch mode it is stored
    /// unchecked and validated on the next read that triggers validation.
    /// </summary>
    public void Add(ServiceDescriptor item)
    {
        if (item.GetAutomaticServiceType() == AutomaticServiceType.Initial)
            return;

        if (!_batchModeFrom.HasValue)
            AddCore(item);
        _services.Add(item);
    }

    public void CopyTo(ServiceDescriptor[] array, int arrayIndex)
    {
        IncrementalBatchValidation();
        _services.CopyTo(array, arrayIndex);
    }

    public IEnumerator<ServiceDescriptor> GetEnumerator()
    {
        IncrementalBatchValidation();
        return _services.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        IncrementalBatchValidation();
        return ((IEnumerable)_services).GetEnumerator();
    }

    public int Count
    {
        get
        {
            IncrementalBatchValidation();
            return _services.Count;
        }
    }

    public bool IsReadOnly
    {
        get
        {
            return _services.IsReadOnly;
        }
    }

    /// <summary>
    /// Like IsReadOnly and IndexOf, this passes straight through without validating pending
    /// descriptors.
    /// </summary>
    public bool Contains(ServiceDescriptor item)
    {
        return _services.Contains(item);
    }

    public int IndexOf(ServiceDescriptor item)
    {
        return _services.IndexOf(item);
    }
    #endregion

    /// <summary>
    /// Reads "Dratavo.DependencyInjection.cfg" from the assembly's directory once per decorator.
    /// Each non-blank line, untrimmed, becomes a case-insensitive type or namespace prefix. A
    /// missing file gives an empty set.
    /// </summary>
    private IReadOnlyDictionary<string, object?> CustomConfig
    {
        get
        {
            if (_customConfig == null)
            {
                _customConfig = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
                var path = Path.Combine(Path.GetDirectoryName(typeof(ServiceCollectionDecorator).Assembly.Location)!, "Dratavo.DependencyInjection.cfg");
                if (File.Exists(path))
                    using (StreamReader sr = new StreamReader(path))
                        while (!sr.EndOfStream)
                        {
                            var line = sr.ReadLine();
                            if (!string.IsNullOrWhiteSpace(line))
                                _customConfig[line] = null;
                        }
            }
            return _customConfig;
        }
    }
    /// <summary>
    /// Static, so all decorators in the process serialize writes to the same per-process dump
    /// files.
    /// </summary>
    private static readonly object _fileAccessSyncRoot = new object();
    /// <summary>
    /// MethodInfo.ToString yields "ReturnType Name(Params)". Dropping everything up to the first
    /// space and prefixing the declaring type turns "Void Build(Int32)" into
    /// "Ns.Type.Build(Int32)".
    /// </summary>
    internal static string? GetMethodFullName(MethodInfo? methodInfo)
    {
        if (methodInfo is null)
            return null;
        var signature = methodInfo.ToString()!;
        var index = signature.IndexOf(' ');
        return methodInfo.DeclaringType?.FullName + "." + signature.Substring(index + 1);
    }

    /// <summary>
    /// Rewrites the whole .txt dump on each call and appends to the .log file only when a message
    /// is given. The serviceKey appears only in that log entry.
    /// </summary>
    internal void DumpServices((Type, object?)? serviceKey = null, string? message = null, Exception? exception = null)
    {
        var services = _services;
        var configuration = _configuration;
        lock (_fileAccessSyncRoot)
        {
            var currentProcess = Process.GetCurrentProcess();

            // Files are written to a "DRATAVO" folder under the common application data folder and
            // named by process name plus id, so each process has its own files.
            var dumpDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DRATAVO");
            Directory.CreateDirectory(dumpDir);

            using (var sw = new StreamWriter(Path.Combine(dumpDir, $"Dratavo.DependencyInjection.{currentProcess.ProcessName}{currentProcess.Id}.txt")))
            {
                sw.WriteLine("==============SERVICES===========");
                for (int i = 0; i < services.Count; i++)
                {
                    var service = services[i];
                    WriteServiceDescriptor(sw, i, service);
                }

                sw.WriteLine("==============CNFIGURATION===========");
                if (configuration != null)
                    foreach (var keyValue in configuration.AsEnumerable().OrderBy(x => x.Key))
                    {
                        var value = keyValue.Value;
                        // Values of keys containing token, cookie, password or secret, and values
                        // holding a password or pwd, are hidden; only their length is written.
                        if (value != null)
                            if (keyValue.Key.Contains("token", StringComparison.OrdinalIgnoreCase)
                                || keyValue.Key.Contains("cookie", StringComparison.OrdinalIgnoreCase)
                                || keyValue.Key.Contains("password", StringComparison.OrdinalIgnoreCase)
                                || keyValue.Key.Contains("secret", StringComparison.OrdinalIgnoreCase)
                                || value.Contains("password", StringComparison.OrdinalIgnoreCase)
                                || value.Contains("pwd", StringComparison.OrdinalIgnoreCase))
                                value = $"****** <hidden {value.Length} characters>";
                        sw.WriteLine(keyValue.Key + " = " + value);
                    }

                sw.WriteLine("==============ANALYSIS==========");
                // Passing the underlying collection, rather than the decorator, means enumeration
                // here does not trigger validation.
                Analyze(services, sw);

                sw.WriteLine("==============MESSAGE===========");
                if (message != null)
                {
                    using (var messageWriter = new StreamWriter(Path.Combine(dumpDir, $"Dratavo.DependencyInjection.{currentProcess.ProcessName}{currentProcess.Id}.log"), true))
                    {
                        messageWriter.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {serviceKey}");
                        messageWriter.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {message}");
                    }
                }

                sw.WriteLine("==============EXCEPTION===========");
                if (exception != null)
                {
                    sw.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {exception}");
                }
            }
        }
    }

    /// <summary>
    /// Writes one line made of the padded index, lifetime, service type, " # key" for keyed
    /// services, the extra tags, and whichever factory, implementation type or instance is set.
    /// Keyed descriptors are read through the Keyed properties, because the non-keyed
    /// implementation properties throw for keyed descriptors.
    /// </summary>
    private static void WriteServiceDescriptor(StreamWriter sw, int i, ServiceDescriptor service)
    {
        var extra = service.TryGetExtra();
        string? prefix = null;
        if (extra != null)
        {
            if (extra.AutomaticServiceType.HasValue)
                if (extra.AutomaticServiceType.HasValue)
                    prefix = $"[{extra.AutomaticServiceType}] ";
            if (extra.OriginalKey != null)
                prefix += $"[OriginalKey {extra.OriginalKey}] ";
            if (extra.OriginalIndex.HasValue)
                prefix += $"[OriginalIndex {extra.OriginalIndex}] ";
            if (extra.PointsToDepth.HasValue)
                if (extra.PointsToDepth.HasValue)
                    prefix += $"[PointsToDepth {extra.PointsToDepth}] ";
        }
        var keyValue = service.IsKeyedService ? " # " + service.ServiceKey?.ToString() : null;
        var factory = service.IsKeyedService ? GetMethodFullName(service.KeyedImplementationFactory?.Method) : GetMethodFullName(service.ImplementationFactory?.Method);
        var callContent = factory == null ? null : "CALL " + factory;
        var type = service.IsKeyedService ? service.KeyedImplementationType?.FullName : service.ImplementationType?.FullName;
        var typeContent = type == null ? null : "TYPE " + type;
        var instanceVal = service.IsKeyedService ? service.KeyedImplementationInstance : service.ImplementationInstance;
        // The hash code lets two lines that point at the same instance be recognized.
        var instance = instanceVal == null ? null : $"INSTANCE {instanceVal.GetType().FullName} #{instanceVal.GetHashCode()}";
#pragma warning disable CA1305 // Specify IFormatProvider
        sw.WriteLine($"{i,3}: {service.Lifetime} - {service.ServiceType}{keyValue} - {prefix}{callContent}{typeContent}{instance}");
#pragma warning restore CA1305 // Specify IFormatProvider
    }

    /// <summary>
    /// Groups descriptors by (service type, key) and reports two kinds of group: those mixing
    /// automatic mirror registrations with other registrations, and those whose registrations use
    /// more than one lifetime. Each reported group is printed in full with index 0.
    /// </summary>
    private void Analyze(IServiceCollection services, StreamWriter streamWriter)
    {
        var all = new Dictionary<(Type, object?), List<ServiceDescriptor>>();
        var firstManualOrAutomatic = new Dictionary<(Type, object?), (bool manual, bool automatic)>();
        var collisionManualAuto = new Dictionary<(Type, object?), object?>();
        var collisionLifetime = new Dictionary<(Type, object?), HashSet<ServiceLifetime>>();

        foreach (var service in services)
        {
            var keyIfAny = service.IsKeyedService ? service.ServiceKey : null;
            var st = (service.ServiceType, keyIfAny);
            (CollectionsMarshal.GetValueRefOrAddDefault(all, st, out _) ??= new List<ServiceDescriptor>()).Add(service);
            // The ref points into the dictionary entry, which starts as (false, false), so setting
            // the flags updates the stored tuple without a second lookup.
            ref var firstMA = ref CollectionsMarshal.GetValueRefOrAddDefault(firstManualOrAutomatic, st, out _);
            // Mirrors are non-keyed, so this case is a mirror and a plain non-keyed registration
            // of the same type, in either order.
            if (service.GetAutomaticServiceType() == AutomaticServiceType.Enumerable)
            {
                firstMA.automatic = true;
                if (firstMA.manual)
                    collisionManualAuto[st] = service;
            }
            else
            {
                firstMA.manual = true;
                if (firstMA.automatic)
                    collisionManualAuto[st] = service;
            }
            (CollectionsMarshal.GetValueRefOrAddDefault(collisionLifetime, st, out _) ??= new HashSet<ServiceLifetime>()).Add(service.Lifetime);
        }

        foreach (var cma in collisionManualAuto.Keys)
        {
            streamWriter.WriteLine($"Collision Manual/Auto for type: {cma}");
            foreach (var o in all[cma])
                WriteServiceDescriptor(streamWriter, 0, o);
            streamWriter.WriteLine();
        }

        foreach (var cma in collisionLifetime.Where(x => x.Value.Count > 1))
        {
            streamWriter.WriteLine($"Collision Lifetime for type: {cma.Key}");
            foreach (var o in all[cma.Key])
                WriteServiceDescriptor(streamWriter, 0, o);
            streamWriter.WriteLine();
        }
    }

    /// <summary>
    /// A FileNotFoundException, such as one from a missing assembly, is traced and turned into
    /// null, leaving the decorator without configuration.
    /// </summary>
    private static IConfiguration? TryGetDefaultConfiguration()
    {
        try
        {
            return GetDefaultConfiguration();
        }
        catch (FileNotFoundException ex)
        {
            Trace.TraceWarning(ex.ToString());
            return null;
        }
    }

    /// <summary>
    /// NoInlining keeps the Host references in their own method, so a load failure surfaces when
    /// this method is called, inside the caller's try block.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static IConfiguration? GetDefaultConfiguration()
    {
        var directory = Path.GetDirectoryName(typeof(ServiceCollectionDecorator).Assembly.Location);
        Trace.TraceInformation("Creating default configuration");
        Trace.TraceInformation("AppContext.BaseDirectory = " + AppContext.BaseDirectory);
        Trace.TraceInformation("Current Assembly Directory = " + directory);
        // The application base directory is the content root when it is set, with the assembly
        // directory as the fallback.
        var settings = new HostApplicationBuilderSettings
        {
            ContentRootPath = !string.IsNullOrWhiteSpace(AppContext.BaseDirectory) ? AppContext.BaseDirectory : directory
        };
        var hostApplicationBuilder = Host.CreateApplicationBuilder(settings);
        return hostApplicationBuilder.Configuration;
    }

    /// <summary>
    /// Unlike the default-configuration helper, this traces a FileNotFoundException and then
    /// rethrows it, so the type lookup fails.
    /// </summary>
    private static void TryBindConfiguration(object config, IConfigurationSection section)
    {
        try
        {
            BindConfiguration(config, section);
        }
        catch (FileNotFoundException ex)
        {
            Trace.TraceWarning(ex.ToString());
            throw;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void BindConfiguration(object config, IConfigurationSection section)
    {
        // Copies matching keys of the section onto the properties of the configuration object.
        ConfigurationBinder.Bind(section, config);
    }
}

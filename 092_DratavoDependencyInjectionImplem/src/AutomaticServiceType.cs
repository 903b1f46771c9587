using Microsoft.Extensions.Configuration;

namespace Dratavo.DependencyInjection.Implementation;

internal enum AutomaticServiceType
{
    /// <summary>
    /// Default value. It is regular, explicit service registration, i.e. was not added by any automated extension, and achieved as a result of service collection analysis.
    /// </summary>
    None,
    
    /// <summary>
    /// Helper registration added by the decorator's constructor. Add silently ignores descriptors
    /// with this mark, and they bypass validation.
    /// </summary>
    Initial,

    /// <summary>
    /// This service was added automatically as a non-keyed registration resolving a keyed service, so that the keyed service also appears among the non-keyed registrations.
    /// </summary>
    Enumerable,

    /// <summary>
    /// This keyed service was already processed once and its non-keyed counterpart has been added automatically.
    /// This is important because we do not want to analyze the auto-generated service descriptor after analyzing the original service descriptor.
    /// </summary>
    KeyedEnumerableAlreadyProcessed,
}

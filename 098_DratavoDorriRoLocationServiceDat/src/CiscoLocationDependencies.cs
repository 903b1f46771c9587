/*
 * Wires the Cisco location adapter into the service container, with credential handling chosen by
 * the hosting server role. On an Xds host the Cisco-specific credential generator is registered.
 * Every other role gets a basic generator tagged with the Cisco provider type, plus a host
 * provider stub whose members all throw, so services that depend on IReadOnlyHostProvider can
 * still be built. The adapter is then registered under two interfaces, and the container keeps a
 * separate singleton instance for each.
 */
using System;
using System.Collections.Generic;

using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.LocationService.DataAdapters.Common.Credentials;
using Dratavo.DorriRo.LocationService.Database.Access.DataProviders;
using Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Location.Firehose;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Model;

using Microsoft.Extensions.DependencyInjection;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Location;

/// <summary>
/// Dependency injection registrations for the Cisco adapter.
/// </summary>
public static class CiscoLocationDependencies
{
    /// <summary>
    /// Use when registering the Cisco adapter per server type
    /// </summary>
    /// <param name="services">Service collection to add the adapter to</param>
    /// <param name="hostingServerType">Server type to register the adapter for</param>
    public static void AddCiscoLocationDataAdapters(
        this IServiceCollection services,
        ServerType hostingServerType = ServerType.Wra)
    {
        // The parameter defaults to Wra, so a caller that passes nothing takes the else branch,
        // and only Xds gets CiscoCredentialsGenerator.
        if (hostingServerType == ServerType.Xds)
        {
            //Credential generator needs to be registered to resolve DataProvider to credential type.
            services.AddSingleton<IDataProviderCredentialGenerator, CiscoCredentialsGenerator>();
        }
        else
        {
            // Every role other than Xds lands here, for example Wra. The stub lets the container
            // resolve dependents without error, and any real call on it fails later with
            // NotSupportedException. The basic generator below is a ready-made instance rather
            // than one the container constructs.
            services.AddSingleton<IReadOnlyHostProvider, HostProviderStub>();

            //Credential generator needs to be registered to resolve DataProvider to credential type.
            services.AddSingleton<IDataProviderCredentialGenerator>(
                new BasicCredentialGenerator(DataProviderType.Cisco));
        }

        //Register the adapter as an internal role
        services.AddSingleton<ILocationDataAdapterInternal, CiscoAdapter>();

        //Register adapter for its own use
        services.AddSingleton<ICiscoAdapter, CiscoAdapter>();
    }
}

/// <summary>
/// Stub implementation of <see cref="IReadOnlyHostProvider"/> to avoid DI failures when registering the adapter.
/// </summary>
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage(Justification = "Stub implementation to avoid DI failures. No logic here to test")]
public class HostProviderStub : IReadOnlyHostProvider
{
	/// <summary>
	/// Both GetHosts overloads throw whatever arguments they get, so no filtering ever takes place.
	/// </summary>
	public IEnumerable<HostModel> GetHosts()
	{
		throw NotSupported;
	}

	public IEnumerable<HostModel> GetHosts(bool excludeCurrent, bool excludeInactive)
	{
		throw NotSupported;
	}

	public HostModel GetHost(Guid id)
	{
		throw NotSupported;
	}

	public ValraNixUri GetValraNixUri()
	{
		throw NotSupported;
	}

	/// <summary>
	/// Even reading this property throws, so a null check or a log line that touches CurrentHost
	/// fails outside Xds.
	/// </summary>
	public HostModel CurrentHost
	{
		get 
		{ throw NotSupported; }
	}

    /// <summary>
    /// The expression body builds a new exception on each access, so no two throws share an
    /// instance.
    /// </summary>
    private static NotSupportedException NotSupported => new("Accessing host data is not supported outside of the XDS");
}
#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member

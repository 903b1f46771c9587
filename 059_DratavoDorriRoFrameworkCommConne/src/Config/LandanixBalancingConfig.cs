/*
 * Binds a configuration section of four settings for device balancing: how often
 * LandanixServiceMonitor checks, how much imbalance it tolerates, the cap on devices to
 * disconnect, and the timeout for each server's device-count query. Each property reads and writes
 * the section's indexer under its attribute key and casts the stored object to the declared type.
 */
using System;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.DorriRo.Framework.CommConnections.LandanixClient.Config;

[ExcludeFromCodeCoverage]
public class LandanixBalancingConfig : ConfigurationSection
{
    [ConfigurationProperty("checkInterval")]
    public TimeSpan CheckInterval
    {
        get => (TimeSpan)this["checkInterval"];
        set => this["checkInterval"] = value;
    }
    
    [ConfigurationProperty("tolerableImbalancePercentage")]
    public float TolerableImbalancePercentage
    {
        get => ( float)this["tolerableImbalancePercentage"];
        set => this["tolerableImbalancePercentage"] = value;
    }
    
    [ConfigurationProperty("maxDevicesToDisconnect")]
    public int MaxDevicesToDisconnect
    {
        get => (int)this["maxDevicesToDisconnect"];
        set => this["maxDevicesToDisconnect"] = value;
    }
    
    [ConfigurationProperty("landanixDataReceiveTimeout")]
    public TimeSpan LandanixDataReceiveTimeout
    {
        get => (TimeSpan)this["landanixDataReceiveTimeout"];
        set => this["landanixDataReceiveTimeout"] = value;
    }
}

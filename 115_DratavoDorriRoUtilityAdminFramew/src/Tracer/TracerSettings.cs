/*
 * Exposes the tracer's validity window, passcode and communication servers as read-write
 * properties over a mutable tracer configuration. Each getter reads straight from the
 * configuration. Each setter writes through the matching Set method and raises IsUpdate, so
 * callers can tell that something was assigned.
 */
using Dratavo.DorriRo.Utility.Admin.Framework.Config;
using Dratavo.DorriRo.Utility.Admin.Framework.Data;
using System;
using System.Collections.Generic;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Tracer;

/// <summary>
/// Implementation for representing tracer settings
/// </summary>
public class TracerSettings : ITracerSettings
{
    private IMutableTracerConfig _tracerConfig;
    /// <summary>
    /// Set to true by any property setter, and it stays true until a caller sets IsUpdate back to
    /// false.
    /// </summary>
    private bool _isUpdated;

    /// <summary>
    /// Constructor
    /// </summary>
    public TracerSettings(IMutableTracerConfig tracerConfig)
    {
        _tracerConfig = tracerConfig;
    }

    /// <inheritdoc />
    public DateTime ValidFrom
    {
        get
        {
            return _tracerConfig.TracerValidFrom;
        }
        set
        {
            // Assigning the current value again still marks the settings as updated, because no
            // comparison is made.
            _tracerConfig.SetTracerValidFrom(value);
            IsUpdate = true;
        }
    }

    /// <inheritdoc />
    public DateTime ValidTo
    {
        get
        {
            return _tracerConfig.TracerValidTo;
        }
        set
        {
            _tracerConfig.SetTracerValidTo(value);
            IsUpdate = true;
        }
    }

    /// <inheritdoc />
    public string Password
    {
        get
        {
            return _tracerConfig.TracerPasscode;
        }
        set
        {
            _tracerConfig.SetTracerPasscode(value);
            IsUpdate = true;
        }
    }

    /// <inheritdoc />
    public Dictionary<string, CommServer> CommServers
    {
        get
        {
            return _tracerConfig.CommServers;
        }
        set
        {
            // Only assigning this property sets IsUpdate. Editing the dictionary returned by the
            // getter does not go through this setter.
            _tracerConfig.SetCommServers(value);
            IsUpdate = true;
        }
    }

    /// <inheritdoc />
    public bool IsUpdate
    {
        get { return _isUpdated; }
        set { _isUpdated = value; }
    }
}

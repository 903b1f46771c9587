/*
 * Abstract base for one item of device data collected from MobiControl, holding the device id,
 * timestamp and stat type id shared by every kind of item.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds.MobiControl;

/// <summary>
/// Registering the subclass lets the XML and data-contract serializers handle a CollectedLocation
/// wherever a CollectedDataItem is declared.
/// </summary>
[XmlInclude(typeof(CollectedLocation))]
[KnownType(typeof(CollectedLocation))]
public abstract class CollectedDataItem
{
    public abstract CollectedDataKind Kind { get; }

    public string DeviceId { get; set; }

    public DateTime Timestamp { get; set; }

    public string StatTypeId { get; set; }
}
